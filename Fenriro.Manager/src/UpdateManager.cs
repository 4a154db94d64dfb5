/*
 * Checks for a newer client build on a background worker, then decides on the worker's completion
 * event whether to offer an optional update, demand a required one or report that none is needed.
 * CheckForUpdates starts the worker, and bgWorker_DoWork fetches the latest version, the minimum
 * version and a download link into shared fields. bgWorker_RunWorkerCompleted then calls Update
 * unless a module is busy. Update compares Application.ProductVersion against both versions, shows
 * frmWhSoftwareUpdate, and exits the application when a required update is declined or cannot be
 * started.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

using Fenriro.CommArch;
using Fenriro.UICommon;
using Fenriro.Common;
using Fenriro.SystemController;

namespace Fenriro.Manager
{
    public class UpdateManager
    {
        /// <summary>
        /// Set on every CheckForUpdates call and read by the worker, which passes it to each
        /// service call, and by Update, where true allows the failure and "latest version" message
        /// boxes that an automatic check keeps silent.
        /// </summary>
        private bool manualCheck = false;

        /// <summary>
        /// Filled by GetDownloadLink on the worker: null after a failed fetch, otherwise the
        /// service link, or ProductBrandManager.CompanyWebpage when the link lacks the allowed
        /// prefix.
        /// </summary>
        private string updateLocation = "";
        /// <summary>
        /// Cleared before each run, then set to the fetched version, or to null when the fetch
        /// failed; Update treats null as "could not check".
        /// </summary>
        private string latestVersion = "";
        /// <summary>
        /// Same lifecycle as latestVersion; when null, the required-update comparison is skipped,
        /// so only an optional update can be offered.
        /// </summary>
        private string minimumVersion = "";
        /// <summary>
        /// One worker per manager, so at most one check runs at a time.
        /// </summary>
        BackgroundWorker bgWorker = new BackgroundWorker();

        /// <summary>
        /// Both handlers are attached once, so each RunWorkerAsync gives one fetch pass followed by
        /// one completion callback.
        /// </summary>
        public UpdateManager()
        {
            this.bgWorker.DoWork += new DoWorkEventHandler(bgWorker_DoWork);
            this.bgWorker.RunWorkerCompleted +=new RunWorkerCompletedEventHandler(bgWorker_RunWorkerCompleted);
        }

        public void CheckForUpdates(bool ManualCheck)
        {
            // If a check is already running, no new one starts, but the running one reports using
            // the flag stored here, with the versions it fetches.
            manualCheck = ManualCheck;

            // RunWorkerAsync throws InvalidOperationException while the worker is running, so the
            // start is guarded by IsBusy.
            if (!bgWorker.IsBusy)
            {
                latestVersion = "";
                minimumVersion = "";
                bgWorker.RunWorkerAsync();
            }
        }


        /// <summary>
        /// Turns the three fetched values into user interaction; any exception is logged and, for a
        /// manual check, reported in a warning box.
        /// </summary>
        private void Update()
        {
            try
            {
                // Null here means CheckLatestVersion failed; the whole decision block below needs
                // a latest version, so after this message nothing else happens.
                if (latestVersion == null && manualCheck == true)
                {
                    MessageBox.Show(Form.ActiveForm, ProductBrandManager.ProductName + " was unable to check for updates.  Please ensure you have an active internet connection.", "Unable to check for updates", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }

                bool REQUIRED = false;
                bool NOT_REQUIRED = false;

                if (latestVersion != null)
                {
                    if (minimumVersion != null)
                    {
                        // CompareTwoClientVersions returns 1 only when the first version is older.
                        // Example: running 2.1.0 against minimum 2.3.0 compares 2 = 2, then 1 < 3,
                        // giving 1, so the update becomes required. An unparsable version yields
                        // -2 and sets no flag.
                        if (CompareTwoClientVersions(Application.ProductVersion, minimumVersion) == 1)
                        {
                            REQUIRED = true;
                        }
                    }

                    // The same test against the latest version marks an optional update; both
                    // flags can be true at once.
                    if (CompareTwoClientVersions(Application.ProductVersion, latestVersion) == 1)
                    {
                        NOT_REQUIRED = true;
                    }

                    if (NOT_REQUIRED || REQUIRED)
                    {
                        // RequiredUpdate tells the dialog the update cannot be skipped;
                        // VersionAvailable falls back to a placeholder when a version lacks three
                        // or four dot-separated parts.
                        frmWhSoftwareUpdate frmU = new frmWhSoftwareUpdate();
                        frmU.RequiredUpdate = REQUIRED;

                        // With an empty latest version only the minimum can be shown, and
                        // UpdateAvailable stays false because comparing against an empty string
                        // returns -2.
                        if (latestVersion == "")
                        {
                            if (VerifyVersionString(minimumVersion))
                            {
                                frmU.VersionAvailable = minimumVersion;
                            }
                            else
                            {
                                frmU.VersionAvailable = "Unknown Version";
                            }

                            frmU.UpdateAvailable = false;
                        }
                        else
                        {
                            if (VerifyVersionString(latestVersion))
                            {
                                frmU.VersionAvailable = latestVersion;
                            }
                            else
                            {
                                frmU.VersionAvailable = "Unknown Version";
                            }

                            // UpdateAvailable reflects only the comparison against the latest
                            // version, so a result that is required but not newer than the latest
                            // shows false.
                            frmU.UpdateAvailable = NOT_REQUIRED;
                        }

                        frmU.LocationPath = updateLocation;

                        // On OK the link goes to Process.Start. For a required update, either a
                        // failed start or a cancelled dialog exits the application, so a client
                        // below the minimum does not keep running.
                        if (frmU.ShowDialog(Form.ActiveForm) == DialogResult.OK)
                        {
                            try
                            {
                                if (updateLocation != "")
                                {
                                    System.Diagnostics.Process.Start(updateLocation);
                                }
                            }
                            catch
                            {
                                MessageBox.Show(Form.ActiveForm, "Please ensure that the Update Location is correct", "Zenrilor was unable to access the Update Server", MessageBoxButtons.OK, MessageBoxIcon.Error);

                                if (REQUIRED)
                                {
                                    Application.Exit();
                                }
                            }
                        }
                        else //Update is cancelled
                        {
                            if (REQUIRED)
                            {
                                Application.Exit();
                            }
                        }
                    }
                    else
                    {
                        if (manualCheck)
                        {
                            MessageBox.Show(Form.ActiveForm, "You are running the latest version of " + ProductBrandManager.ProductName + ".", "No Software Updates Available", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("UpdateManager - Update - Software update checks have failed...");
                UILogProvider.WriteToLog(e.Message);

                if (manualCheck)
                {
                    MessageBox.Show(Form.ActiveForm, "Software update checks have failed...", "Please check with your administrator whether any updates are available.", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context captured when RunWorkerAsync
        /// was called, which lets Update show dialogs. While any module reports busy, the fetched
        /// results are not acted on; the next CheckForUpdates starts over.
        /// </summary>
        void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!SystemController.SystemController.Instance.IsAnyModuleBusy())
            {
                Update();
            }
        }

        /// <summary>
        /// Runs on a pool thread; each fetch catches its own errors and returns null, so a failure
        /// in one does not stop the others.
        /// </summary>
        void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            latestVersion = CheckLatestVersion();
            minimumVersion = CheckMinimumVersion();
            updateLocation = GetDownloadLink();
        }

        /// <summary>
        /// Treats an empty reply as failure and turns the service's error text into an exception so
        /// it reaches the log; both failure paths return null.
        /// </summary>
        private string CheckMinimumVersion()
        {
            try
            {
                String PortalReturnError = "";

                string _strMinimum = SoftwareUpdateServiceProvider.GetMinimumVersion(manualCheck, ref PortalReturnError);

                if (_strMinimum == "")
                {
                    throw new Exception(PortalReturnError);
                }

                return _strMinimum;
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("UpdateManager - Update - Software update checks have failed...");
                UILogProvider.WriteToLog(ex.Message);
            }


            return null;
        }

        /// <summary>
        /// The returned string is not checked for format here; Update relies on
        /// CompareTwoClientVersions and VerifyVersionString for malformed values.
        /// </summary>
        private string CheckLatestVersion()
        {
            try
            {
                String PortalReturnError = "";

                string _strLatest = SoftwareUpdateServiceProvider.GetLatestVersion(manualCheck, ref PortalReturnError);

                if (_strLatest == "")
                {
                    throw new Exception(PortalReturnError);
                }

                return _strLatest;
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("UpdateManager - Update - Software update checks have failed...");
                UILogProvider.WriteToLog(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Besides the empty-reply failure, a link not starting with
        /// ProductBrandManager.AllowedDomainsPrefix is replaced by the company web page, so Update
        /// receives a link with the allowed prefix, that page, or null on failure.
        /// </summary>
        private string GetDownloadLink()
        {
            try
            {
                String PortalReturnError = "";

                string _strDownload = SoftwareUpdateServiceProvider.GetDownloadLink(manualCheck, ref PortalReturnError);

                if (_strDownload == "")
                {
                    throw new Exception(PortalReturnError);
                }

                if (!_strDownload.StartsWith(ProductBrandManager.AllowedDomainsPrefix))
                {
                    return ProductBrandManager.CompanyWebpage;
                }

                return _strDownload;
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("UpdateManager - Update - Software update checks have failed...");
                UILogProvider.WriteToLog(ex.Message);
            }

            return null;
        }



        #region Version String Comparison

        /// <summary>
        /// Parses "A.B.C" or "A.B.C.D" into four integers, leaving D at 0 for three parts. Fewer
        /// than three parts or a non-numeric part returns false, and parts beyond the fourth are
        /// ignored. Example: "5.2.10" gives 5, 2, 10, 0.
        /// </summary>
        bool ConvertVersionStringToNumbers(string Version, out int A, out int B, out int C, out int D)
        {
            A = 0;
            B = 0;
            C = 0;
            D = 0;

            try
            {
                string[] stringvalues = Version.Split('.');

                if (stringvalues.Length < 3)
                {
                    return false;
                }

                if (stringvalues.Length >= 3)
                {
                    A = int.Parse(stringvalues[0]);
                    B = int.Parse(stringvalues[1]);
                    C = int.Parse(stringvalues[2]);
                }

                if (stringvalues.Length >= 4)
                {
                    D = int.Parse(stringvalues[3]);
                }

                return true;
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("UpdateManager - ConvertVersionStringNumber - Invalid Version Format");
                UILogProvider.WriteToLog(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Checks only the part count, not that the parts are numbers, so "1.x.3" passes; a null
        /// string throws in Split and returns false.
        /// </summary>
        bool VerifyVersionString(string Version)
        {
            try
            {
                string[] stringvalues = Version.Split('.');

                if (stringvalues.Length == 3 || stringvalues.Length == 4)
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("UpdateManager - VerifyVersionString - Invalid Version Format");
                UILogProvider.WriteToLog(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns 1 when VersionA is older, -1 when newer, 0 when equal and -2 when either fails
        /// to parse; callers test only for 1. Fields are compared A, B, C, D and the first
        /// difference decides, so 3.0.0 against 2.9.9 returns -1 at the first field. A missing
        /// fourth part counts as 0, making 1.2.3 equal to 1.2.3.0.
        /// </summary>
        public int CompareTwoClientVersions(string VersionA, string VersionB)
        {
            try
            {
            bool converted = false;
            int a1, b1, c1, d1;

            converted = this.ConvertVersionStringToNumbers(VersionA, out a1, out b1, out c1, out d1);

            if (!converted)
            {
                return -2;
            }

            int a2, b2, c2, d2;

            converted = this.ConvertVersionStringToNumbers(VersionB, out a2, out b2, out c2, out d2);

            if (!converted)
            {
                return -2;
            }

            if (a1 > a2)
            {
                return -1;
            }
            else if (a1 < a2)
            {
                return 1;
            }

            if (b1 > b2)
            {
                return -1;
            }
            else if (b1 < b2)
            {
                return 1;
            }

            if (c1 > c2)
            {
                return -1;
            }
            else if (c1 < c2)
            {
                return 1;
            }

            if (d1 > d2)
            {
                return -1;
            }
            else if (d1 < d2)
            {
                return 1;
            }

            return 0;
            }
            catch (Exception e)
            {
                UILogProvider.WriteToLog("UpdateManager - ConvertVersionStringNumber - Invalid Version Format");
                UILogProvider.WriteToLog(e.Message);
                return -2;
            }
        }
        #endregion
    }
}
