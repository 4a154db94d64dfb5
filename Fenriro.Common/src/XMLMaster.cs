/*
 * Holds the master configuration as one object that XmlSerializer maps to a FenriroMasterConfig
 * root. It carries device and process identity, a second group of r-prefixed device, path and
 * frequency fields, default schedule values, flags, and three lists of schedules, modules and
 * options. The default constructor creates the three lists, and Clone and IsEqual rely on them and
 * on the empty-string defaults being non-null. A SerializationInfo constructor and GetObjectData
 * read and write the same fields under matching names. IsEqual compares a subset of identity
 * fields, while Clone copies every field and rebuilds the lists with new item objects.
 */
using System.Collections.Generic;
using System.Resources;
using System.Xml;
using System.Xml.Serialization;
using System;

namespace Fenriro.Common
{
    [Serializable()]
    [XmlRoot("FenriroMasterConfig")]
    public class XMLMaster
    {
        [XmlElement("ManagerVersion")] public string ManagerVersion;
        [XmlElement("ProcessID")] public string ProcessID;
        [XmlElement("ProcessName")] public string ProcessName;
        [XmlElement("DeviceID")] public string DeviceID;
        [XmlElement("DeviceName")] public string DeviceName;
        [XmlElement("DeviceSpace")] public Int32 DeviceSpace;
        [XmlElement("DeviceIsUSB")] public bool DeviceIsUSB;
        /// <summary>
        /// Starts empty rather than null because IsEqual calls Equals on the source's DeviceUNC and
        /// UNCBackupPath; a null there would throw and be reported as unequal.
        /// </summary>
        [XmlElement("DeviceUNC")] public string DeviceUNC = "";
        [XmlElement("UNCBackupPath")] public string UNCBackupPath = "";
        [XmlElement("DeviceIsNAS")] public bool DeviceIsNAS;
        [XmlElement("DestinationFolder")] public string DestinationFolder = "";

        /// <summary>
        /// The r-prefixed group is copied by Clone and written by GetObjectData, but IsEqual
        /// ignores all of it, so two configurations that differ only here still compare equal.
        /// </summary>
        [XmlElement("rDeviceID")] public string rDeviceID;
        [XmlElement("rDeviceName")] public string rDeviceName;
        [XmlElement("rDeviceUNC")] public string rDeviceUNC = "";
        [XmlElement("rUNCPath")] public string rUNCPath = "";
        [XmlElement("rDestinationFolder")] public string rDestinationFolder = "";

        [XmlElement("rFrequencyHour")] public Int32 rFrequencyHour;
        [XmlElement("rFrequencyMinute")] public Int32 rFrequencyMinute;
        [XmlElement("rFrequencyRetry")] public Int32 rFrequencyRetry;

        [XmlElement("DefaultFrequency")] public Definitions.Frequencies DefaultFrequency;
        /// <summary>
        /// DateTime.MinValue is also the type's default, so an unset time reads back as MinValue
        /// whichever way the object was built.
        /// </summary>
        [XmlElement("DefaultHour1")] public DateTime DefaultHour1 = DateTime.MinValue;
        [XmlElement("DefaultHour2")] public DateTime DefaultHour2 = DateTime.MinValue;

        [XmlIgnore]
        private List<ScheduleSettings> scheduleList;
        /// <summary>
        /// XmlElement on a list property writes each ScheduleSettings item as a repeated
        /// ScheduleList element directly under the root, with no wrapping element.
        /// </summary>
        [XmlElement("ScheduleList")]
        public List<ScheduleSettings> ScheduleList
        {
            get { return scheduleList; }
            set { scheduleList = value; }
        }

        /// <summary>
        /// The XML element name is ActiveAll while the field and the SerializationInfo key are
        /// DisactivateAll; each name must stay as it is for data already stored that way to be read
        /// back into this field.
        /// </summary>
        [XmlElement("ActiveAll")] public bool DisactivateAll;
        [XmlElement("TemporaryFileForRestore")] public bool TemporaryFileForRestore;

        [XmlElement("LogTraces")] public Int32 LogTraces;

        /// <summary>
        /// Access to List of registed modules
        /// </summary>
        [XmlIgnore]
        private List<XMLModule> pModuleList;
        /// <summary>
        /// Each module is written as its own repeated Module element under the root rather than
        /// inside a list element.
        /// </summary>
        [XmlElement("Module")]
        public List<XMLModule> ModuleList
        {
            get { return pModuleList; }
            set { pModuleList = value; }
        }

        /// <summary>
        /// Access to List of registed config options
        /// </summary>
        [XmlIgnore]
        private List<XMLOption> pOptionList;
        /// <summary>
        /// Options are flattened the same way, one OptionList element per XMLOption.
        /// </summary>
        [XmlElement("OptionList")]
        public List<XMLOption> OptionList
        {
            get { return pOptionList; }
            set { pOptionList = value; }
        }

        /// <summary>
        /// Main constructor
        /// </summary>
        public XMLMaster()
        {
            // XmlSerializer builds objects through this constructor, so the lists exist even when
            // the XML has no matching elements; Clone calls Clear on the destination's lists and
            // loops over the source's, and both would throw on a null list.
            ModuleList = new List<XMLModule>();
            OptionList = new List<XMLOption>();
            ScheduleList = new List<ScheduleSettings>();
        }

        /// <summary>
        /// Serialization constructor
        /// </summary>
        public XMLMaster(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt)
        {
            // Each value is read by the key GetObjectData writes; SerializationInfo.GetValue
            // throws when a key is absent, so a key added to one method must be added to the
            // other, and data written before such a change cannot be read.
            this.ManagerVersion = (string)info.GetValue("ManagerVersion", typeof(String));
            this.ProcessID = (string)info.GetValue("ProcessID", typeof(String));
            this.ProcessName = (string)info.GetValue("ProcessName", typeof(String));
            this.DeviceID = (string)info.GetValue("DeviceID", typeof(String));
            this.DeviceName = (string)info.GetValue("DeviceName", typeof(String));
            this.DeviceSpace = (Int32)info.GetValue("DeviceSpace", typeof(Int32));
            this.DeviceIsUSB = (bool)info.GetValue("DeviceIsUSB", typeof(bool));
            this.DeviceUNC = (string)info.GetValue("DeviceUNC", typeof(String));
            this.UNCBackupPath = (string)info.GetValue("UNCBackupPath", typeof(String));
            this.DeviceIsNAS = (bool)info.GetValue("DeviceIsNAS", typeof(bool));
            this.DestinationFolder = (string)info.GetValue("DestinationFolder", typeof(String));

            this.rDeviceID = (string)info.GetValue("rDeviceID", typeof(String));
            this.rDeviceName = (string)info.GetValue("rDeviceName", typeof(String));
            this.rDeviceUNC = (string)info.GetValue("rDeviceUNC", typeof(String));
            this.rUNCPath = (string)info.GetValue("rUNCPath", typeof(String));
            this.rDestinationFolder = (string)info.GetValue("rDestinationFolder", typeof(String));

            this.rFrequencyHour = (Int32)info.GetValue("rFrequencyHour", typeof(Int32));
            this.rFrequencyMinute = (Int32)info.GetValue("rFrequencyMinute", typeof(Int32));
            this.rFrequencyRetry = (Int32)info.GetValue("rFrequencyRetry", typeof(Int32));

            this.DefaultFrequency = (Definitions.Frequencies)info.GetValue("DefaultFrequency", typeof(Definitions.Frequencies));
            this.DefaultHour1 = (DateTime)info.GetValue("DefaultHour1", typeof(DateTime));
            this.DefaultHour2 = (DateTime)info.GetValue("DefaultHour2", typeof(DateTime));

            this.DisactivateAll = (bool)info.GetValue("DisactivateAll", typeof(bool));
            this.TemporaryFileForRestore = (bool)info.GetValue("TemporaryFileForRestore", typeof(bool));

            this.LogTraces = (Int32)info.GetValue("LogTraces", typeof(Int32));

            // No list is created in this constructor, so the lists are exactly what the stream
            // held, and a list stored as null stays null.
            this.ScheduleList = (List<ScheduleSettings>)info.GetValue("ScheduleList", typeof(List<ScheduleSettings>));

            this.ModuleList = (List<XMLModule>)info.GetValue("ModuleList", typeof(List<XMLModule>));
            this.OptionList = (List<XMLOption>)info.GetValue("OptionList", typeof(List<XMLOption>));
        }

        /// <summary>
        /// Serialization feature
        /// </summary>
        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Writes 25 scalar values and the three lists, each under the name the serialization
            // constructor reads; the lists go in as whole objects, so their item types must be
            // serializable by whatever formatter is used.
            info.AddValue("ManagerVersion", this.ManagerVersion, typeof(String));
            info.AddValue("ProcessID", this.ProcessID, typeof(String));
            info.AddValue("ProcessName", this.ProcessName, typeof(String));
            info.AddValue("DeviceID", this.DeviceID, typeof(String));
            info.AddValue("DeviceName", this.DeviceName, typeof(String));
            info.AddValue("DeviceSpace", this.DeviceSpace, typeof(Int32));
            info.AddValue("DeviceIsUSB", this.DeviceIsUSB, typeof(bool));
            info.AddValue("DeviceUNC", this.DeviceUNC, typeof(String));
            info.AddValue("UNCBackupPath", this.UNCBackupPath, typeof(String));
            info.AddValue("DeviceIsNAS", this.DeviceIsNAS, typeof(bool));
            info.AddValue("DestinationFolder", this.DestinationFolder, typeof(String));

            info.AddValue("rDeviceID", this.rDeviceID, typeof(String));
            info.AddValue("rDeviceName", this.rDeviceName, typeof(String));
            info.AddValue("rDeviceUNC", this.rDeviceUNC, typeof(String));
            info.AddValue("rUNCPath", this.rUNCPath, typeof(String));
            info.AddValue("rDestinationFolder", this.rDestinationFolder, typeof(String));

            info.AddValue("rFrequencyHour", this.rFrequencyHour, typeof(Int32));
            info.AddValue("rFrequencyMinute", this.rFrequencyMinute, typeof(Int32));
            info.AddValue("rFrequencyRetry", this.rFrequencyRetry, typeof(Int32));

            info.AddValue("DefaultFrequency", this.DefaultFrequency, typeof(Definitions.Frequencies));
            info.AddValue("DefaultHour1", this.DefaultHour1, typeof(DateTime));
            info.AddValue("DefaultHour2", this.DefaultHour2, typeof(DateTime));

            info.AddValue("DisactivateAll", this.DisactivateAll, typeof(bool));
            info.AddValue("TemporaryFileForRestore", this.TemporaryFileForRestore, typeof(bool));

            info.AddValue("LogTraces", this.LogTraces, typeof(Int32));

            info.AddValue("ScheduleList", this.ScheduleList, typeof(List<ScheduleSettings>));

            info.AddValue("ModuleList", this.ModuleList, typeof(List<XMLModule>));
            info.AddValue("OptionList", this.OptionList, typeof(List<XMLOption>));
        }

        /// <summary>
        /// tell if two master configurations are equal
        /// </summary>
        public static bool IsEqual(ref XMLMaster Source, ref XMLMaster Dest)
        {
            //test if a master configuration is equal to another one
            //useful to see if settings need to save

            try
            {
                // Only eight values are compared: process ID and name, device ID, the USB and NAS
                // flags, DisactivateAll and the two UNC strings; differences in any other field or
                // in the lists still give true, e.g. two configurations differing only in
                // DeviceName are equal. A null Source, Dest or Source string throws and the catch
                // returns false; a null Dest string alone also gives false.
                if (!Source.ProcessID.Equals(Dest.ProcessID)) { return false; }
                if (!Source.ProcessName.Equals(Dest.ProcessName)) { return false; }
                if (!Source.DeviceID.Equals(Dest.DeviceID)) { return false; }
                if (!Source.DeviceIsUSB.Equals(Dest.DeviceIsUSB)) { return false; }
                if (!Source.DeviceIsNAS.Equals(Dest.DeviceIsNAS)) { return false; }
                if (!Source.DisactivateAll.Equals(Dest.DisactivateAll)) { return false; }
                if (!Source.DeviceUNC.Equals(Dest.DeviceUNC)) { return false; }
                if (!Source.UNCBackupPath.Equals(Dest.UNCBackupPath)) { return false; }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Clone a master configuration to another one
        /// </summary>
        public static void Clone(ref XMLMaster Source, ref XMLMaster Dest)
        {
            // Dest's object is changed in place and its reference is not replaced, so every holder
            // of it sees the new values. Strings are immutable, so sharing string instances with
            // Source does not tie later edits together.
            Dest.DefaultFrequency = Source.DefaultFrequency;
            Dest.DefaultHour1 = Source.DefaultHour1;
            Dest.DefaultHour2 = Source.DefaultHour2;

            Dest.DeviceID = Source.DeviceID;
            Dest.DeviceName = Source.DeviceName;
            Dest.DeviceSpace = Source.DeviceSpace;
            Dest.DeviceIsUSB = Source.DeviceIsUSB;
            Dest.DeviceIsNAS = Source.DeviceIsNAS;
            Dest.DeviceUNC = Source.DeviceUNC;
            Dest.UNCBackupPath = Source.UNCBackupPath;
            Dest.DestinationFolder = Source.DestinationFolder;

            Dest.rDestinationFolder = Source.rDestinationFolder;
            Dest.rDeviceID = Source.rDeviceID;
            Dest.rDeviceName = Source.rDeviceName;
            Dest.rDeviceUNC = Source.rDeviceUNC;
            Dest.rUNCPath = Source.rUNCPath;
            Dest.rFrequencyHour = Source.rFrequencyHour;
            Dest.rFrequencyMinute = Source.rFrequencyMinute;
            Dest.rFrequencyRetry = Source.rFrequencyRetry;

            Dest.DisactivateAll = Source.DisactivateAll;

            Dest.ManagerVersion = Source.ManagerVersion;
            Dest.ProcessID = Source.ProcessID;
            Dest.ProcessName = Source.ProcessName;

            Dest.TemporaryFileForRestore = Source.TemporaryFileForRestore;

            Dest.LogTraces = Source.LogTraces;

            // Source and Dest must be different objects: clearing Dest's list first would
            // otherwise empty the list the loop then reads. Each option is a new XMLOption with
            // Name and Parameter set, so later edits to Dest's options do not reach Source's
            // items.
            Dest.OptionList.Clear();
            foreach (XMLOption Opt in Source.OptionList)
            {
                XMLOption ModOpt = new XMLOption();
                ModOpt.Name = Opt.Name;
                ModOpt.Parameter = Opt.Parameter;
                Dest.OptionList.Add(ModOpt);
            }

            Dest.ModuleList.Clear();
            foreach (XMLModule Mod in Source.ModuleList)
            {
                XMLModule NewMod = new XMLModule();
                // Copying each module's contents is left to XMLModule.CopyModules, which fills the
                // fresh NewMod before it is added.
                XMLModule.CopyModules(Mod, ref NewMod);
                Dest.ModuleList.Add(NewMod);
            }

            // Schedules are rebuilt the same way, setting five members on each new
            // ScheduleSettings: ModuleName, the three Allow flags and Persistent.
            Dest.ScheduleList.Clear();
            foreach (ScheduleSettings Sc in Source.ScheduleList)
            {
                ScheduleSettings NewSc = new ScheduleSettings();
                NewSc.ModuleName = Sc.ModuleName;
                NewSc.AllowAuto = Sc.AllowAuto;
                NewSc.AllowManual = Sc.AllowManual;
                NewSc.AllowRestore = Sc.AllowRestore;
                NewSc.Persistent = Sc.Persistent;
                Dest.ScheduleList.Add(NewSc);
            }


        }
    }
}
