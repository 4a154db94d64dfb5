// Stand-in for the WMI class Win32_LogicalDisk: one object per mounted file system of this
// machine, read from /proc/self/mountinfo, statvfs(3), /sys/dev/block and /dev/disk.
// DeviceID and Name are the mount point. Left out: file systems that report no size (proc, sysfs,
// cgroup, devpts and the like), file systems held in memory (tmpfs, devtmpfs, ramfs: what is
// written there is gone at the next start), squashfs images, and mounts of single files.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace System.Management
{
    internal static class LogicalDisks
    {
        private static readonly string[] LeftOut = { "tmpfs", "devtmpfs", "ramfs", "squashfs" };
        private static readonly string[] Network = { "nfs", "nfs4", "cifs", "smb3", "smbfs", "9p", "afs", "ceph", "fuse.sshfs", "fuse.glusterfs" };
        private static readonly string[] Optical = { "iso9660", "udf" };
        // Win32_LogicalDisk.Description by DriveType.
        private static readonly string[] Descriptions = { "Unknown", "No Root Directory", "Removable Disk", "Local Fixed Disk", "Network Connection", "CD-ROM Disc", "RAM Disk" };

        [StructLayout(LayoutKind.Sequential)]
        private struct StatVfs
        {
            public UIntPtr f_bsize;
            public UIntPtr f_frsize;
            public UIntPtr f_blocks;
            public UIntPtr f_bfree;
            public UIntPtr f_bavail;
            public UIntPtr f_files;
            public UIntPtr f_ffree;
            public UIntPtr f_favail;
            public UIntPtr f_fsid;
            public UIntPtr f_flag;
            public UIntPtr f_namemax;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public int[] f_spare;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int statvfs(string path, out StatVfs buffer);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr readlink(string path, byte[] buffer, IntPtr size);

        /// <summary>
        /// The mounted file systems in mount order. Where two are mounted on one folder, the later
        /// one, which hides the other, is kept.
        /// </summary>
        internal static List<ManagementObject> Read()
        {
            List<ManagementObject> disks = new List<ManagementObject>();
            foreach (string line in File.ReadAllLines("/proc/self/mountinfo"))
            {
                // id parent major:minor root mount-point options [optional...] - type source super-options
                string[] fields = line.Split(' ');
                int dash = Array.IndexOf(fields, "-", 6);
                string device = fields[2];
                string root = Unescape(fields[3]);
                string mountPoint = Unescape(fields[4]);
                string fileSystem = fields[dash + 1];
                StatVfs stat;
                if (Array.IndexOf(LeftOut, fileSystem) >= 0 || !Directory.Exists(mountPoint) || statvfs(mountPoint, out stat) != 0 || stat.f_blocks.ToUInt64() == 0)
                {
                    continue;
                }

                string blockName = null;
                bool removable = false;
                string sysDevice = "/sys/dev/block/" + device;
                string sysTarget = ReadLink(sysDevice);
                if (sysTarget != null)
                {
                    // ../../devices/.../block/sdb/sdb1: a partition's disk is the folder above it.
                    string[] parts = sysTarget.Split('/');
                    blockName = parts[parts.Length - 1];
                    string disk = File.Exists(sysDevice + "/partition") ? parts[parts.Length - 2] : blockName;
                    try
                    {
                        removable = File.ReadAllText("/sys/class/block/" + disk + "/removable").Trim() == "1";
                    }
                    catch (IOException)
                    {
                    }
                }

                uint driveType = Array.IndexOf(Network, fileSystem) >= 0 ? 4u : Array.IndexOf(Optical, fileSystem) >= 0 ? 5u : removable ? 2u : 3u;
                string serial = null;
                if (driveType != 4)
                {
                    // The file system's UUID (for FAT, the volume serial Windows shows); else the
                    // device number. A folder of a file system mounted on its own gets a serial of
                    // its own.
                    string uuid = LinkTo("/dev/disk/by-uuid", blockName);
                    string[] majorMinor = device.Split(':');
                    serial = uuid != null ? uuid.Replace("-", "").ToUpperInvariant() : Int32.Parse(majorMinor[0]).ToString("X4") + Int32.Parse(majorMinor[1]).ToString("X4");
                    if (root != "/")
                    {
                        serial += "-" + Fnv1a(root).ToString("X8");
                    }
                }
                ulong fragment = stat.f_frsize.ToUInt64();

                ManagementObject logicalDisk = new ManagementObject();
                logicalDisk.Properties["Description"] = Descriptions[driveType];
                logicalDisk.Properties["DeviceID"] = mountPoint;
                logicalDisk.Properties["DriveType"] = driveType;
                logicalDisk.Properties["FileSystem"] = WindowsName(fileSystem);
                logicalDisk.Properties["FreeSpace"] = stat.f_bavail.ToUInt64() * fragment;
                logicalDisk.Properties["Name"] = mountPoint;
                logicalDisk.Properties["Size"] = stat.f_blocks.ToUInt64() * fragment;
                logicalDisk.Properties["VolumeName"] = Regex.Replace(LinkTo("/dev/disk/by-label", blockName) ?? "", @"\\x([0-9a-fA-F]{2})", hex => ((char)Convert.ToInt32(hex.Groups[1].Value, 16)).ToString());
                logicalDisk.Properties["VolumeSerialNumber"] = serial;
                disks.RemoveAll(other => (string)other["DeviceID"] == mountPoint);
                disks.Add(logicalDisk);
            }
            return disks;
        }

        /// <summary>
        /// The name of the entry in Folder (a /dev/disk/by-* folder) that links to the block
        /// device BlockName; null when there is none.
        /// </summary>
        private static string LinkTo(string Folder, string BlockName)
        {
            if (BlockName == null || !Directory.Exists(Folder))
            {
                return null;
            }
            foreach (string link in Directory.GetFiles(Folder))
            {
                string target = ReadLink(link);
                if (target != null && Path.GetFileName(target) == BlockName)
                {
                    return Path.GetFileName(link);
                }
            }
            return null;
        }

        private static string ReadLink(string Link)
        {
            byte[] buffer = new byte[4096];
            long length = readlink(Link, buffer, new IntPtr(buffer.Length)).ToInt64();
            return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, (int)length);
        }

        /// <summary>
        /// Mount table fields write space, tab, newline and backslash as octal escapes (\040).
        /// </summary>
        private static string Unescape(string Field)
        {
            return Regex.Replace(Field, @"\\([0-7]{3})", octal => ((char)Convert.ToInt32(octal.Groups[1].Value, 8)).ToString());
        }

        /// <summary>
        /// The file system as Windows names it where Windows knows it; Linux's name otherwise.
        /// </summary>
        private static string WindowsName(string FileSystem)
        {
            switch (FileSystem)
            {
                case "vfat":
                case "msdos":
                    return "FAT";
                case "exfat":
                    return "exFAT";
                case "ntfs":
                case "ntfs3":
                    return "NTFS";
                default:
                    return FileSystem;
            }
        }

        private static uint Fnv1a(string Text)
        {
            uint hash = 2166136261;
            foreach (byte b in Encoding.UTF8.GetBytes(Text))
            {
                hash = (hash ^ b) * 16777619;
            }
            return hash;
        }
    }
}
