/*
 * Checks that the drive listing reports the root mount with its real size, free space, type and a
 * serial, and that a backup drive saved by serial is found again among the attached drives, while
 * an unknown serial is reported as not found.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenriro.Common;
using Xunit;

namespace Fenriro.Tests
{
    public class HardwareTests
    {
        [Fact]
        public void MountsAreListedAndTheBackupDriveIsFoundAgainBySerial()
        {
            List<LogicalDrive> drives = new List<LogicalDrive>();
            // GetLogicalDrives returns false when it succeeds.
            Assert.False(Hardware.GetLogicalDrives(ref drives));
            LogicalDrive root = drives.Single(d => d.DeviceID == "/");
            Assert.Equal(new DriveInfo("/").TotalSize.ToString(), root.Size);
            Assert.True(long.Parse(root.FreeSpace) > 0);
            Assert.Equal(Definitions.DriveTypes.LOCAL_DISK, root.DriveTypeID);
            Assert.False(string.IsNullOrEmpty(root.VolumeSerialNumber));

            // Saved as the setup does: serial in DeviceID, "<DeviceID> <VolumeName> (<DriveType>)" in DeviceName.
            XMLMaster master = new XMLMaster { DeviceID = root.VolumeSerialNumber, DeviceName = root.DeviceID + " " + root.VolumeName + " (" + root.DriveType + ")" };
            LogicalDrive found = null;
            // False here means the drive was found. It is found through the serial alone, although
            // DeviceName is also filled in.
            Assert.False(XMLFileUtilities.GetAttachedDrive(ref master, ref found, true));
            Assert.Equal("/", found.DeviceID);

            master.DeviceID = root.VolumeSerialNumber + "0";
            // Appending a character gives a serial that no mount has. The call then returns true
            // and leaves a drive with no DeviceID.
            Assert.True(XMLFileUtilities.GetAttachedDrive(ref master, ref found, true));
            Assert.Null(found.DeviceID);
        }
    }
}
