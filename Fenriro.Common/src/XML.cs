/*
 * Defines XML-mapped settings records: one backup module with its schedules, paths, options and
 * restore requests, plus the per-module permissions in ScheduleSettings. XmlSerializer builds an
 * XMLModule through its parameterless constructor and then fills the fields and lists from
 * matching elements. The static helpers work on two existing instances: IsEqual and
 * IsEqualSettingsOnly compare them field by field and stop at the first difference, while
 * CopyModules overwrites an existing Dest in place. Each class also has a constructor and a
 * GetObjectData method that read and write the same named values in a SerializationInfo.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Security;

namespace Fenriro.Common
{
    /// <summary>
    /// Holds one module's configuration; the element names set by the attributes are what the XML
    /// files contain, so changing an attribute string changes the file format.
    /// </summary>
    [Serializable()]
    [XmlRoot("Module")]
    public class XMLModule
    {
        /// <summary>
        /// Neither equality helper compares the name, so two modules with different names but the
        /// same settings compare equal; CopyModules does copy it.
        /// </summary>
        [XmlElement("ModuleName")]
        public string ModuleName;
        [XmlElement("SpecialFolder")]
        public bool SpecialFolder;
        [XmlElement("UseFSWList")]
        public bool UseFSWList;
        [XmlElement("Frequency")]
        public Definitions.Frequencies Frequency;
        /// <summary>
        /// The XML element is "FrequencyHours" while the field is FrequencyHoursOrMinutes; files
        /// carry the element name, and the initializer leaves 1 when that element is absent.
        /// </summary>
        [XmlElement("FrequencyHours")]
        public int FrequencyHoursOrMinutes = 1;
        /// <summary>
        /// DateTime.MinValue is what remains when the XML has no Hour1 element; Hour2 below behaves
        /// the same way.
        /// </summary>
        [XmlElement("Hour1")]
        public DateTime Hour1 = DateTime.MinValue;
        [XmlElement("Hour2")]
        public DateTime Hour2 = DateTime.MinValue;
        /// <summary>
        /// XmlElement on a list writes each Schedule as a repeated sibling &lt;Schedules&gt;
        /// element with no wrapper, and the lists below are written the same way.
        /// </summary>
        [XmlElement("Schedules")]
        public List<Schedule> Schedules;
        [XmlElement("ShadowCopy")]
        public bool ShadowCopy;
        /// <summary>
        /// CopyModules copies Action, but neither equality helper compares it.
        /// </summary>
        [XmlElement("Action")]
        public Definitions.ModuleActions Action;
        /// <summary>
        /// Both equality helpers and CopyModules read through Details; if it is null, IsEqual
        /// returns false and CopyModules throws.
        /// </summary>
        [XmlElement("Details")]
        public Details Details;


        [XmlIgnore]
        private List<XMLInclude> pIncludeList;
        /// <summary>
        /// Each entry is written as its own &lt;Include&gt; element; IsEqual compares only the Path
        /// of each entry.
        /// </summary>
        [XmlElement("Include")]
        public List<XMLInclude> IncludeList
        {
            get { return pIncludeList; }
            set { pIncludeList = value; }
        }

        [XmlIgnore]
        private List<XMLFSW> pFSWList;
        /// <summary>
        /// Each entry is written as a &lt;FSWList&gt; element; only Path takes part in comparison
        /// and copying.
        /// </summary>
        [XmlElement("FSWList")]
        public List<XMLFSW> FSWList
        {
            get { return pFSWList; }
            set { pFSWList = value; }
        }

        [XmlIgnore]
        private List<XMLExclude> pExcludeList;
        /// <summary>
        /// Each entry is written as an &lt;Exclude&gt; element; IsEqual compares Path, FileFilter
        /// and Recursive.
        /// </summary>
        [XmlElement("Exclude")]
        public List<XMLExclude> ExcludeList
        {
            get { return pExcludeList; }
            set { pExcludeList = value; }
        }

        [XmlIgnore]
        private List<XMLRestoreParameters> pRestoreParameterList;
        /// <summary>
        /// Restore requests are copied by CopyModules but take no part in either equality check, so
        /// adding one does not make two modules unequal.
        /// </summary>
        [XmlElement("Restore")]
        public List<XMLRestoreParameters> RestoreParameterList
        {
            get { return pRestoreParameterList; }
            set { pRestoreParameterList = value; }
        }

        [XmlIgnore]
        private List<XMLOption> pOptionList;
        /// <summary>
        /// Each entry is written as an &lt;OptionList&gt; element holding a Name and a Parameter.
        /// </summary>
        [XmlElement("OptionList")]
        public List<XMLOption> OptionList
        {
            get { return pOptionList; }
            set { pOptionList = value; }
        }

        /// <summary>
        /// Creating every list and Details up front lets XmlSerializer append to them and lets
        /// CopyModules call Clear and foreach without null checks; lists with no elements in the
        /// XML stay empty rather than null.
        /// </summary>
        public XMLModule()
        {
            IncludeList = new List<XMLInclude>();
            FSWList = new List<XMLFSW>();
            OptionList = new List<XMLOption>();
            ExcludeList = new List<XMLExclude>();
            Details = new Details();
            RestoreParameterList = new List<XMLRestoreParameters>();
            Schedules = new List<Schedule>();
        }

        /// <summary>
        /// Reads the named values that GetObjectData writes; every key must match exactly, because
        /// a missing name makes GetValue throw.
        /// </summary>
        public XMLModule(SerializationInfo info, StreamingContext ctxt)
        {
            ModuleName = (string)info.GetValue("ModuleName", typeof(string));
            SpecialFolder = (bool)info.GetValue("SpecialFolder", typeof(bool));
            UseFSWList = (bool)info.GetValue("UseFSWList", typeof(bool));
            Frequency = (Definitions.Frequencies)info.GetValue("Frequency", typeof(Definitions.Frequencies));
            FrequencyHoursOrMinutes = (int)info.GetValue("FrequencyHoursOrMinutes", typeof(int));
            Hour1 = (DateTime)info.GetValue("Hour1", typeof(DateTime));
            Hour2 = (DateTime)info.GetValue("Hour2", typeof(DateTime));
            Schedules = (List<Schedule>)info.GetValue("Schedules", typeof(List<Schedule>));
            ShadowCopy = (bool)info.GetValue("ShadowCopy", typeof(bool));
            Action = (Definitions.ModuleActions)info.GetValue("Action", typeof(Definitions.ModuleActions));
            Details = (Details)info.GetValue("Details", typeof(Details));
            IncludeList = (List<XMLInclude>)info.GetValue("IncludeList", typeof(List<XMLInclude>));
            FSWList = (List<XMLFSW>)info.GetValue("FSWList", typeof(List<XMLFSW>));
            ExcludeList = (List<XMLExclude>)info.GetValue("ExcludeList", typeof(List<XMLExclude>));
            RestoreParameterList = (List<XMLRestoreParameters>)info.GetValue("RestoreParameterList", typeof(List<XMLRestoreParameters>));
            OptionList = (List<XMLOption>)info.GetValue("OptionList", typeof(List<XMLOption>));
        }

        /// <summary>
        /// These keys are the field names, such as "IncludeList", not the XML element names such as
        /// "Include"; the constructor above must use the same strings.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ModuleName", ModuleName, typeof(string));
            info.AddValue("SpecialFolder", SpecialFolder, typeof(bool));
            info.AddValue("UseFSWList", UseFSWList, typeof(bool));
            info.AddValue("Frequency", Frequency, typeof(Definitions.Frequencies));
            info.AddValue("FrequencyHoursOrMinutes", FrequencyHoursOrMinutes, typeof(int));
            info.AddValue("Hour1", Hour1, typeof(DateTime));
            info.AddValue("Hour2", Hour2, typeof(DateTime));
            info.AddValue("Schedules", Schedules, typeof(List<Schedule>));
            info.AddValue("ShadowCopy", ShadowCopy, typeof(bool));
            info.AddValue("Action", Action, typeof(Definitions.ModuleActions));
            info.AddValue("Details", Details, typeof(Details));
            info.AddValue("IncludeList", IncludeList, typeof(List<XMLInclude>));
            info.AddValue("FSWList", FSWList, typeof(List<XMLFSW>));
            info.AddValue("ExcludeList", ExcludeList, typeof(List<XMLExclude>));
            info.AddValue("RestoreParameterList", RestoreParameterList, typeof(List<XMLRestoreParameters>));
            info.AddValue("OptionList", OptionList, typeof(List<XMLOption>));
        }

        #region Help Functions
        /// <summary>
        /// Returns true when every compared field matches. ModuleName, Action, RestoreParameterList
        /// and Details.FuzzyCount are not compared. Any exception inside, such as a null Source,
        /// Dest or Details, is caught and gives false.
        /// </summary>
        public static bool IsEqual(XMLModule Source, XMLModule Dest)
        {
            try
            {
                // Each check returns false at the first mismatch, so the order of these lines only
                // affects which field ends the comparison.
                if (!Source.SpecialFolder.Equals(Dest.SpecialFolder)) return false;
                if (!Source.UseFSWList.Equals(Dest.UseFSWList)) return false;
                if (!Source.Frequency.Equals(Dest.Frequency)) return false;
                if (!Source.FrequencyHoursOrMinutes.Equals(Dest.FrequencyHoursOrMinutes)) return false;
                if (!Source.Hour1.Equals(Dest.Hour1)) return false;
                if (!Source.Hour2.Equals(Dest.Hour2)) return false;
                if (!Source.ShadowCopy.Equals(Dest.ShadowCopy)) return false;
                // The Details checks use Equals on each field pair, so a null reference-type field
                // on the Source side would throw and end in the catch.
                if (!Source.Details.Snapshots.Equals(Dest.Details.Snapshots)) return false;
                if (!Source.Details.ReverseDeltaResetCount.Equals(Dest.Details.ReverseDeltaResetCount)) return false;
                if (!Source.Details.ReverseDelta.Equals(Dest.Details.ReverseDelta)) return false;
                if (!Source.Details.ReverseDeltaBlockSize.Equals(Dest.Details.ReverseDeltaBlockSize)) return false;
                if (!Source.Details.TakeScreenShot.Equals(Dest.Details.TakeScreenShot)) return false;
                if (!Source.Details.IncludeSubDirs.Equals(Dest.Details.IncludeSubDirs)) return false;
                if (!Source.Details.TrackSize.Equals(Dest.Details.TrackSize)) return false;
                if (!Source.Details.PositiveFilter.Equals(Dest.Details.PositiveFilter)) return false;
                if (!Source.Details.EfficientDeletion.Equals(Dest.Details.EfficientDeletion)) return false;
                if (!Source.Details.UseCompression.Equals(Dest.Details.UseCompression)) return false;
                if (!Source.Details.UseEncryption.Equals(Dest.Details.UseEncryption)) return false;
                if (!Source.Details.ContinueWithSnapshotFail.Equals(Dest.Details.ContinueWithSnapshotFail)) return false;
                if (!Source.Details.TrimSnapshotsTime.Equals(Dest.Details.TrimSnapshotsTime)) return false;
                if (!Source.Details.TrimSnapshotsCount.Equals(Dest.Details.TrimSnapshotsCount)) return false;
                if (!Source.Details.TrimSnapshotsSize.Equals(Dest.Details.TrimSnapshotsSize)) return false;

                // A list is compared only when both sides are non-null; if either is null the
                // whole block is skipped, so a null list against three schedules still counts as
                // equal.
                if ((Source.Schedules != null) && (Dest.Schedules != null))
                {
                    if ((Source.Schedules == null) || (Dest.Schedules == null)) return false;
                    // After the counts match, entries are paired by index; for example, Source [A,
                    // B] and Dest [B, A] fail at i = 0 even though they hold the same schedules.
                    if (Source.Schedules.Count != Dest.Schedules.Count) return false;
                    Int32 i = 0;
                    foreach (Schedule Entry in Source.Schedules)
                    {
                        // Days are compared only when both sides have a list, and by position:
                        // [Monday, Friday] against [Friday, Monday] returns false at k = 0.
                        if ((Entry.Days != null) && (Dest.Schedules[i].Days != null))
                        {
                            if ((Entry.Days == null) || (Dest.Schedules[i].Days == null)) return false;
                            if (Entry.Days.Count != Dest.Schedules[i].Days.Count) return false;
                            Int32 k = 0;
                            foreach (DayOfWeek d in Entry.Days)
                            {
                                if (d != Dest.Schedules[i].Days[k]) return false;
                                k++;
                            }
                        }
                        // The start and end times are compared as separate hour and minute values,
                        // together with the type and detail of the schedule.
                        if (Entry.StartHour != Dest.Schedules[i].StartHour) return false;
                        if (Entry.StartMinute != Dest.Schedules[i].StartMinute) return false;
                        if (Entry.EndHour != Dest.Schedules[i].EndHour) return false;
                        if (Entry.EndMinute != Dest.Schedules[i].EndMinute) return false;
                        if (Entry.ScheduleType != Dest.Schedules[i].ScheduleType) return false;
                        if (Entry.ScheduleDetail != Dest.Schedules[i].ScheduleDetail) return false;
                        i++;
                    }
                }
                // Include entries are compared by Path alone; a different LatestDestPath does not
                // make the modules unequal.
                if ((Source.IncludeList != null) && (Dest.IncludeList != null))
                {
                    if ((Source.IncludeList == null) || (Dest.IncludeList == null)) return false;
                    if (Source.IncludeList.Count != Dest.IncludeList.Count) return false;
                    if (Source.IncludeList.Count != 0)
                    {
                        Int32 i = 0;
                        foreach (XMLInclude Entry in Source.IncludeList)
                        {
                            // String != is an ordinal, case-sensitive comparison, so "C:\Data" and
                            // "c:\data" count as different paths.
                            if (Entry.Path != Dest.IncludeList[i].Path) return false;
                            i++;
                        }
                    }
                }
                // FSW entries follow the same null, count and by-index rules as the Include list,
                // comparing only Path.
                if ((Source.FSWList != null) && (Dest.FSWList != null))
                {
                    if ((Source.FSWList == null) || (Dest.FSWList == null)) return false;
                    if (Source.FSWList.Count != Dest.FSWList.Count) return false;
                    if (Source.FSWList.Count != 0)
                    {
                        Int32 i = 0;
                        foreach (XMLFSW Entry in Source.FSWList)
                        {
                            if (Entry.Path != Dest.FSWList[i].Path) return false;
                            i++;
                        }
                    }
                }
                // Exclude entries must match on all three fields at the same index.
                if ((Source.ExcludeList != null) && (Dest.ExcludeList != null))
                {
                    if ((Source.ExcludeList == null) || (Dest.ExcludeList == null)) return false;
                    if (Source.ExcludeList.Count != Dest.ExcludeList.Count) return false;
                    if (Source.ExcludeList.Count != 0)
                    {
                        Int32 i = 0;
                        foreach (XMLExclude Entry in Source.ExcludeList)
                        {
                            if (Entry.Path != Dest.ExcludeList[i].Path) return false;
                            if (Entry.FileFilter != Dest.ExcludeList[i].FileFilter) return false;
                            if (Entry.Recursive != Dest.ExcludeList[i].Recursive) return false;
                            i++;
                        }
                    }
                }
                // Options are compared by Name and Parameter in list order, so reordering options
                // makes the modules unequal.
                if ((Source.OptionList != null) && (Dest.OptionList != null))
                {
                    if ((Source.OptionList == null) || (Dest.OptionList == null)) return false;
                    if (Source.OptionList.Count != Dest.OptionList.Count) return false;
                    if (Source.OptionList.Count != 0)
                    {
                        Int32 i = 0;
                        foreach (XMLOption Entry in Source.OptionList)
                        {
                            if (Entry.Name != Dest.OptionList[i].Name) return false;
                            if (Entry.Parameter != Dest.OptionList[i].Parameter) return false;
                            i++;
                        }
                    }
                }

                // This line is reached only when no compared field or list entry differed and
                // nothing threw.
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Compares only the timing, shadow copy, reverse delta, trim and snapshot-failure settings
        /// plus the schedules. Modules that differ only in paths, options, compression, encryption
        /// or other Details flags return true. Exceptions also give false here.
        /// </summary>
        public static bool IsEqualSettingsOnly(XMLModule Source, XMLModule Dest)
        {
            try
            {
                if (!Source.Frequency.Equals(Dest.Frequency)) return false;
                if (!Source.FrequencyHoursOrMinutes.Equals(Dest.FrequencyHoursOrMinutes)) return false;
                if (!Source.Hour1.Equals(Dest.Hour1)) return false;
                if (!Source.Hour2.Equals(Dest.Hour2)) return false;
                if (!Source.ShadowCopy.Equals(Dest.ShadowCopy)) return false;
                if (!Source.Details.ReverseDeltaResetCount.Equals(Dest.Details.ReverseDeltaResetCount)) return false;
                if (!Source.Details.ReverseDelta.Equals(Dest.Details.ReverseDelta)) return false;
                if (!Source.Details.ReverseDeltaBlockSize.Equals(Dest.Details.ReverseDeltaBlockSize)) return false;
                if (!Source.Details.ContinueWithSnapshotFail.Equals(Dest.Details.ContinueWithSnapshotFail)) return false;
                if (!Source.Details.TrimSnapshotsTime.Equals(Dest.Details.TrimSnapshotsTime)) return false;
                if (!Source.Details.TrimSnapshotsCount.Equals(Dest.Details.TrimSnapshotsCount)) return false;
                if (!Source.Details.TrimSnapshotsSize.Equals(Dest.Details.TrimSnapshotsSize)) return false;

                // Schedules use the same rules as in IsEqual: they are skipped when either list is
                // null, and the schedules and their days are paired by index.
                if ((Source.Schedules != null) && (Dest.Schedules != null))
                {
                    if ((Source.Schedules == null) || (Dest.Schedules == null)) return false;
                    if (Source.Schedules.Count != Dest.Schedules.Count) return false;
                    Int32 i = 0;
                    foreach (Schedule Entry in Source.Schedules)
                    {
                        if ((Entry.Days != null) && (Dest.Schedules[i].Days != null))
                        {
                            if ((Entry.Days == null) || (Dest.Schedules[i].Days == null)) return false;
                            if (Entry.Days.Count != Dest.Schedules[i].Days.Count) return false;
                            Int32 k = 0;
                            foreach (DayOfWeek d in Entry.Days)
                            {
                                if (d != Dest.Schedules[i].Days[k]) return false;
                                k++;
                            }
                        }
                        if (Entry.StartHour != Dest.Schedules[i].StartHour) return false;
                        if (Entry.StartMinute != Dest.Schedules[i].StartMinute) return false;
                        if (Entry.EndHour != Dest.Schedules[i].EndHour) return false;
                        if (Entry.EndMinute != Dest.Schedules[i].EndMinute) return false;
                        if (Entry.ScheduleType != Dest.Schedules[i].ScheduleType) return false;
                        if (Entry.ScheduleDetail != Dest.Schedules[i].ScheduleDetail) return false;
                        i++;
                    }
                }

                // True here means only that the subset checked above matched.
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Overwrites the fields of an existing Dest with Source's values and rebuilds each of
        /// Dest's lists from new element objects. There is no catch, so a null list or Details on
        /// either side throws. Passing the same instance as Source and Dest empties every list,
        /// because Clear runs before the loop reads the list.
        /// </summary>
        public static void CopyModules(XMLModule Source, ref XMLModule Dest)
        {
            // Scalar fields are assigned directly.
            Dest.Action = Source.Action;
            Dest.Frequency = Source.Frequency;
            Dest.FrequencyHoursOrMinutes = Source.FrequencyHoursOrMinutes;
            Dest.Hour1 = Source.Hour1;
            Dest.Hour2 = Source.Hour2;
            Dest.ModuleName = Source.ModuleName;
            Dest.SpecialFolder = Source.SpecialFolder;
            Dest.UseFSWList = Source.UseFSWList;
            Dest.ShadowCopy = Source.ShadowCopy;

            // Clearing first makes Dest's list match Source's rather than growing on each call.
            Dest.OptionList.Clear();
            foreach (XMLOption i in Source.OptionList)
            {
                // A new XMLOption is built for each entry, so later changes to Dest's entries do
                // not alter Source's list.
                XMLOption Opt = new XMLOption();
                Opt.Name = i.Name;
                Opt.Parameter = i.Parameter;
                Dest.OptionList.Add((XMLOption)Opt);
            }

            Dest.FSWList.Clear();
            foreach (XMLFSW iFSW in Source.FSWList)
            {
                XMLFSW FSW = new XMLFSW();
                FSW.Path = iFSW.Path;
                Dest.FSWList.Add((XMLFSW)FSW);
            }

            Dest.IncludeList.Clear();
            foreach (XMLInclude item in Source.IncludeList)
            {
                XMLInclude Inc = new XMLInclude();
                Inc.Path = item.Path;
                // LatestDestPath is copied even though IsEqual ignores it.
                Inc.LatestDestPath = item.LatestDestPath;

                Dest.IncludeList.Add((XMLInclude)Inc);
            }

            Dest.ExcludeList.Clear();
            foreach (XMLExclude Excl1 in Source.ExcludeList)
            {
                XMLExclude Excl = new XMLExclude();
                Excl.FileFilter = Excl1.FileFilter;
                Excl.Path = Excl1.Path;
                Excl.Recursive = Excl1.Recursive;
                Dest.ExcludeList.Add((XMLExclude)Excl);
            }

            // Restore parameters are copied field by field into new objects; each field is a plain
            // assignment.
            Dest.RestoreParameterList.Clear();
            foreach (XMLRestoreParameters param in Source.RestoreParameterList)
            {
                XMLRestoreParameters Param = new XMLRestoreParameters();
                Param.CleanRestore = param.CleanRestore;
                Param.OverWrite = param.OverWrite;
                Param.RestorePath = param.RestorePath;
                Param.IsFile = param.IsFile;
                Param.SendByEmail = param.SendByEmail;
                Param.Message = param.Message;
                Param.Subject = param.Subject;
                Param.Recipients = param.Recipients;
                Param.SnapshotTime = param.SnapshotTime;
                Param.SourcePath = param.SourcePath;
                Param.LatestPath = param.LatestPath;
                Dest.RestoreParameterList.Add((XMLRestoreParameters)Param);
            }
            // Dest keeps its own Details object and only its fields are overwritten; FuzzyCount is
            // copied here although neither equality helper compares it.
            Dest.Details.ContinueWithSnapshotFail = Source.Details.ContinueWithSnapshotFail;
            Dest.Details.EfficientDeletion = Source.Details.EfficientDeletion;
            Dest.Details.FuzzyCount = Source.Details.FuzzyCount;
            Dest.Details.IncludeSubDirs = Source.Details.IncludeSubDirs;
            Dest.Details.ReverseDeltaResetCount = Source.Details.ReverseDeltaResetCount;
            Dest.Details.ReverseDelta = Source.Details.ReverseDelta;
            Dest.Details.ReverseDeltaBlockSize = Source.Details.ReverseDeltaBlockSize;
            Dest.Details.PositiveFilter = Source.Details.PositiveFilter;
            Dest.Details.Snapshots = Source.Details.Snapshots;
            Dest.Details.TakeScreenShot = Source.Details.TakeScreenShot;
            Dest.Details.TrackSize = Source.Details.TrackSize;
            Dest.Details.UseCompression = Source.Details.UseCompression;
            Dest.Details.UseEncryption = Source.Details.UseEncryption;
            Dest.Details.TrimSnapshotsTime = Source.Details.TrimSnapshotsTime;
            Dest.Details.TrimSnapshotsCount = Source.Details.TrimSnapshotsCount;
            Dest.Details.TrimSnapshotsSize = Source.Details.TrimSnapshotsSize;
            // dSchedule is the source entry and sSchedule the new copy added to Dest.
            Dest.Schedules.Clear();
            foreach (Schedule dSchedule in Source.Schedules)
            {
                Schedule sSchedule = new Schedule();
                // Days are appended in source order, which keeps the by-index comparison in
                // IsEqual true after a copy.
                foreach (DayOfWeek d in dSchedule.Days)
                {
                    sSchedule.Days.Add(d);
                }
                sSchedule.StartHour = dSchedule.StartHour;
                sSchedule.StartMinute = dSchedule.StartMinute;
                sSchedule.EndHour = dSchedule.EndHour;
                sSchedule.EndMinute = dSchedule.EndMinute;
                sSchedule.ScheduleType = dSchedule.ScheduleType;
                sSchedule.ScheduleDetail = dSchedule.ScheduleDetail;
                Dest.Schedules.Add(sSchedule);
            }
        }
        #endregion
    }
    
    /// <summary>
    /// Per-module flags that allow automatic runs, manual runs and restores, plus a Persistent
    /// flag, keyed by ModuleName.
    /// </summary>
    [Serializable()]
    [XmlRoot("ScheduleSettings")]
    public class ScheduleSettings
    {
        [XmlElement("ModuleName")]
        public string ModuleName;
        /// <summary>
        /// The XML uses the short element names "A-A", "A-M", "A-R" and "PER", and the
        /// SerializationInfo keys reuse the same strings.
        /// </summary>
        [XmlElement("A-A")]
        public bool AllowAuto;
        [XmlElement("A-M")]
        public bool AllowManual;
        [XmlElement("A-R")]
        public bool AllowRestore;
        [XmlElement("PER")]
        public bool Persistent;

        /// <summary>
        /// By default everything is allowed and nothing is persistent; ModuleName starts as an
        /// empty string, not null.
        /// </summary>
        public ScheduleSettings()
        {
            ModuleName = "";
            AllowAuto = true;
            AllowManual = true;
            AllowRestore = true;
            Persistent = false;
        }

        /// <summary>
        /// Reads the short keys written by GetObjectData below; renaming a key on one side only
        /// makes GetValue throw.
        /// </summary>
        public ScheduleSettings(SerializationInfo info, StreamingContext ctxt)
        {
            ModuleName = (string)info.GetValue("ModuleName", typeof(string));
            AllowAuto = (bool)info.GetValue("A-A", typeof(bool));
            AllowManual = (bool)info.GetValue("A-M", typeof(bool));
            AllowRestore = (bool)info.GetValue("A-R", typeof(bool));
            Persistent = (bool)info.GetValue("PER", typeof(bool));
        }

        /// <summary>
        /// ModuleName uses its full name as the key, while the flags use the short element strings.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ModuleName", ModuleName, typeof(string));
            info.AddValue("A-A", AllowAuto, typeof(bool));
            info.AddValue("A-M", AllowManual, typeof(bool));
            info.AddValue("A-R", AllowRestore, typeof(bool));
            info.AddValue("PER", Persistent, typeof(bool));
        }
    }
}
