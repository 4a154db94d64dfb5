using System;

namespace Fenriro.Common
{
    /// <summary>
    /// One logical disk, with the fields of the drive query in Hardware.
    /// </summary>
    [Serializable()]
    public class LogicalDrive
    {
        public string Description;
        public string DeviceID;
        public string DriveType;
        public Definitions.DriveTypes DriveTypeID;
        public string FileSystem;
        public string FreeSpace;
        public string Name;
        public string Size;
        public string VolumeName;
        public string VolumeSerialNumber;
    }
}
