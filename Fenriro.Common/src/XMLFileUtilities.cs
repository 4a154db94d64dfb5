/*
 * Finds the backup destination drive for an XMLMaster and builds destination folder paths below
 * it. When a UNC path is set, Hardware.GetUNCDrive resolves a share. Otherwise the code enumerates
 * local drives through Hardware and picks the first whose volume serial number matches and, if a
 * device UNC is stored, whose UNC path also matches. The main destination and the redundant
 * destination (the r-prefixed fields) have parallel lookups. The bool variants return false on
 * success and true on failure, while the Authenticate variants return a ReturnResult plus an
 * exception that describes the failure. GetDestinationProfileFolderName supplies the per-process
 * folder segment for the UNC lookups, and GetLatestDestPath repeats the same derivation inline.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Fenriro.Common
{
    public static class XMLFileUtilities
    {
        /// <summary>
        /// The return value is inverted: false means the destination was resolved (or
        /// RetryLogicalDrive returned false), and true means it failed. On the not-found,
        /// zero-drive and exception paths DestDrive is a new empty LogicalDrive rather than null,
        /// so callers must go by the return value, not by DestDrive.
        /// </summary>
        public static bool GetAttachedDrive(ref XMLMaster xMaster, ref LogicalDrive DestDrive, bool NoTimeout)
        {
            // Cleared first so a value passed in by the caller never survives; it is then passed
            // by ref to RetryLogicalDrive, which may set it.
            DestDrive = null;
            try
            {
                Definitions.ReturnResult result;
                

                 // A non-empty UNCBackupPath takes priority; DeviceID and DeviceUNC are not
                 // consulted on this branch.
                 if (xMaster.UNCBackupPath != null && xMaster.UNCBackupPath != "")
                {
                    // The profile folder argument has the form "<first six characters of the
                    // process name>_<ProcessID>", for example "backup_42".
                    result = Hardware.GetUNCDrive(xMaster.UNCBackupPath, xMaster.DestinationFolder, GetDestinationProfileFolderName(ref xMaster), out DestDrive, false);
                    // On failure DestDrive holds whatever GetUNCDrive wrote to its out parameter;
                    // any other result falls through to return false.
                    if (result == Definitions.ReturnResult.FAILURE) return true;
                }
                else
                {
                    List<LogicalDrive> Drives = new List<LogicalDrive>();
                    // Runs before enumeration; when it returns false, the lookup ends with false
                    // (success here) and DestDrive is left as that call set it.
                    if(!Hardware.RetryLogicalDrive(ref DestDrive, ref xMaster))
                    {
                        return false;
                    }
                       
                   // NoTimeout only selects which enumeration helper fills Drives in place; the
                   // matching below is the same either way.
                   if (NoTimeout)
                    Hardware.GetLogicalDrivesNoTimeout(ref Drives);
                   else
                    Hardware.GetLogicalDrivesShortTimeout(ref Drives);
                    

                    // An empty enumeration is reported the same way as a drive that is not found.
                    if (Drives.Count == 0)
                    {
                        DestDrive = new LogicalDrive();
                        return true;
                    }
                    bool found = false;
                    foreach (LogicalDrive LD in Drives)
                    {
                        // A drive matches when its VolumeSerialNumber equals DeviceID and either
                        // DeviceUNC is blank or the drive's UNC path equals it, ignoring case. The
                        // first match wins, so volumes that share a serial number are told apart
                        // only by DeviceUNC.
                        if (LD.VolumeSerialNumber != null && LD.VolumeSerialNumber == xMaster.DeviceID)
                        {
                            if (xMaster.DeviceUNC == null || xMaster.DeviceUNC == "" ||
                                String.Compare(Hardware.Pathing.GetUNCPath(LD), xMaster.DeviceUNC, true) == 0)
                            {
                                found = true;
                                DestDrive = LD;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        DestDrive = new LogicalDrive();
                        return true;
                    }
                }
                // Reached both after a UNC lookup that did not fail and after a local match.
                return false;
            }
            catch
            {
                // Any exception maps to true with an empty drive, including a
                // NullReferenceException from a null ProcessName inside
                // GetDestinationProfileFolderName.
                DestDrive = new LogicalDrive();
                return true;
            }
        }


        /// <summary>
        /// Performs the same lookup as GetAttachedDrive, but reports through ReturnResult and gives
        /// the reason in ExOut; CredentialsList is used only on the UNC branch. ExOut starts as a
        /// placeholder exception with the message "NULL", so it is never null, even on success.
        /// </summary>
        public static Definitions.ReturnResult GetAttachedDriveAuthenticate(ref XMLMaster xMaster, out LogicalDrive DestDrive, bool NoTimeout, List<UNCAccessWithCredentials> CredentialsList, out Exception ExOut)
        {
            ExOut = new Exception("NULL");
            DestDrive = null;
            try
            {
                Exception ExOut2;
                List<LogicalDrive> Drives = new List<LogicalDrive>();

                if (xMaster.UNCBackupPath != null && xMaster.UNCBackupPath != "")
                {
                   
                    // The exception that GetUNCDrive produces is copied to ExOut only when the
                    // call fails.
                    if (Hardware.GetUNCDrive(xMaster.UNCBackupPath, xMaster.DestinationFolder, GetDestinationProfileFolderName(ref xMaster), out DestDrive, false, CredentialsList, out ExOut2,false )  == Definitions.ReturnResult.FAILURE)
                    {
                        ExOut = ExOut2;
                        return Definitions.ReturnResult.FAILURE;
                    }

                    
                    
                }
                else
                {
                          // A false result yields SUCCESS here, which matches GetAttachedDrive's
                          // false (its success value) for the same case.
                          if (!Hardware.RetryLogicalDrive(ref DestDrive, ref xMaster))
                            {
                                 return Definitions.ReturnResult.SUCCESS;
                            }

                    if (NoTimeout)
                        Hardware.GetLogicalDrivesNoTimeout(ref Drives);
                    else
                        Hardware.GetLogicalDrivesShortTimeout(ref Drives);


                    // No drives at all is a FAILURE with its own message, which separates it from
                    // the not-found case below.
                    if (Drives.Count == 0)
                    {
                        DestDrive = new LogicalDrive();
                        ExOut = new Exception("Get Logical Drives method returned zero drives.");
                        return Definitions.ReturnResult.FAILURE;
                    }
                    bool found = false;
                    foreach (LogicalDrive LD in Drives)
                    {
                        if (LD.VolumeSerialNumber != null && LD.VolumeSerialNumber == xMaster.DeviceID)
                        {
                           

                                if (xMaster.DeviceUNC == null || xMaster.DeviceUNC == "" ||
                                    String.Compare(Hardware.Pathing.GetUNCPath(LD), xMaster.DeviceUNC, true) == 0)
                                {
                                    found = true;
                                    DestDrive = LD;
                                    break;
                                }
                          
                        }
                    }
                    if (!found)
                    {
                        DestDrive = new LogicalDrive();
                        ExOut = new Exception("Drive list did not contain requested drive.");
                        return Definitions.ReturnResult.FAILURE;
                    }
                }
                return Definitions.ReturnResult.SUCCESS;
            }
            catch (Exception e)
            {
                // The caught exception is handed back as ExOut, so callers see the real cause
                // instead of the placeholder.
                ExOut = e;
                DestDrive = new LogicalDrive();
                return Definitions.ReturnResult.FAILURE;
            }
        }


        /// <summary>
        /// Mirrors GetAttachedDrive for the redundant destination using rUNCPath,
        /// rDestinationFolder, rDeviceID and rDeviceUNC, with the same inverted bool. The profile
        /// folder name still comes from the main ProcessName and ProcessID, and enumeration always
        /// uses the no-timeout helper.
        /// </summary>
        public static bool GetRedundantDrive(ref XMLMaster xMaster, out LogicalDrive DestDrive)
        {
            DestDrive = null;
            try
            {
                List<LogicalDrive> Drives = new List<LogicalDrive>();
                Definitions.ReturnResult result;
                if (xMaster.rUNCPath != null && xMaster.rUNCPath != "")
                {
                    result = Hardware.GetUNCDrive(xMaster.rUNCPath, xMaster.rDestinationFolder, GetDestinationProfileFolderName(ref xMaster), out DestDrive, false);
                    if (result == Definitions.ReturnResult.FAILURE) return true;
                }
                else
                {
                    // When RetryRedundantDrive returns false, the method returns false (success)
                    // without enumerating.
                    if (!Hardware.RetryRedundantDrive(ref DestDrive, ref xMaster))
                    {
                        return false;
                    }
                    
                    Hardware.GetLogicalDrivesNoTimeout(ref Drives);
                    

                    if (Drives.Count == 0)
                    {
                        DestDrive = new LogicalDrive();
                        return true;
                    }
                    bool found = false;
                    foreach (LogicalDrive LD in Drives)
                    {
                        // Uses the same matching rule as the main lookup, but against rDeviceID
                        // and rDeviceUNC.
                        if (LD.VolumeSerialNumber != null && LD.VolumeSerialNumber == xMaster.rDeviceID)
                        {
                            if (xMaster.rDeviceUNC == null || xMaster.rDeviceUNC == "" ||
                                String.Compare(Hardware.Pathing.GetUNCPath(LD), xMaster.rDeviceUNC, true) == 0)
                            {
                                found = true;
                                DestDrive = LD;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        DestDrive = new LogicalDrive();
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                DestDrive = new LogicalDrive();
                return true;
            }
        }


        /// <summary>
        /// Authenticated lookup of the redundant destination; the result and ExOut conventions are
        /// the same as in GetAttachedDriveAuthenticate.
        /// </summary>
        public static Definitions.ReturnResult GetRedundantDriveAuthenticate(ref XMLMaster xMaster, out LogicalDrive DestDrive, List<UNCAccessWithCredentials> CredentialsList, out Exception ExOut)
        {
            DestDrive = null;
            ExOut = new Exception("NULL");
            try
            {
                List<LogicalDrive> Drives = new List<LogicalDrive>();
                Exception ExOut2;
                if (xMaster.rUNCPath != null && xMaster.rUNCPath != "")
                {
                    // Unlike the other GetUNCDrive calls in this class, the fifth argument here is
                    // true.
                    if (Hardware.GetUNCDrive(xMaster.rUNCPath, xMaster.rDestinationFolder, GetDestinationProfileFolderName(ref xMaster), out DestDrive, true, CredentialsList, out ExOut2, false) == Definitions.ReturnResult.FAILURE)
                    {
                        ExOut = ExOut2;
                        return Definitions.ReturnResult.FAILURE;
                    }
                }
                else
                {
                    if (!Hardware.RetryRedundantDrive(ref DestDrive, ref xMaster))
                    {
                        return Definitions.ReturnResult.SUCCESS;
                    }
               
                    Hardware.GetLogicalDrivesNoTimeout(ref Drives);
                    

                    if (Drives.Count == 0)
                    {
                        DestDrive = new LogicalDrive();
                        ExOut = new Exception("Get Logical Drives method returned zero drives.");
                        return Definitions.ReturnResult.FAILURE;
                    }
                    bool found = false;
                    foreach (LogicalDrive LD in Drives)
                    {
                        if (LD.VolumeSerialNumber != null && LD.VolumeSerialNumber == xMaster.rDeviceID)
                        {
                            if (xMaster.rDeviceUNC == null || xMaster.rDeviceUNC == "" ||
                                String.Compare(Hardware.Pathing.GetUNCPath(LD), xMaster.rDeviceUNC, true) == 0)
                            {
                                found = true;
                                DestDrive = LD;
                                break;
                            }
                        }
                    }
                    if (!found)
                    {
                        DestDrive = new LogicalDrive();
                        ExOut = new Exception("Drive list did not contain requested drive.");
                        return Definitions.ReturnResult.FAILURE;
                    }
                }
                return Definitions.ReturnResult.SUCCESS;
            }
            catch (Exception e)
            {
                ExOut = e;
                DestDrive = new LogicalDrive();
                return Definitions.ReturnResult.FAILURE;
            }
        }


        /// <summary>
        /// A local-only variant of GetAttachedDrive: UNCBackupPath is never checked. It can search
        /// a drive list supplied by the caller instead of a fresh enumeration, and it uses the same
        /// inverted bool.
        /// </summary>
        public static bool GetAttachedDriveFromCache(ref XMLMaster xMaster, ref LogicalDrive DestDrive, ref List<LogicalDrive> CachedDrives) 
        {
            DestDrive = null;
            try
            {
                List<LogicalDrive> Drives = new List<LogicalDrive>();
                if (!Hardware.RetryLogicalDrive(ref DestDrive, ref xMaster))
                {
                    return false;
                }

                // When GetLogicalDrivesShortTimeout returns true, the freshly filled list is
                // discarded and CachedDrives is searched instead; when it returns false, the fresh
                // list is used.
                if(Hardware.GetLogicalDrivesShortTimeout(ref Drives))
                {
                    // Drives now refers to the caller's own list rather than a copy; the loop
                    // below only reads it.
                    Drives = CachedDrives;
                }

                if (Drives.Count == 0)
                {
                    DestDrive = new LogicalDrive();
                    return true;
                }
                bool found = false;
                foreach (LogicalDrive LD in Drives)
                {
                    if (LD.VolumeSerialNumber != null && LD.VolumeSerialNumber == xMaster.DeviceID)
                    {
                        if (xMaster.DeviceUNC == null || xMaster.DeviceUNC == "" ||
                            String.Compare(Hardware.Pathing.GetUNCPath(LD), xMaster.DeviceUNC, true) == 0)
                        {
                            found = true;
                            DestDrive = LD;
                            break;
                        }
                    }
                }
                if (!found)
                {
                    DestDrive = new LogicalDrive();
                    return true;
                }
                return false;
            }
            catch
            {
                DestDrive = new LogicalDrive();
                return true;
            }
        }

        /// <summary>
        /// Drops the last two backslash-separated segments: "E:\r\j\M\L\C" becomes "E:\r\j\M\L" and
        /// then "E:\r\j\M". For a path shaped like GetLatestDestPath's output, this yields the
        /// ModuleName folder. An empty value returns "", and a value with fewer than two
        /// backslashes makes Substring throw ArgumentOutOfRangeException, which is not caught.
        /// </summary>
        public static String GetUpperDestPath(XMLInclude xInclude, bool SpecialFolder)
        {
            if (xInclude.LatestDestPath == "") return "";
            string LatestPath = xInclude.LatestDestPath.Substring(0, xInclude.LatestDestPath.LastIndexOf("\\"));
            return LatestPath.Substring(0, LatestPath.LastIndexOf("\\"));
        }

        /// <summary>
        /// Keeps the text after the first backslash, cuts it to six characters and appends "_" and
        /// ProcessID. For example, "HOST\backupjob" with ProcessID 42 gives "backupjob", then
        /// "backup", then "backup_42". A name without a backslash is used whole, so "a\b\c" keeps
        /// "b\c".
        /// </summary>
        public static String GetDestinationProfileFolderName(ref XMLMaster xMaster)
        {
            String processname;
            if (xMaster.ProcessName.IndexOf('\\') > -1)
            {
                processname = xMaster.ProcessName.Substring(xMaster.ProcessName.IndexOf('\\') + 1);
            }
            else processname = xMaster.ProcessName;
            // Names of six characters or fewer are kept unchanged.
            if (processname.Length > 6) processname = processname.Substring(0, 6);

            return processname + "_" + xMaster.ProcessID;
        }
        /// <summary>
        /// Builds root\[DestinationFolder\]ROOT_DEST\profile\ModuleName\LATEST_DIR\ followed by the
        /// first character of xInclude.Path, which is the drive letter for a rooted local path. The
        /// root is the drive's DeviceID (a drive letter, or a mount point such as "/") when
        /// UNCBackupPath is empty, and the share path otherwise.
        /// SpecialFolder is not used.
        /// </summary>
        public static String GetLatestDestPath(ref XMLMaster xMaster, String ModuleName, XMLInclude xInclude, ref LogicalDrive LD, bool SpecialFolder)
        {
            // Repeats GetDestinationProfileFolderName's derivation so this path's profile segment
            // matches the folder name given to GetUNCDrive; the two must be changed together.
            String processname;
            if (xMaster.ProcessName.IndexOf('\\') > -1)
            {
                processname = xMaster.ProcessName.Substring(xMaster.ProcessName.IndexOf('\\') + 1);
            }
            else processname = xMaster.ProcessName;
            if (processname.Length > 6) processname = processname.Substring(0, 6);

                // A null or empty UNCBackupPath picks the local branch, as in the lookups above.
                if (xMaster.UNCBackupPath == null || xMaster.UNCBackupPath == "")
                    return WhCopyUtilities.AddFinalSlashToPath(LD.DeviceID) + (xMaster.DestinationFolder != "" ? xMaster.DestinationFolder + @"\" : "") + ProductBrandManager.ROOT_DEST + @"\" +
                            processname + "_" + xMaster.ProcessID + @"\" + ModuleName + @"\" + Properties.FileNames.Default.LATEST_DIR + @"\" + xInclude.Path.Substring(0, 1);
                else
                    return (WhCopyUtilities.AddFinalSlashToPath(xMaster.UNCBackupPath) + (xMaster.DestinationFolder != "" ? xMaster.DestinationFolder + @"\" : "") + ProductBrandManager.ROOT_DEST + @"\" +
                    processname + "_" + xMaster.ProcessID + @"\" + ModuleName + @"\" + Properties.FileNames.Default.LATEST_DIR + @"\" + xInclude.Path.Substring(0, 1));
        }
    }
}
