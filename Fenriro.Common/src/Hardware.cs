/*
 * Reads drive information from WMI into LogicalDrive, HardDrive and Mappings objects, and checks
 * whether network paths can be written, with or without stored credentials. Every bool method
 * returns false when it found or read what it looked for, and true otherwise, including when an
 * exception is caught. The readers of Win32_LogicalDisk copy the same properties and give a drive
 * that has no serial a fixed serial for its type, so a serial saved earlier can be compared later.
 * Most of them also skip drives that have no file system, or whose file system name contains
 * csc-cache. Both GetUNCDrive overloads share one lock around their write probe.
 */
using System;
using System.Management;
using Fenriro.Common;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using System.Threading;

namespace Fenriro.Common {
    /// <summary>
    /// Holds only static members; the one shared field is the lock that GetUNCDrive uses.
    /// </summary>
    public class Hardware {

        /// <summary>
        /// Turns a mapped network drive letter into its UNC path through the Windows networking
        /// API.
        /// </summary>
        public static class Pathing {
            /// <summary>
            /// Win32 WNetGetConnection writes the remote name of a local device such as "Z:" into
            /// remoteName and returns 0 on success; length is the buffer size in characters, and
            /// the call updates it when the buffer is too small.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("mpr.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
            public static extern int WNetGetConnection(
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string localName,
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] System.Text.StringBuilder remoteName,
            ref int length);

            /// <summary>
            /// Returns "" for a drive that is not a network drive. Otherwise it returns DeviceID
            /// plus a backslash, replaced by the remote name when the system knows the mapping.
            /// Example: DeviceID "Z:" mapped to \\nas\share gives "\\nas\share"; if the lookup
            /// fails, it gives "Z:\".
            /// </summary>
            public static string GetUNCPath(LogicalDrive LD) {
                try {
                    if (LD.DriveTypeID != Definitions.DriveTypes.NETWORK_DRIVE) {
                        return "";
                    }
                    // The trailing backslash makes "Z:" a root path, so GetFullPath and
                    // GetPathRoot below both yield "Z:\" and the relative part is empty; without
                    // it, "Z:" would resolve to the current folder on that drive.
                    string path = LD.DeviceID + @"\";
                    var sb = new System.Text.StringBuilder(512);
                    // size starts at the buffer capacity of 512 characters and is passed by
                    // reference, as WNetGetConnection expects.
                    var size = sb.Capacity;
                    // Mount-point DeviceIDs such as "/mnt/x" fail this test and come back
                    // unchanged as "/mnt/x\".
                    if (path.Length > 2 && path[1] == ':') {
                        // Check if drive is a network drive, and if so, get the UNC path for it
                        char c = path[0];
                        if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')) {
                            // Only the two-character device name, such as "Z:", is passed; a
                            // nonzero result falls through to return the local path.
                            var error = WNetGetConnection(path.Substring(0, 2), sb, ref size);
                            if (error == 0) {
                                var dir = new System.IO.DirectoryInfo(path);
                                // This is the part after the root; for a root-only path such as
                                // "Z:\" it is empty, so Combine returns the remote name alone.
                                var dirPath = System.IO.Path.GetFullPath(path).Substring(System.IO.Path.GetPathRoot(path).Length);
                                // TrimEnd with an empty array strips trailing white space from the
                                // remote name.
                                return System.IO.Path.Combine(sb.ToString().TrimEnd(new char[] { }), dirPath);
                            }
                        }
                    }
                    // Reached when the device is not a letter plus colon, or when the lookup
                    // returned an error.
                    return path;
                } catch {
                    // Any exception gives "", the same value as for a non-network drive.
                    return "";
                }
            }
        }

        /// <summary>
        /// Checks whether the drive named by xMaster.DeviceName still holds the recorded volume. It
        /// returns false only when that drive's serial equals xMaster.DeviceID and, if
        /// xMaster.DeviceUNC is set, the drive's UNC path equals it ignoring case. DestDrive is
        /// replaced and filled as far as WMI answers, so it can hold partial data when the result
        /// is true.
        /// </summary>
        public static bool RetryLogicalDrive(ref LogicalDrive DestDrive, ref XMLMaster xMaster) {
            try {
                // A fresh object, so no value from the caller's drive survives into the result.
                DestDrive = new LogicalDrive();
                // Names without a drive letter or a mount point, such as UNC paths, cannot be
                // matched here. A mount point is the name up to its first space.
                if (xMaster.DeviceName.Substring(1, 1) != ":" && !xMaster.DeviceName.StartsWith("/")) {
                    // Such names give true without querying WMI. A one-character name, even "/",
                    // throws in Substring above, and the catch returns true as well.
                    return true;
                }

                // Example: "E:\backup" gives "E:", and "/mnt/backup data" gives "/mnt/backup".
                string driveLetter = xMaster.DeviceName.StartsWith("/") ? xMaster.DeviceName.Split(' ')[0] : xMaster.DeviceName.Substring(0, 2);
                // Backslashes and double quotes are escaped because the value sits inside a
                // double-quoted WQL string.
                string sQuery = "SELECT * FROM Win32_LogicalDisk WHERE DeviceID = \"" + driveLetter.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(sQuery);

                // DeviceID is the key of Win32_LogicalDisk. The method returns from inside this
                // loop at the first disk that has a usable file system.
                foreach (ManagementObject logicalDisk in searcher.Get()) {
                    if (logicalDisk["Description"] != null) {
                        DestDrive.Description = logicalDisk["Description"].ToString();
                    }

                    if (logicalDisk["DeviceID"] != null) {
                        DestDrive.DeviceID = logicalDisk["DeviceID"].ToString();
                    }

                    if (logicalDisk["DriveType"] != null) {
                        // The numeric DriveType is cast to the enum used by the serial fallback
                        // below and by GetUNCPath; the same value is also kept as text in
                        // DriveType.
                        DestDrive.DriveTypeID = (Definitions.DriveTypes)UInt32.Parse(logicalDisk["DriveType"].ToString());
                    }

                    if (logicalDisk["DriveType"] != null) {
                        DestDrive.DriveType = logicalDisk["DriveType"].ToString();
                    }

                    if (logicalDisk["FileSystem"] != null) {
                        DestDrive.FileSystem = logicalDisk["FileSystem"].ToString();
                    }

                    // A missing or empty file system, or one whose name contains csc-cache in any
                    // case, skips the rest of the fields. That disk is then never compared, and
                    // the loop ending gives true.
                    if (logicalDisk["FileSystem"] != null && logicalDisk["FileSystem"].ToString() != "" && logicalDisk["FileSystem"].ToString().IndexOf("csc-cache", StringComparison.OrdinalIgnoreCase) <= -1) {
                        if (logicalDisk["FreeSpace"] != null) {
                            DestDrive.FreeSpace = logicalDisk["FreeSpace"].ToString();
                        }

                        if (logicalDisk["Name"] != null) {
                            DestDrive.Name = logicalDisk["Name"].ToString();
                        }

                        if (logicalDisk["Size"] != null) {
                            DestDrive.Size = logicalDisk["Size"].ToString();
                        }

                        if (logicalDisk["VolumeName"] != null) {
                            DestDrive.VolumeName = logicalDisk["VolumeName"].ToString();
                        }

                        if (logicalDisk["VolumeSerialNumber"] != null) {
                            DestDrive.VolumeSerialNumber = logicalDisk["VolumeSerialNumber"].ToString();
                        }

                        // Fallback serials: a network drive with no serial gets "FFFFFFFF", a
                        // local disk "FFFFFFFE" and a removable disk "FFFFFFFD". Each block runs
                        // only while the serial is still empty, and a drive has one type, so at
                        // most one block applies. Other types keep an empty or null serial.
                        if (DestDrive.VolumeSerialNumber == null || DestDrive.VolumeSerialNumber == "") {
                            if (DestDrive.DriveTypeID == Definitions.DriveTypes.NETWORK_DRIVE) {
                                DestDrive.VolumeSerialNumber = "FFFFFFFF";
                            }
                        }

                        if (DestDrive.VolumeSerialNumber == null || DestDrive.VolumeSerialNumber == "") {
                            if (DestDrive.DriveTypeID == Definitions.DriveTypes.LOCAL_DISK) {
                                DestDrive.VolumeSerialNumber = "FFFFFFFE";
                            }
                        }

                        if (DestDrive.VolumeSerialNumber == null || DestDrive.VolumeSerialNumber == "") {
                            if (DestDrive.DriveTypeID == Definitions.DriveTypes.REMOVABLE_DISK) {
                                DestDrive.VolumeSerialNumber = "FFFFFFFD";
                            }
                        }

                        // Example: a network drive with no serial gets "FFFFFFFF", which equals a
                        // recorded DeviceID of "FFFFFFFF" for any share mapped to that letter.
                        // When DeviceUNC is set, the UNC comparison is therefore what tells shares
                        // apart.
                        if (DestDrive.VolumeSerialNumber == xMaster.DeviceID) {
                            // An empty DeviceUNC accepts the serial match alone. Otherwise
                            // GetUNCPath must return the same UNC, compared without case; because
                            // GetUNCPath returns "" for non-network drives, a set DeviceUNC can
                            // match only a network drive.
                            if (xMaster.DeviceUNC == null || xMaster.DeviceUNC == "" || String.Compare(Hardware.Pathing.GetUNCPath(DestDrive), xMaster.DeviceUNC, true) == 0) {
                                return false;
                            }
                        }

                        // The serial or the UNC differs, so the drive at that letter holds another
                        // volume.
                        return true;
                    }
                }
                // Reached when no disk has that DeviceID, or when the only disk found has no
                // usable file system.
                return true;
            } catch {
                // Any failure, including a name too short for Substring or a WMI error, counts as
                // not matched.
                return true;
            }
        }

        /// <summary>
        /// Performs the same check as RetryLogicalDrive, step for step, against the redundant
        /// fields. It returns false only when the drive at rDeviceName carries serial rDeviceID
        /// and, if rDeviceUNC is set, has that same UNC path.
        /// </summary>
        public static bool RetryRedundantDrive(ref LogicalDrive DestDrive, ref XMLMaster xMaster) {
            try {
                DestDrive = new LogicalDrive();
                // Names without a drive letter or a mount point are reported as not found.
                if (xMaster.rDeviceName.Substring(1, 1) != ":" && !xMaster.rDeviceName.StartsWith("/")) {
                    // A one-character name throws in Substring above, and the catch gives true.
                    return true;
                }

                // Gives the drive letter "F:" from "F:\copy", or the mount point up to its first
                // space.
                string driveLetter = xMaster.rDeviceName.StartsWith("/") ? xMaster.rDeviceName.Split(' ')[0] : xMaster.rDeviceName.Substring(0, 2);
                // Escaped as in RetryLogicalDrive, so the value stays a single double-quoted WQL
                // string literal.
                string sQuery = "SELECT * FROM Win32_LogicalDisk WHERE DeviceID = \"" + driveLetter.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(sQuery);

                // As in RetryLogicalDrive, the method returns from inside the loop at the first
                // disk that has a usable file system.
                foreach (ManagementObject logicalDisk in searcher.Get()) {
                    if (logicalDisk["Description"] != null) {
                        DestDrive.Description = logicalDisk["Description"].ToString();
                    }

                    if (logicalDisk["DeviceID"] != null) {
                        DestDrive.DeviceID = logicalDisk["DeviceID"].ToString();
                    }

                    if (logicalDisk["DriveType"] != null) {
                        DestDrive.DriveTypeID = (Definitions.DriveTypes)UInt32.Parse(logicalDisk["DriveType"].ToString());
                    }

                    if (logicalDisk["DriveType"] != null) {
                        DestDrive.DriveType = logicalDisk["DriveType"].ToString();
                    }

                    if (logicalDisk["FileSystem"] != null) {
                        DestDrive.FileSystem = logicalDisk["FileSystem"].ToString();
                    }

                    // A disk without a usable file system is left unmatched, and the loop ending
                    // gives true.
                    if (logicalDisk["FileSystem"] != null && logicalDisk["FileSystem"].ToString() != "" && logicalDisk["FileSystem"].ToString().IndexOf("csc-cache", StringComparison.OrdinalIgnoreCase) <= -1) {
                        if (logicalDisk["FreeSpace"] != null) {
                            DestDrive.FreeSpace = logicalDisk["FreeSpace"].ToString();
                        }

                        if (logicalDisk["Name"] != null) {
                            DestDrive.Name = logicalDisk["Name"].ToString();
                        }

                        if (logicalDisk["Size"] != null) {
                            DestDrive.Size = logicalDisk["Size"].ToString();
                        }

                        if (logicalDisk["VolumeName"] != null) {
                            DestDrive.VolumeName = logicalDisk["VolumeName"].ToString();
                        }

                        if (logicalDisk["VolumeSerialNumber"] != null) {
                            DestDrive.VolumeSerialNumber = logicalDisk["VolumeSerialNumber"].ToString();
                        }

                        // These are the same per-type fallback serials as in RetryLogicalDrive, so
                        // a redundant drive recorded with one of them can match again.
                        if (DestDrive.VolumeSerialNumber == null || DestDrive.VolumeSerialNumber == "") {
                            if (DestDrive.DriveTypeID == Definitions.DriveTypes.NETWORK_DRIVE) {
                                DestDrive.VolumeSerialNumber = "FFFFFFFF";
                            }
                        }

                        if (DestDrive.VolumeSerialNumber == null || DestDrive.VolumeSerialNumber == "") {
                            if (DestDrive.DriveTypeID == Definitions.DriveTypes.LOCAL_DISK) {
                                DestDrive.VolumeSerialNumber = "FFFFFFFE";
                            }
                        }

                        if (DestDrive.VolumeSerialNumber == null || DestDrive.VolumeSerialNumber == "") {
                            if (DestDrive.DriveTypeID == Definitions.DriveTypes.REMOVABLE_DISK) {
                                DestDrive.VolumeSerialNumber = "FFFFFFFD";
                            }
                        }

                        // The redundant pair is matched on rDeviceID, and then on rDeviceUNC when
                        // that is set.
                        if (DestDrive.VolumeSerialNumber == xMaster.rDeviceID) {
                            if (xMaster.rDeviceUNC == null || xMaster.rDeviceUNC == "" || String.Compare(Hardware.Pathing.GetUNCPath(DestDrive), xMaster.rDeviceUNC, true) == 0) {
                                return false;
                            }
                        }

                        return true;
                    }
                }
                // Reached when no disk with that DeviceID has a usable file system.
                return true;
            } catch {
                // A short name or a WMI error counts as not matched.
                return true;
            }
        }

        /// <summary>
        /// The root of the drive a path lies on, as the drive query names drives: "E:\" for a path
        /// that starts with a drive letter, else the mount point that holds the path (the longest
        /// DeviceID that is the path or a folder above it), such as "/" or "/mnt/backup". Null
        /// when no drive holds it.
        /// </summary>
        public static string GetDriveRoot(string Path) {
            // A drive-letter path needs at least three characters: "E:\x" gives "E:\", while a
            // bare "E:" throws in Substring, and no catch surrounds this call.
            if (Path.Length > 1 && Path[1] == ':') {
                return Path.Substring(0, 3);
            }
            // Backslashes become slashes, so a path such as "\mnt\backup\day1" can be matched
            // against mount-point DeviceIDs.
            string unixPath = Path.Replace('\\', '/');
            string root = null;
            List<LogicalDrive> drives = new List<LogicalDrive>();
            // This list holds only drives with a usable file system. Its return value is not
            // checked, so a failed query leaves whatever was read before the failure.
            GetLogicalDrivesNoTimeout(ref drives);
            foreach (LogicalDrive drive in drives) {
                string id = drive.DeviceID;
                // Example: with DeviceIDs "/" and "/mnt/backup", the path "/mnt/backup/day1"
                // matches "/" first and then the longer "/mnt/backup", which wins. "/mnt/backupX"
                // matches only "/", because a prefix must end at a slash.
                if (id != null && (root == null || id.Length > root.Length) && (unixPath == id || unixPath.StartsWith(id.EndsWith("/") ? id : id + "/"))) {
                    root = id;
                }
            }
            // Null when no DeviceID is the path itself or a folder above it.
            return root;
        }

        /// <summary>
        /// Fills DestDrive for one letter such as "E:" or "E:\backup", or for a mount point such as
        /// "/" or "/mnt/backup". It returns false as soon as WMI returns the disk, and true if the
        /// letter is malformed, absent or the query throws.
        /// Unlike the retry methods, it does not skip drives without a file system.
        /// </summary>
        public static bool GetSingleLogicalDrive(ref LogicalDrive DestDrive, string DriveLetter) {
            // DestDrive is replaced first, so even a true result hands back a new, possibly empty
            // drive.
            try {
                DestDrive = new LogicalDrive();
                // Inputs shorter than two characters, other than "/", throw here, and the catch
                // turns that into true.
                if (!DriveLetter.StartsWith("/") && DriveLetter.Substring(1, 1) != ":") {
                    return true;
                }
                // Only "X:" or the whole mount point is kept, because Win32_LogicalDisk DeviceIDs
                // have that form.
                DriveLetter = DriveLetter.StartsWith("/") ? DriveLetter : DriveLetter.Substring(0, 2);

                // Escaped for the double-quoted WQL literal. Unlike the retry methods, a mount
                // point is used whole, including any text after a space.
                string sQuery = "SELECT * FROM Win32_LogicalDisk WHERE DeviceID = \"" + DriveLetter.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(sQuery);

                // The first disk returned ends the method with false, before any further instance
                // is read.
                foreach (ManagementObject logicalDisk in searcher.Get()) {
                    if (logicalDisk["Description"] != null) {
                        DestDrive.Description = logicalDisk["Description"].ToString();
                    }

                    if (logicalDisk["DeviceID"] != null) {
                        DestDrive.DeviceID = logicalDisk["DeviceID"].ToString();
                    }

                    if (logicalDisk["DriveType"] != null) {
                        DestDrive.DriveTypeID = (Definitions.DriveTypes)UInt32.Parse(logicalDisk["DriveType"].ToString());
                    }

                    if (logicalDisk["DriveType"] != null) {
                        DestDrive.DriveType = logicalDisk["DriveType"].ToString();
                    }

                    if (logicalDisk["FileSystem"] != null) {
                        DestDrive.FileSystem = logicalDisk["FileSystem"].ToString();
                    }

                    if (logicalDisk["FreeSpace"] != null) {
                        DestDrive.FreeSpace = logicalDisk["FreeSpace"].ToString();
                    }

                    if (logicalDisk["Name"] != null) {
                        DestDrive.Name = logicalDisk["Name"].ToString();
                    }

                    if (logicalDisk["Size"] != null) {
                        DestDrive.Size = logicalDisk["Size"].ToString();
                    }

                    if (logicalDisk["VolumeName"] != null) {
                        DestDrive.VolumeName = logicalDisk["VolumeName"].ToString();
                    }

                    if (logicalDisk["VolumeSerialNumber"] != null) {
                        DestDrive.VolumeSerialNumber = logicalDisk["VolumeSerialNumber"].ToString();
                    }

                    // These are the same fallback serials as the other readers use: empty serials
                    // on network, local and removable drives become "FFFFFFFF", "FFFFFFFE" and
                    // "FFFFFFFD".
                    if (DestDrive.VolumeSerialNumber == null || DestDrive.VolumeSerialNumber == "") {
                        if (DestDrive.DriveTypeID == Definitions.DriveTypes.NETWORK_DRIVE) {
                            DestDrive.VolumeSerialNumber = "FFFFFFFF";
                        }
                    }

                    if (DestDrive.VolumeSerialNumber == null || DestDrive.VolumeSerialNumber == "") {
                        if (DestDrive.DriveTypeID == Definitions.DriveTypes.LOCAL_DISK) {
                            DestDrive.VolumeSerialNumber = "FFFFFFFE";
                        }
                    }

                    if (DestDrive.VolumeSerialNumber == null || DestDrive.VolumeSerialNumber == "") {
                        if (DestDrive.DriveTypeID == Definitions.DriveTypes.REMOVABLE_DISK) {
                            DestDrive.VolumeSerialNumber = "FFFFFFFD";
                        }
                    }

                    return false;
                }
                // No disk has that DeviceID.
                return true;
            } catch {
                return true;
            }
        }

        /// <summary>
        /// Worker for GetLogicalDrives and GetLogicalDrivesShortTimeout. It adds drives to the list
        /// object it is given, so the caller sees each drive as soon as it is added. Only drives
        /// with a usable file system are added, the first disk for each DeviceID wins, and an
        /// exception ends the scan silently while keeping what was already added.
        /// </summary>
        private static void GetLogicalDrivesThread(object PassDriveCollection) {
            List<LogicalDrive> DriveCollection = new List<LogicalDrive>();
            List<string> DriveNames = new List<string>();
            // The cast replaces the new list above; adding to the caller's own list is what makes
            // the results visible after the thread ends.
            DriveCollection = (List<LogicalDrive>)PassDriveCollection;

            try {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk");

                foreach (ManagementObject logicalDisk in searcher.Get()) {
                    LogicalDrive tmpLogicalDrive = new LogicalDrive();
                    if (logicalDisk["Description"] != null) {
                        tmpLogicalDrive.Description = logicalDisk["Description"].ToString();
                    }

                    if (logicalDisk["DeviceID"] != null) {
                        tmpLogicalDrive.DeviceID = logicalDisk["DeviceID"].ToString();
                    }

                    if (logicalDisk["DriveType"] != null) {
                        tmpLogicalDrive.DriveTypeID = (Definitions.DriveTypes)UInt32.Parse(logicalDisk["DriveType"].ToString());
                    }

                    if (logicalDisk["DriveType"] != null) {
                        tmpLogicalDrive.DriveType = logicalDisk["DriveType"].ToString();
                    }

                    if (logicalDisk["FileSystem"] != null) {
                        tmpLogicalDrive.FileSystem = logicalDisk["FileSystem"].ToString();
                    }

                    // This is the same file-system filter as in the retry methods: a drive with no
                    // file system, or with csc-cache in its name, is not added.
                    if (logicalDisk["FileSystem"] != null && logicalDisk["FileSystem"].ToString() != "" && logicalDisk["FileSystem"].ToString().IndexOf("csc-cache", StringComparison.OrdinalIgnoreCase) <= -1) {
                        if (logicalDisk["FreeSpace"] != null) {
                            tmpLogicalDrive.FreeSpace = logicalDisk["FreeSpace"].ToString();
                        }

                        if (logicalDisk["Name"] != null) {
                            tmpLogicalDrive.Name = logicalDisk["Name"].ToString();
                        }

                        if (logicalDisk["Size"] != null) {
                            tmpLogicalDrive.Size = logicalDisk["Size"].ToString();
                        }

                        if (logicalDisk["VolumeName"] != null) {
                            tmpLogicalDrive.VolumeName = logicalDisk["VolumeName"].ToString();
                        }

                        if (logicalDisk["VolumeSerialNumber"] != null) {
                            tmpLogicalDrive.VolumeSerialNumber = logicalDisk["VolumeSerialNumber"].ToString();
                        }

                        if (tmpLogicalDrive.VolumeSerialNumber == null || tmpLogicalDrive.VolumeSerialNumber == "") {
                            if (tmpLogicalDrive.DriveTypeID == Definitions.DriveTypes.NETWORK_DRIVE) {
                                tmpLogicalDrive.VolumeSerialNumber = "FFFFFFFF";
                            }
                        }

                        if (tmpLogicalDrive.VolumeSerialNumber == null || tmpLogicalDrive.VolumeSerialNumber == "") {
                            if (tmpLogicalDrive.DriveTypeID == Definitions.DriveTypes.LOCAL_DISK) {
                                tmpLogicalDrive.VolumeSerialNumber = "FFFFFFFE";
                            }
                        }

                        if (tmpLogicalDrive.VolumeSerialNumber == null || tmpLogicalDrive.VolumeSerialNumber == "") {
                            if (tmpLogicalDrive.DriveTypeID == Definitions.DriveTypes.REMOVABLE_DISK) {
                                tmpLogicalDrive.VolumeSerialNumber = "FFFFFFFD";
                            }
                        }

                        // DriveNames tracks only the DeviceIDs added in this scan; entries already
                        // in the caller's list are not checked.
                        if (!DriveNames.Contains(tmpLogicalDrive.DeviceID)) {
                            DriveNames.Add(tmpLogicalDrive.DeviceID);
                            DriveCollection.Add(tmpLogicalDrive);
                        }
                    }
                }
            } catch { }
        }

        /// <summary>
        /// Runs the scan on a background thread and waits for it. It returns true on timeout or
        /// when the list is still empty, and false once the thread ends with at least one drive in
        /// the list. The list is filled in place, not replaced, so drives already in it stay and
        /// count toward the empty check.
        /// </summary>
        public static bool GetLogicalDrives(ref List<LogicalDrive> DriveCollection) {
            Thread getLogicalDrivesThread = new Thread(new ParameterizedThreadStart(GetLogicalDrivesThread));
            // A background thread does not keep the process alive if the scan hangs and Abort does
            // not stop it.
            getLogicalDrivesThread.IsBackground = true;

            // Polling budget: the check runs before each 100 ms sleep and fires once the counter
            // is already 0. Counts 70 down to 1 pass, and the 71st check sees 0 and aborts, after
            // 70 sleeps of about 7 seconds in all.
            int timeout = 70;
            getLogicalDrivesThread.Start(DriveCollection);

            while (getLogicalDrivesThread.IsAlive) {
                if (timeout-- < 1) {
                    try {
                        // Any exception from Abort is swallowed. After a timeout the list may
                        // already hold some drives, and the thread may still be adding to it if
                        // Abort did not stop it.
                        getLogicalDrivesThread.Abort();
                    } catch { }
                    return true;
                }
                // Polling in 100 ms steps is what lets the countdown above abort the worker.
                Thread.Sleep(100);
            }

            // A scan that finished but found no usable drive also counts as failure.
            if (DriveCollection.Count == 0) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Works the same as GetLogicalDrives, but with a shorter wait.
        /// </summary>
        public static bool GetLogicalDrivesShortTimeout(ref List<LogicalDrive> DriveCollection) {
            Thread getLogicalDrivesThread = new Thread(new ParameterizedThreadStart(GetLogicalDrivesThread));
            getLogicalDrivesThread.IsBackground = true;

            // A value of 10 gives 11 checks and 10 sleeps of 100 ms, about 1 second before the
            // abort.
            int timeout = 10;
            getLogicalDrivesThread.Start(DriveCollection);

            while (getLogicalDrivesThread.IsAlive) {
                if (timeout-- < 1) {
                    try {
                        getLogicalDrivesThread.Abort();
                    } catch { }
                    return true;
                }
                Thread.Sleep(100);
            }

            if (DriveCollection.Count == 0) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the same scan on the calling thread, with no time limit. Unlike the threaded
        /// versions, it replaces the caller's list with a new one and returns false whenever the
        /// scan completes, even with no drives. True means an exception stopped the scan, and the
        /// drives read before that stay in the list.
        /// </summary>
        public static bool GetLogicalDrivesNoTimeout(ref List<LogicalDrive> DriveCollection) {
            DriveCollection = new List<LogicalDrive>();
            List<string> DriveNames = new List<string>();

            try {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk");

                foreach (ManagementObject logicalDisk in searcher.Get()) {
                    LogicalDrive tmpLogicalDrive = new LogicalDrive();
                    if (logicalDisk["Description"] != null) {
                        tmpLogicalDrive.Description = logicalDisk["Description"].ToString();
                    }

                    if (logicalDisk["DeviceID"] != null) {
                        tmpLogicalDrive.DeviceID = logicalDisk["DeviceID"].ToString();
                    }

                    if (logicalDisk["DriveType"] != null) {
                        tmpLogicalDrive.DriveTypeID = (Definitions.DriveTypes)UInt32.Parse(logicalDisk["DriveType"].ToString());
                    }

                    if (logicalDisk["DriveType"] != null) {
                        tmpLogicalDrive.DriveType = logicalDisk["DriveType"].ToString();
                    }

                    if (logicalDisk["FileSystem"] != null) {
                        tmpLogicalDrive.FileSystem = logicalDisk["FileSystem"].ToString();
                    }

                    // Drives with no file system, or with csc-cache in its name, are left out of
                    // the list.
                    if (logicalDisk["FileSystem"] != null && logicalDisk["FileSystem"].ToString() != "" && logicalDisk["FileSystem"].ToString().IndexOf("csc-cache", StringComparison.OrdinalIgnoreCase) <= -1) {
                        if (logicalDisk["FreeSpace"] != null) {
                            tmpLogicalDrive.FreeSpace = logicalDisk["FreeSpace"].ToString();
                        }

                        if (logicalDisk["Name"] != null) {
                            tmpLogicalDrive.Name = logicalDisk["Name"].ToString();
                        }

                        if (logicalDisk["Size"] != null) {
                            tmpLogicalDrive.Size = logicalDisk["Size"].ToString();
                        }

                        if (logicalDisk["VolumeName"] != null) {
                            tmpLogicalDrive.VolumeName = logicalDisk["VolumeName"].ToString();
                        }

                        if (logicalDisk["VolumeSerialNumber"] != null) {
                            tmpLogicalDrive.VolumeSerialNumber = logicalDisk["VolumeSerialNumber"].ToString();
                        }

                        if (tmpLogicalDrive.VolumeSerialNumber == null || tmpLogicalDrive.VolumeSerialNumber == "") {
                            if (tmpLogicalDrive.DriveTypeID == Definitions.DriveTypes.NETWORK_DRIVE) {
                                tmpLogicalDrive.VolumeSerialNumber = "FFFFFFFF";
                            }
                        }

                        if (tmpLogicalDrive.VolumeSerialNumber == null || tmpLogicalDrive.VolumeSerialNumber == "") {
                            if (tmpLogicalDrive.DriveTypeID == Definitions.DriveTypes.LOCAL_DISK) {
                                tmpLogicalDrive.VolumeSerialNumber = "FFFFFFFE";
                            }
                        }

                        if (tmpLogicalDrive.VolumeSerialNumber == null || tmpLogicalDrive.VolumeSerialNumber == "") {
                            if (tmpLogicalDrive.DriveTypeID == Definitions.DriveTypes.REMOVABLE_DISK) {
                                tmpLogicalDrive.VolumeSerialNumber = "FFFFFFFD";
                            }
                        }

                        // The first disk for each DeviceID is kept, and later duplicates are
                        // dropped.
                        if (!DriveNames.Contains(tmpLogicalDrive.DeviceID)) {
                            DriveNames.Add(tmpLogicalDrive.DeviceID);
                            DriveCollection.Add(tmpLogicalDrive);
                        }
                    }
                }
                // Reached even when no disk passed the filter, so an empty list can come back with
                // false.
                return false;
            } catch {
                return true;
            }
        }

        /// <summary>
        /// Fills the total and free byte counts for Path through
        /// WhCopyUtilities.GetDiskFreeSpaceEx, which takes the path as a pointer to unmanaged text;
        /// the third byte count it returns is dropped.
        /// </summary>
        public static void GetUNCDriveSizes(string Path, out long TotalSize, out long FreeSpace) {
            long FreeBytesAvailable;
            // StringToHGlobalAuto copies the path into unmanaged memory, which the finally block
            // frees even if the call throws.
            IntPtr bytes = System.Runtime.InteropServices.Marshal.StringToHGlobalAuto(Path);
            try {
                WhCopyUtilities.GetDiskFreeSpaceEx(bytes, out FreeSpace, out TotalSize, out FreeBytesAvailable);
            }
            finally {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(bytes);
            }
        }

        /// <summary>
        /// Shared by both GetUNCDrive overloads, so only one write probe and probe-folder cleanup
        /// runs at a time within this process.
        /// </summary>
        private static object GetUNCDriveLock = new object();
        /// <summary>
        /// Tests whether a folder under the network Path can be written. If it can, DestDrive is
        /// filled as a network drive whose DeviceID, Name and VolumeName are Path and whose sizes
        /// come from GetUNCDriveSizes. On FAILURE, DestDrive is a new, empty drive. No serial is
        /// set in either case.
        /// </summary>
        public static Definitions.ReturnResult GetUNCDrive(string Path, string CustomFolder, string ProfileFolder, out LogicalDrive DestDrive, bool SystemController) {
            lock (GetUNCDriveLock) {
                bool destFileSystemIsFAT = false;
                bool allowWrite = false;
                // The random number, 0 to 999, only names the throwaway probe folder for a system
                // controller.
                System.Random rand = new System.Random();
                int randomNumber = rand.Next(1000);
                string destPath;
                // When ProductCode equals the checked value and SystemController is true, the
                // probe folder is Path, then CustomFolder, then ROOT_DEST with "_" and the random
                // number, for example ending in "_417". In every other case it is Path,
                // CustomFolder, ROOT_DEST and then ProfileFolder.
                if (ProductBrandManager.ProductCode == "ALTAROBACKUPFS") {
                    if (SystemController == true) {
                        destPath = WhCopyUtilities.AddFinalSlashToPath(Path) + WhCopyUtilities.AddFinalSlashToPath(CustomFolder) + ProductBrandManager.ROOT_DEST + "_" + randomNumber.ToString() + "\\";
                    }
                    else {
                        destPath = WhCopyUtilities.AddFinalSlashToPath(Path) + WhCopyUtilities.AddFinalSlashToPath(CustomFolder) + ProductBrandManager.ROOT_DEST + "\\" + WhCopyUtilities.AddFinalSlashToPath(ProfileFolder);
                    }
                }
                else {
                    destPath = WhCopyUtilities.AddFinalSlashToPath(Path) + WhCopyUtilities.AddFinalSlashToPath(CustomFolder) + ProductBrandManager.ROOT_DEST + "\\" + WhCopyUtilities.AddFinalSlashToPath(ProfileFolder);
                }
                DestDrive = new LogicalDrive();
                System.Exception thrownException;
                // The probe is given alttemp.txt in the master path. Its FAT flag picks "FAT" or
                // "NTFS" below, so any target that is not FAT is reported as NTFS.
                if (WhCopyUtilities.CanWriteToPath(destPath, XMLMasterFile.GetMasterPath() + "\\alttemp.txt", true, out destFileSystemIsFAT, out thrownException, false)) {
                    DestDrive.DeviceID = Path;
                    DestDrive.Description = "Network Connection";
                    DestDrive.DriveType = "Network Drive";
                    DestDrive.DriveTypeID = Definitions.DriveTypes.NETWORK_DRIVE;
                    DestDrive.FileSystem = (destFileSystemIsFAT ? "FAT" : "NTFS");
                    long TotalSize = 0;
                    long FreeSpace = 0;
                    // Sizes are read for Path itself, not for the probe folder.
                    GetUNCDriveSizes(Path, out TotalSize, out FreeSpace);
                    DestDrive.FreeSpace = FreeSpace.ToString();
                    DestDrive.Name = Path;
                    DestDrive.Size = TotalSize.ToString();
                    DestDrive.VolumeName = Path;
                    allowWrite = true;
                }
                // Only the random-suffixed folder is removed, and only for that product code with
                // SystemController set. Errors are ignored, the step runs whether or not the probe
                // succeeded, and the profile folder is kept.
                if (ProductBrandManager.ProductCode == "ALTAROBACKUPFS") {
                    if (SystemController == true) {
                        try {
                            if (Directory.Exists(destPath)) {
                                WhCopyUtilities.Win32DeleteDirectory(destPath);
                            }
                        }
                        catch { }
                    }
                }
                if (allowWrite == true) {
                    return Definitions.ReturnResult.SUCCESS;
                }
                else {
                    return Definitions.ReturnResult.FAILURE;
                }
            }
        }

        /// <summary>
        /// Works like the first overload but can authenticate. Unless AlwaysAuthenticate is set, it
        /// first tries an unauthenticated write probe. On failure, or when authentication is
        /// forced, it connects with the credential whose UNCPath equals Path, then with the one for
        /// the server-and-share root, probing again after each connection.
        /// </summary>
        public static Definitions.ReturnResult GetUNCDrive(string Path, string CustomFolder, string ProfileFolder, out LogicalDrive DestDrive, bool SystemController, List<UNCAccessWithCredentials> CredentialsList, out System.Exception ExOut, bool AlwaysAuthenticate) {
            // ExOut starts as an exception with the message "NULL" and keeps it when no credential
            // entry matches, so FAILURE can come back with that value.
            ExOut = new System.Exception("NULL");
            lock (GetUNCDriveLock) {
                bool destFileSystemIsFAT = false;
                bool allowWrite = false;
                System.Random rand = new System.Random();
                int randomNumber = rand.Next(1000);
                string destPath;
                // Unlike the first overload, the folder layout here depends only on
                // SystemController, not on the product code.
                if (SystemController == true) {
                    destPath = WhCopyUtilities.AddFinalSlashToPath(Path) + WhCopyUtilities.AddFinalSlashToPath(CustomFolder) + ProductBrandManager.ROOT_DEST + "_" + randomNumber.ToString() + "\\";
                }
                else {
                    destPath = WhCopyUtilities.AddFinalSlashToPath(Path) + WhCopyUtilities.AddFinalSlashToPath(CustomFolder) + ProductBrandManager.ROOT_DEST + "\\" + WhCopyUtilities.AddFinalSlashToPath(ProfileFolder);
                }
                DestDrive = new LogicalDrive();
                System.Exception thrownException = new System.Exception("NULL");
                // With AlwaysAuthenticate set, the unauthenticated probe is never made, because &&
                // stops at the first false operand.
                if (AlwaysAuthenticate == false && WhCopyUtilities.CanWriteToPath(destPath, XMLMasterFile.GetMasterPath() + "\\alttemp.txt", true, out destFileSystemIsFAT, out thrownException, false)) {
                    allowWrite = true;
                }
                else {
                    string targetUNCPath = Path;
                    // Example: "\\nas\share\backups" becomes "nas\share\backups", splits into nas,
                    // share and backups, and gives the root "\\nas\share". Path must name at least
                    // a server and a share, or splitArray[1] throws; nothing in this method
                    // catches that, though the lock is still released.
                    string targetRootPath = Path.Substring(2);
                    string[] splitArray = targetRootPath.Split(new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    targetRootPath = "\\\\" + splitArray[0] + "\\" + splitArray[1];
                    // First pass: looks for an entry for the exact Path, compared without case.
                    // The first matching entry ends the pass whether or not its probe succeeds,
                    // leaving the probe's exception in ExOut on failure.
                    foreach (UNCAccessWithCredentials UAWC in CredentialsList) {
                        if (UAWC.UNCPath.Equals(targetUNCPath, StringComparison.OrdinalIgnoreCase)) {
                            // A failed connection returns FAILURE at once, with LastError in the
                            // message, without trying the root entry or the cleanup below.
                            if (!UAWC.Connect()) {
                                ExOut = new System.Exception("Cannot authenticate to network path: " + UAWC.UNCPath + ": Error code: " + UAWC.LastError.ToString());
                                return Definitions.ReturnResult.FAILURE;
                            }
                            else if (WhCopyUtilities.CanWriteToPath(destPath, XMLMasterFile.GetMasterPath() + "\\alttemp.txt", true, out destFileSystemIsFAT, out thrownException, false)) {
                                allowWrite = true;
                                break;
                            }
                            else {
                                ExOut = thrownException;
                                break;
                            }
                        }
                    }
                    // Second pass: looks for an entry on the share root. It also runs after an
                    // exact-path entry connected but could not write, and its result then replaces
                    // ExOut.
                    if (allowWrite == false) {
                        foreach (UNCAccessWithCredentials UAWC in CredentialsList) {
                            if (UAWC.UNCPath.Equals(targetRootPath, StringComparison.OrdinalIgnoreCase)) {
                                if (!UAWC.Connect()) {
                                    ExOut = new System.Exception("Cannot authenticate to network path: " + UAWC.UNCPath + ": Error code: " + UAWC.LastError.ToString());
                                    return Definitions.ReturnResult.FAILURE;
                                }
                                else if (WhCopyUtilities.CanWriteToPath(destPath, XMLMasterFile.GetMasterPath() + "\\alttemp.txt", true, out destFileSystemIsFAT, out thrownException, false)) {
                                    allowWrite = true;
                                    break;
                                }
                                else {
                                    ExOut = thrownException;
                                    break;
                                }
                            }
                        }
                    }
                }
                // Filled only on success, as in the first overload; FileSystem again comes from
                // the FAT flag of the last probe.
                if (allowWrite == true) {
                    DestDrive.DeviceID = Path;
                    DestDrive.Description = "Network Connection";
                    DestDrive.DriveType = "Network Drive";
                    DestDrive.DriveTypeID = Definitions.DriveTypes.NETWORK_DRIVE;
                    DestDrive.FileSystem = (destFileSystemIsFAT ? "FAT" : "NTFS");
                    long TotalSize = 0;
                    long FreeSpace = 0;
                    GetUNCDriveSizes(Path, out TotalSize, out FreeSpace);
                    DestDrive.FreeSpace = FreeSpace.ToString();
                    DestDrive.Name = Path;
                    DestDrive.Size = TotalSize.ToString();
                    DestDrive.VolumeName = Path;
                }
                // Removes the random-suffixed probe folder for a system controller, even after a
                // failed probe; errors are ignored.
                if (SystemController) {
                    try {
                        if (Directory.Exists(destPath)) {
                            WhCopyUtilities.Win32DeleteDirectory(destPath);
                        }
                    }
                    catch { }
                }
                if (allowWrite == true) {
                    return Definitions.ReturnResult.SUCCESS;
                }
                else {
                    return Definitions.ReturnResult.FAILURE;
                }
            }
        }

        /// <summary>
        /// Reads into a new list the logical disks that WMI reports as DriveType 2 or 3, which are
        /// removable and local disks. Unlike the other readers, it keeps drives without a file
        /// system and fills every field for them. An exception ends the scan and leaves the drives
        /// read so far.
        /// </summary>
        private static void GetLocalAndRemovable(out List<LogicalDrive> DriveCollection) {
            DriveCollection = new List<LogicalDrive>();
            List<string> DriveNames = new List<string>();

            try {
                string sQuery = "SELECT * FROM Win32_LogicalDisk WHERE DriveType = \"3\" OR DriveType = \"2\"";
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(sQuery);

                foreach (ManagementObject logicalDisk in searcher.Get()) {
                    LogicalDrive tmpLogicalDrive = new LogicalDrive();
                    if (logicalDisk["Description"] != null) {
                        tmpLogicalDrive.Description = logicalDisk["Description"].ToString();
                    }

                    if (logicalDisk["DeviceID"] != null) {
                        tmpLogicalDrive.DeviceID = logicalDisk["DeviceID"].ToString();
                    }

                    if (logicalDisk["DriveType"] != null) {
                        tmpLogicalDrive.DriveTypeID = (Definitions.DriveTypes)UInt32.Parse(logicalDisk["DriveType"].ToString());
                    }

                    if (logicalDisk["DriveType"] != null) {
                        tmpLogicalDrive.DriveType = logicalDisk["DriveType"].ToString();
                    }

                    if (logicalDisk["FileSystem"] != null) {
                        tmpLogicalDrive.FileSystem = logicalDisk["FileSystem"].ToString();
                    }

                    if (logicalDisk["FreeSpace"] != null) {
                        tmpLogicalDrive.FreeSpace = logicalDisk["FreeSpace"].ToString();
                    }

                    if (logicalDisk["Name"] != null) {
                        tmpLogicalDrive.Name = logicalDisk["Name"].ToString();
                    }

                    if (logicalDisk["Size"] != null) {
                        tmpLogicalDrive.Size = logicalDisk["Size"].ToString();
                    }

                    if (logicalDisk["VolumeName"] != null) {
                        tmpLogicalDrive.VolumeName = logicalDisk["VolumeName"].ToString();
                    }

                    if (logicalDisk["VolumeSerialNumber"] != null) {
                        tmpLogicalDrive.VolumeSerialNumber = logicalDisk["VolumeSerialNumber"].ToString();
                    }

                    // Applies the same per-type fallback serials as the other readers.
                    if (tmpLogicalDrive.VolumeSerialNumber == null || tmpLogicalDrive.VolumeSerialNumber == "") {
                        if (tmpLogicalDrive.DriveTypeID == Definitions.DriveTypes.NETWORK_DRIVE) {
                            tmpLogicalDrive.VolumeSerialNumber = "FFFFFFFF";
                        }
                    }

                    if (tmpLogicalDrive.VolumeSerialNumber == null || tmpLogicalDrive.VolumeSerialNumber == "") {
                        if (tmpLogicalDrive.DriveTypeID == Definitions.DriveTypes.LOCAL_DISK) {
                            tmpLogicalDrive.VolumeSerialNumber = "FFFFFFFE";
                        }
                    }

                    if (tmpLogicalDrive.VolumeSerialNumber == null || tmpLogicalDrive.VolumeSerialNumber == "") {
                        if (tmpLogicalDrive.DriveTypeID == Definitions.DriveTypes.REMOVABLE_DISK) {
                            tmpLogicalDrive.VolumeSerialNumber = "FFFFFFFD";
                        }
                    }

                    // Duplicates by DeviceID are dropped, and the first one is kept.
                    if (!DriveNames.Contains(tmpLogicalDrive.DeviceID)) {
                        DriveNames.Add(tmpLogicalDrive.DeviceID);
                        DriveCollection.Add(tmpLogicalDrive);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Appends one HardDrive for each link between a disk drive and its physical medium. The
        /// model, type, DeviceID, signature and size come from Win32_DiskDrive, and the serial and
        /// tag from Win32_PhysicalMedia. The list is not cleared first, and drives added before an
        /// exception stay in it.
        /// </summary>
        public static bool GetHardDrives(ref List<HardDrive> hdCollection) {
            try {
                // Each instance links a disk drive, Dependent, to its physical medium, Antecedent;
                // both are given as WMI object paths.
                ManagementObjectSearcher mgmtSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrivePhysicalMedia");
                foreach (ManagementObject physMedia in mgmtSearcher.Get()) {
                    string diskObject = null; string physObject = null;
                    // Get Physical Disk
                    if (physMedia["Dependent"] != null) {
                        diskObject = physMedia["Dependent"].ToString();
                        if (physMedia["Dependent"] != null) {
                            physObject = physMedia["Antecedent"].ToString();
                            // Keeps the key value between the first and last double quote of each
                            // object path.
                            diskObject = diskObject.Substring(diskObject.IndexOf('"') + 1);
                            diskObject = diskObject.Remove(diskObject.LastIndexOf('"'));
                            physObject = physObject.Substring(physObject.IndexOf('"') + 1);
                            physObject = physObject.Remove(physObject.LastIndexOf('"'));

                            // The key keeps the object path's escaping, with each backslash
                            // doubled, which is also how WQL needs it inside a quoted string, so
                            // it is inserted as it stands.
                            ManagementObjectSearcher diskQuery = new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive WHERE DeviceID = \"" + diskObject + "\"");
                            ManagementObjectSearcher physicalQuery = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia WHERE Tag = \"" + physObject + "\"");
                            // One HardDrive is added per link even when neither query returns an
                            // instance, leaving its fields unset.
                            HardDrive hdd = new HardDrive();
                            foreach (ManagementObject logicalDisk in diskQuery.Get()) {
                                if (logicalDisk["Model"] != null) {
                                    hdd.Model = logicalDisk["Model"].ToString();
                                }
                                if (logicalDisk["MediaType"] != null) {
                                    hdd.Type = logicalDisk["MediaType"].ToString();
                                }
                                if (logicalDisk["InterfaceType"] != null) {
                                    // When present, InterfaceType overwrites MediaType, so Type
                                    // shows the media type only when no interface type is
                                    // reported.
                                    hdd.Type = logicalDisk["InterfaceType"].ToString();
                                }
                                if (logicalDisk["DeviceID"] != null) {
                                    hdd.DeviceID = logicalDisk["DeviceID"].ToString();
                                }
                                if (logicalDisk["Signature"] != null) {
                                    hdd.Signature = logicalDisk["Signature"].ToString();
                                }
                                if (logicalDisk["Size"] != null) {
                                    hdd.Capacity = logicalDisk["Size"].ToString();
                                }
                                // Only the first instance of each query is used.
                                break;
                            }

                            foreach (ManagementObject logicalDisk in physicalQuery.Get()) {
                                if (logicalDisk["SerialNumber"] != null) {
                                    hdd.PSerial = logicalDisk["SerialNumber"].ToString();
                                }
                                if (logicalDisk["Tag"] != null) {
                                    hdd.Tag = logicalDisk["Tag"].ToString();
                                }
                                break;
                            }
                            hdCollection.Add(hdd);
                        }
                    }
                }
                return false;
            } catch {
                return true;
            }
        }

        /// <summary>
        /// Appends one Mappings per physical disk, holding the disk's DeviceID and the names of the
        /// logical disks on its partitions. These are found by walking from disk to partition to
        /// logical disk through WMI associations. A disk with no partitions or no logical disks
        /// gets an empty name list. The method returns false on success, and true after an
        /// exception, with the disks already added left in the list.
        /// </summary>
        public static bool AssignMappings(ref List<Mappings> Mapping) {
            Mappings mapping;

            try {
                // Loop over all physical disks 
                ManagementClass cls = new ManagementClass("Win32_Diskdrive");
                ManagementObjectCollection M_Collection = cls.GetInstances();
                foreach (ManagementObject obj in M_Collection) {
                    mapping = new Mappings();
                    // A disk without a DeviceID throws here, which ends the walk through the
                    // catch.
                    mapping.DeviceID = obj["DeviceID"].ToString();
                    // Loop over all partitions on this disk 
                    foreach (ManagementObject b in obj.GetRelated("Win32_DiskPartition")) {
                        // Loop over all logical disks on this partition 
                        foreach (ManagementBaseObject c in b.GetRelated("Win32_LogicalDisk")) {
                            mapping.DriveNames.Add(c["Name"].ToString());
                        }
                    }
                    Mapping.Add(mapping);
                }
                return false;
            }
            catch {
                return true;
            }
        }
    }
}
