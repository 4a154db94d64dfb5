/*
 * Runs a hidden tray-icon form that starts the backup engine, reacts to its events and opens every
 * other window of the manager. Startup runs in stages: Load checks the profile version,
 * StartupStage1 starts a background worker that initialises the engine, and that worker's
 * completion handler calls StartupStage2, which settles licensing, first-run setup and the timers.
 * Engine events can arrive off the UI thread, so they are posted to it with BeginInvoke before any
 * form is touched. Child windows live in fields that are filled on first use and cleared by their
 * FormClosed handlers. LastBalloonTipCode records which balloon was shown last, so a click on it
 * runs the matching action.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using Fenriro.Common;
using Fenriro.SystemController;
using Fenriro.CommArch;
using Fenriro.UICommon;
using Fenriro.FilePreviewLib;
using Fenriro.Manager.SetupWizard;
using Fenriro.Manager.Debugger;
using Fenriro.Manager.ControlPanel;
using EngineController = Fenriro.SystemController.SystemController;
using VersionType = Fenriro.Common.ProductBrandManager.VersionTypes;

namespace Fenriro.Manager
{
    /// <summary>
    /// The form itself is never seen. Its designer settings make it transparent, minimized,
    /// borderless and absent from the taskbar, so the tray icon and its context menu are the only
    /// way in. The startingup, initialized and closing flags decide what tray clicks, menu items
    /// and drive events may do while the manager starts and shuts down.
    /// </summary>
    public class frmManager : System.Windows.Forms.Form
    {
        #region "DELEGATES"
        /// <summary>
        /// Delegate types used only to hand work to BeginInvoke. Each one matches the signature of
        /// the UI-thread method it wraps, for example OnModuleEvent for ModuleEnabled and
        /// SnapshotFinished, and OnGeneralEvent for RestoreFinished and MirrorFinished.
        /// </summary>
        public delegate void OnGeneralEvent();
        public delegate void OnModuleEvent(string ModuleName);
        public delegate void OnNewMessageEvent(MessageEventArgs e);
        public delegate void OnChosenDriveConnected();
        public delegate void OnStartCheck();
        public delegate void OnEndCheck();
        public delegate void OnStartBusy();
        public delegate void OnEndBusy();
        #endregion

        #region "VARIABLES"
        /// <summary>
        /// Set while RunSetupWizard runs. The wizard is a modal dialog, but its message loop still
        /// delivers tray clicks, balloon clicks and launcher file events, and any of these can call
        /// RunSetupWizard again. This flag turns those nested calls into no-ops.
        /// </summary>
        private bool setupInProgress = false;

        /// <summary>
        /// True from construction until StartupStage2 clears it. While it is set, tray clicks do
        /// nothing, chosen-drive events are only logged, and the context menu shows a 'starting up'
        /// status with every action disabled.
        /// </summary>
        private bool startingup = true;
        /// <summary>
        /// Read in StartupStage1 and StartupStage2. When false on a first run, the wizard opens
        /// straight away; when true, a SETUP balloon is shown instead and the wizard waits for a
        /// click.
        /// </summary>
        private bool autoStart = false;
        /// <summary>
        /// Set by StartupStage2 from IsEngineInitialised. When false, tray clicks and launcher
        /// events do nothing, and the menu reports that startup failed.
        /// </summary>
        private bool initialized = false;

        /// <summary>
        /// Set at the end of FormClosing. StartupStage2 checks it, so a close that happens while
        /// the startup worker is still running does not go on to enable timers, balloons or the
        /// launcher watcher.
        /// </summary>
        private bool closing = false;
        private System.Media.SoundPlayer soundPlayer = new System.Media.SoundPlayer(global::Fenriro.Manager.Properties.Resources.ding_dong);
        /// <summary>
        /// One shared update checker. Startup uses it to compare the running version with the
        /// profile's manager version, and both the menu item and CheckForUpdatesTimer use it to run
        /// update checks.
        /// </summary>
        private UpdateManager updateManager = new UpdateManager();

        /// <summary>
        /// Tag of the most recently shown balloon, read by notifyIcon1_BalloonTipClicked. This form
        /// writes NONE, LINK, COMPLETED, EVALMODE, SETUP and BACKUPREMINDER. Each new balloon
        /// overwrites the tag, so a click acts on whichever tag was set last.
        /// </summary>
        private string LastBalloonTipCode = "";
        /// <summary>
        /// Target of a LINK balloon: the message link with U% replaced by the UniqueID setting. It
        /// is opened on click only when it starts with the brand's allowed prefix.
        /// </summary>
        private string LastBalloonTipLink = "";
        /// <summary>
        /// Frames of the busy animation. The constructor fills it with eight icons in 45-degree
        /// steps, and AnimateTrayIconTimer_Tick steps through them by index.
        /// </summary>
        private List<System.Drawing.Icon> iconList = new List<System.Drawing.Icon>();

        //Error Dialog
        private Fenriro.UICommon.frmWhFatalErorDialogBox frmError;

        //Control Panel
        private Fenriro.Manager.ControlPanel.frmControlPanel frmControlPanel;
        /// <summary>
        /// A non-null reference means a window of that kind is open. The Show methods create a form
        /// only while the field is null. Each FormClosed handler disposes the form and sets the
        /// field back to null, so at most one of each kind exists at a time.
        /// </summary>
        private Fenriro.Manager.ControlPanel.frmQuickLaunch frmQuickLaunch;

        //Forms
        private frmPopupMessage frmPopup;
        /// <summary>
        /// Popup for image messages, with the same one-window rule as frmPopup.
        /// </summary>
        private frmPopupImage frmPopupImg;
        /// <summary>
        /// Stays set while the error dialog is open. An error that arrives during that dialog's
        /// modal loop is added to it through AddMessage instead of opening a second dialog.
        /// </summary>
        private Fenriro.UICommon.frmWhDialogBox frmErr;
        private frmLicenseKey frmLicKey;
        /// <summary>
        /// Non-modal screen shown while bgwStartupThread initialises the engine. The worker's
        /// completion handler closes it.
        /// </summary>
        private frmStartupScreen frmStartup;
        /// <summary>
        /// Shown while bgwRestartThread reinitialises the engine and closed by that worker's
        /// completion handler.
        /// </summary>
        private frmRestartScreen frmRestart;

        /// <summary>
        /// Navigation target saved by frmQuickLaunch_NavigateBrowserEvent. tmrInterval2_Tick uses
        /// it when IntervalTimer fires, 1.5 s later.
        /// </summary>
        private string tempPath = "";
        private XMLModule tempXModule;
        private XMLInclude tempXInclude;

        /// <summary>
        /// TestEvaluationTimer_Tick shares this single stamp across its three reminder tiers, so a
        /// panel shown in one tier also delays the next panel, even in a different tier.
        /// </summary>
        private System.Nullable<System.DateTime> lastEvalBallonTimeStamp = null; // stores the time stamp of the last balloon tip for expired eval
        #endregion

        #region "CONSTRUCTOR"
        /// <summary>
        /// Fills in brand names and icons, subscribes to engine and messaging events, and loads the
        /// animation frames. Subscribing here, before Load calls Startup, puts every handler in
        /// place before the engine is first initialised.
        /// </summary>
        public frmManager()
        {
            InitializeComponent();

            // Designer texts carry [%Product Name%], [%Company Name%] and [%Browser Label%]
            // markers. Each one is replaced here with the brand's value.
            label1.Text = label1.Text.Replace("[%Product Name%]", ProductBrandManager.ProductName);

            // This tooltip holds only until StartupStage2 replaces it with the text from
            // StatusManager.
            notifyIcon1.Text = "[%Product Name%] Starting Up...";
            notifyIcon1.Text = notifyIcon1.Text.Replace("[%Product Name%]", ProductBrandManager.ProductName);

            lblStatus.Text = lblStatus.Text.Replace("[%Product Name%]", ProductBrandManager.ProductName);
            
            label3.Text = label3.Text.Replace("[%Product Name%]", ProductBrandManager.ProductName);

            this.Text = "[%Product Name%] Manager";
            this.Text = this.Text.Replace("[%Product Name%]", ProductBrandManager.ProductName);

            callHomeMenuItem.Text = callHomeMenuItem.Text.Replace("[%Company Name%]", ProductBrandManager.CompanyName);

            btnBrowse.Text = btnBrowse.Text.Replace("[%Browser Label%]", ProductBrandManager.BrowserLabel);

            //Put image on form.
            this.Icon = ProductBrandManager.ProductIcon;
            // The idle icon stays until the engine reports it is busy or the message flags ask for
            // the error icon.
            notifyIcon1.Icon = ProductBrandManager.NotifyIconIdle;

            // Each engine handler subscribed below only forwards to a *_ThreadSafe method, which
            // posts the real work to the UI thread.
            EngineController.Instance.SnapshotFinished += new ModuleEventHandler(Instance_SnapshotFinished);
            EngineController.Instance.ChosenDriveConnected += new DriveEventHandler(Instance_ChosenDriveConnected);
            EngineController.Instance.MessageEvent += new MessageEventHandler(Instance_MessageEvent);
            // Module messages and global messages share one handler, so both go through
            // HandleEngineErrorMessage.
            EngineController.Instance.GlobalMessageEvent += new MessageEventHandler(Instance_MessageEvent);
            EngineController.Instance.ModuleEnabled += new ModuleEventHandler(Instance_ModuleEnabled);
            EngineController.Instance.FinishedRestore += new ModuleEventHandler(Instance_FinishedRestore);
            // Clean restores and restores with errors run the same handler. RestoreFinished reads
            // the errors file to decide whether there is anything to show.
            EngineController.Instance.FinishedRestoreWithErrors += new ModuleEventHandler(Instance_FinishedRestore);
            EngineController.Instance.StartBusy += new EventHandler(Instance_StartBusy);
            EngineController.Instance.EndBusy += new EventHandler(Instance_EndBusy);
            EngineController.Instance.FinishedMirror += new EventHandler(Instance_FinishedMirror);
            EngineController.Instance.ChangeCheckStarted += new ModuleEventHandler(Instance_ChangeCheckStarted);
            EngineController.Instance.ChangeCheckFinished += new ModuleEventHandler(Instance_ChangeCheckFinished);
            // Balloon clicks are dispatched on LastBalloonTipCode. The Closed handler is empty.
            notifyIcon1.BalloonTipClicked += new EventHandler(notifyIcon1_BalloonTipClicked);
            notifyIcon1.BalloonTipClosed += new EventHandler(notifyIcon1_BalloonTipClosed);

            // Server messages reach this form through this event and are routed in
            // MessagingServiceProvider_MessagesReceived.
            MessagingServiceProvider.MessagesReceived += new OnMessagesReceived(MessagingServiceProvider_MessagesReceived);

            //Animation Icons
            iconList.Add(ProductBrandManager.NotifyIcon0deg);
            // Order matters: the animation shows the frames by index, so adding them from 0 to 315
            // degrees makes the icon turn one way. Eight frames at 150 ms each give one full turn
            // every 1.2 s.
            iconList.Add(ProductBrandManager.NotifyIcon45deg);
            iconList.Add(ProductBrandManager.NotifyIcon90deg);
            iconList.Add(ProductBrandManager.NotifyIcon135deg);
            iconList.Add(ProductBrandManager.NotifyIcon180deg);
            iconList.Add(ProductBrandManager.NotifyIcon225deg);
            iconList.Add(ProductBrandManager.NotifyIcon270deg);
            iconList.Add(ProductBrandManager.NotifyIcon315deg);
        }
        #endregion

        #region "ERROR REPORTING AND MESSAGES"

        /// <summary>
        /// Routes each received message by Destination: 0 opens a popup window, 1 shows a tray
        /// balloon and 3 opens an image popup. Any other value, including 2, is skipped. In this
        /// method, only the balloon branch sends a receipt.
        /// </summary>
        private void MessagingServiceProvider_MessagesReceived(Fenriro.CommArch.LannotoService.MessageObject[] Messages)
        {
            foreach (Fenriro.CommArch.LannotoService.MessageObject msg in Messages)
            {
                switch (msg.Destination)
                {
                    case 0: // Popup message
                        ShowPopupForm(msg);
                        break;
                    case 1: // Balloon Tip
                        try
                        {
                            // The receipt is sent first, and both steps share one try. A failure
                            // in SendReceipt therefore skips the balloon, while a failure in
                            // ShowBalloonTip leaves the message already acknowledged.
                            MessagingServiceProvider.SendReceipt(msg.MessageID);

                            // An empty link tags the balloon NONE, so a click does nothing. Any
                            // other link tags it LINK, with U% replaced by the UniqueID setting;
                            // for example, a link ending in '?id=U%' ends in '?id=' followed by
                            // that ID.
                            if (msg.Link == "")
                            {
                                this.LastBalloonTipCode = "NONE";
                                this.LastBalloonTipLink = "";
                            }
                            else
                            {
                                this.LastBalloonTipCode = "LINK";
                                this.LastBalloonTipLink = msg.Link.Replace("U%", Properties.Settings.Default.UniqueID);
                            }

                            notifyIcon1.ShowBalloonTip(15000, msg.Subject, msg.Text, System.Windows.Forms.ToolTipIcon.Info);
                        }
                        catch (Exception ex)
                        {
                            UILogProvider.WriteToLog("Cannot display CH Balloon - " + ex.Message); // Cannot Show Balloon Tip
                        }
                        break;
                    case 3: // image
                        ShowPopupImage(msg);
                        break;
                }
            }
        }
        #endregion

        #region "EVENTS"
        /// <summary>
        /// Engine handlers like this one may run on a thread other than the UI thread, so they do
        /// no UI work themselves.
        /// </summary>
        private void Instance_ModuleEnabled(object sender, string ModuleName)
        {
            ModuleEnabled_ThreadSafe(ModuleName);
        }

        /// <summary>
        /// Queues ModuleEnabled on the UI thread and returns at once. BeginInvoke throws when the
        /// form's window handle does not exist; the exception is written to the console and the
        /// event is dropped. The other *_ThreadSafe methods follow the same pattern.
        /// </summary>
        private void ModuleEnabled_ThreadSafe(string ModuleName)
        {
            try
            {
                OnModuleEvent del = new OnModuleEvent(ModuleEnabled);
                Object[] args = new Object[1];
                args[0] = ModuleName;
                this.BeginInvoke(del, args);
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>" + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Starts the first backup of each module queued by RunSetupWizard, one backup per enabled
        /// event. A module not in ModuleQueue is ignored. The second argument to StartSnapshot is
        /// true only for the module that empties the queue: with a queue of [A, B], A passes false
        /// and leaves [B], then B passes true.
        /// </summary>
        private void ModuleEnabled(string ModuleName)
        {
            if (UISystemController.ModuleQueue.Contains(ModuleName))
            {
                // The module is removed before anything else, so a repeated enabled event for it
                // finds no queue entry and starts no second snapshot. In debug mode the module
                // still leaves the queue, but no snapshot starts.
                UISystemController.ModuleQueue.Remove(ModuleName);
                if (global::Fenriro.Manager.Debugger.DebugController.IsDebugMode())
                {
                    return;
                }
                else
                {
                    MessageEventArgs nm = null;
                    Definitions.ReturnResult rr = EngineController.Instance.StartSnapshot(ModuleName, UISystemController.ModuleQueue.Count == 0, out nm);
                    if (rr == Definitions.ReturnResult.SC_E_SUCCESS) return;
                    else
                    {
                        // A failed start shows the engine's message in a modal dialog. The queue
                        // entry is already gone, so that module is not tried again.
                        frmWhDialogBox f = new frmWhDialogBox(nm);
                        f.ShowDialog();
                        f.Dispose();
                    }
                }
            }
        }

        private void Instance_SnapshotFinished(object sender, string ModuleName)
        {
            SnapshotFinished_ThreadSafe(ModuleName);
        }

        private void SnapshotFinished_ThreadSafe(string ModuleName)
        {
            try
            {
                OnModuleEvent del = new OnModuleEvent(SnapshotFinished);
                Object[] args = new Object[1];
                args[0] = ModuleName;
                this.BeginInvoke(del, args);
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>" + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Shows a 'backup taken' balloon only when the setting allows it and neither the control
        /// panel nor quick launch is open. The COMPLETED tag makes a click offer to turn these
        /// balloons off. A module named exactly 'Main Module' gets a title without the module name.
        /// </summary>
        private void SnapshotFinished(string ModuleName)
        {
            if (Properties.Settings.Default.ShowBackupCompletedToolTip == true && frmControlPanel == null && frmQuickLaunch == null)
            {
                this.LastBalloonTipCode = "COMPLETED";
                if (ModuleName == "Main Module") notifyIcon1.ShowBalloonTip(5000, "Backup taken successfully", "Click here to stop showing this message each time a backup is taken.", System.Windows.Forms.ToolTipIcon.Info);
                else notifyIcon1.ShowBalloonTip(5000, "Backup for " + ModuleName + " taken successfully", "Click here to stop showing this message each time a backup is taken.", System.Windows.Forms.ToolTipIcon.Info);
            }
        }

        private void Instance_FinishedRestore(object sender, string ModuleName)
        {
            // The module name is dropped, because the restore handling does not depend on which
            // module finished.
            RestoreFinished_ThreadSafe();
        }

        private void RestoreFinished_ThreadSafe()
        {
            try
            {
                OnGeneralEvent del = new OnGeneralEvent(RestoreFinished);
                this.BeginInvoke(del, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>" + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Reads the restore errors file. When the read succeeds and yields a document, that
        /// document is listed in the skipped-files dialog. A failed read or a null document shows
        /// nothing.
        /// </summary>
        private void RestoreFinished()
        {
            XMLErrors Errors = null;
            if (XMLErrorsFile.GetDocument(ref Errors) == Definitions.ReturnResult.SC_E_SUCCESS)
            {
                if (Errors != null)
                {
                    frmWhRestoreSkippedFilesDialogBox f = new frmWhRestoreSkippedFilesDialogBox(Errors);
                    // Owner choice used throughout this form: the control panel if it is open and
                    // not being disposed, otherwise quick launch, otherwise no owner with the
                    // dialog centred on screen.
                    if (this.frmControlPanel != null && this.frmControlPanel.Disposing == false) f.ShowDialog(this.frmControlPanel);
                    else if (this.frmQuickLaunch != null && this.frmQuickLaunch.Disposing == false) f.ShowDialog(this.frmQuickLaunch);
                    else
                    {
                        f.StartPosition = FormStartPosition.CenterScreen;
                        f.ShowDialog();
                    }
                    f.Dispose();
                }
            }
        }

        private void Instance_FinishedMirror(object sender, EventArgs e)
        {
            MirrorFinished_ThreadSafe();
        }

        private void MirrorFinished_ThreadSafe()
        {
            try
            {
                OnGeneralEvent del = new OnGeneralEvent(MirrorFinished);
                this.BeginInvoke(del, null);
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>" + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Asks the engine for the files that failed during mirroring. A null or empty list shows
        /// nothing; otherwise the list is shown modally, with the same owner choice as
        /// RestoreFinished.
        /// </summary>
        private void MirrorFinished()
        {
            List<string> errorFiles = EngineController.Instance.SyncGetErrors();

            if (errorFiles != null && errorFiles.Count > 0)
            {
                frmWhMirrorErrorsDialogBox f = new frmWhMirrorErrorsDialogBox(errorFiles);
                if (this.frmControlPanel != null && this.frmControlPanel.Disposing == false) f.ShowDialog(this.frmControlPanel);
                else if (this.frmQuickLaunch != null && this.frmQuickLaunch.Disposing == false) f.ShowDialog(this.frmQuickLaunch);
                else
                {
                    f.StartPosition = FormStartPosition.CenterScreen;
                    f.ShowDialog();
                }
                f.Dispose();
            }
        }

        /// <summary>
        /// Posts straight to HandleEngineErrorMessage instead of going through a *_ThreadSafe
        /// method. The one-element array carries the MessageEventArgs to the UI thread.
        /// </summary>
        private void Instance_MessageEvent(object sender, MessageEventArgs e)
        {
            try
            {
                OnNewMessageEvent del = new OnNewMessageEvent(HandleEngineErrorMessage);
                Object[] p = { (MessageEventArgs)e };
                this.BeginInvoke(del, p);
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>" + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Builds the title and text of an error balloon. Codes 9200 and 9201 take the title from
        /// the message code and the text from the first module's error. Code 9202 takes the title
        /// from the first module's error. Code 9402 lists every module error. Any other code takes
        /// the title from the code and the text from the code plus 100. Non-empty ExtraInfo is
        /// appended in brackets. Any exception is logged and no balloon is shown.
        /// </summary>
        private void DisplayBalloon(MessageEventArgs Message)
        {
            try
            {
                string tip_title = "";
                string tip_text = "";

                switch (Message.ErrorNumber)
                {
                    case 9200: //multiple errors from same module
                    case 9201:
                        tip_title += String.Format("{0}", StatusMessages.TranslateError(Message.ErrorNumber));
                        // ModuleErrors[0] is read without a count check. An empty list throws
                        // here, and the outer catch logs it in place of a balloon.
                        tip_text = String.Format("{0}: {1}", Message.ModuleErrors[0].ModuleName, StatusMessages.TranslateError(Message.ModuleErrors[0].ErrorCode)) + Environment.NewLine;
                        try
                        {
                            if (Message.ExtraInfo != null && Message.ExtraInfo != "") tip_text += Environment.NewLine + "[" + Message.ExtraInfo + "]";
                        }
                        catch
                        {
                        }
                        break;
                    case 9202: //multiple error from same module.  No previous error
                        tip_title += String.Format("{0}", StatusMessages.TranslateError(Message.ModuleErrors[0].ErrorCode));
                        try
                        {
                            if (Message.ExtraInfo != null && Message.ExtraInfo != "") tip_text = "[" + Message.ExtraInfo + "]";
                        }
                        catch
                        {
                        }
                        break;
                    case 9402:
                        tip_title += StatusMessages.TranslateError(Message.ErrorNumber) + " ";
                        // Builds one text line per module error, in list order.
                        foreach (ModuleErrorStruct moduleError in Message.ModuleErrors)
                        {
                            tip_text += String.Format("{0}: {1}", moduleError.ModuleName, StatusMessages.TranslateError(moduleError.ErrorCode)) + Environment.NewLine;
                            try
                            {
                                // Module codes 9600 to 9610 add the translation of the code plus
                                // 100 to the title; for example, 9603 adds the text for 9703.
                                // Other module codes leave the title as it is.
                                if (moduleError.ErrorCode >= 9600 && moduleError.ErrorCode <= 9610) tip_title += StatusMessages.TranslateError(moduleError.ErrorCode + 100);
                            }
                            catch
                            {
                            }
                        }
                        try
                        {
                            if (Message.ExtraInfo != null && Message.ExtraInfo != "") tip_text += Environment.NewLine + "[" + Message.ExtraInfo + "]";
                        }
                        catch
                        {
                        }
                        break;
                    default:
                        tip_title += String.Format("{0}", StatusMessages.TranslateError(Message.ErrorNumber));
                        // The text comes from the code 100 above the message number; for example,
                        // message 5000 takes its title from 5000 and its text from 5100.
                        tip_text = StatusMessages.TranslateError(Message.ErrorNumber + 100);
                        try
                        {
                            if (Message.ExtraInfo != null && Message.ExtraInfo != "") tip_text += Environment.NewLine + "[" + Message.ExtraInfo + "]";
                        }
                        catch
                        {
                        }
                        break;

                }

                // The fallbacks run in order. An empty title is filled first. A title still over
                // 63 characters is then moved into the text. Last, empty text replaces both title
                // and text, so the balloon always has content.
                if (tip_title == "") tip_title = ProductBrandManager.ProductName + " has encountered an error:";

                // A title of 70 characters, for example, becomes the first line of the text,
                // followed by a blank line and then the old text, while the title becomes a short
                // generic notification line.
                if (tip_title.Length > 63)
                {
                    tip_text = tip_title + Environment.NewLine + Environment.NewLine + tip_text;
                    tip_title = ProductBrandManager.ProductName + " notification:";
                }

                if (tip_text == "")
                {
                    tip_title = ProductBrandManager.ProductName + " has encountered an error";
                    // A single space instead of empty text, because ShowBalloonTip throws on empty
                    // text.
                    tip_text = " ";
                }


                // NONE, so clicking an error balloon does nothing.
                this.LastBalloonTipCode = "NONE";
                notifyIcon1.ShowBalloonTip(30000, tip_title, tip_text, System.Windows.Forms.ToolTipIcon.Error);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmManager - Cannot Display Balloon Error.");
                UILogProvider.WriteToLog(ex.Message);
            }

        }

        /// <summary>
        /// Set once the restart limit is reached. After that, every later engine message skips the
        /// error report.
        /// </summary>
        private bool stopSendingCHErrors = false;
        /// <summary>
        /// Handles each engine message on the UI thread in a fixed order: special dialogs for a few
        /// codes, then the action flags looked up for the first module error, then an error report,
        /// then an engine restart if the flags ask for one. The stages have separate try blocks, so
        /// a failure in one does not stop the next. Codes 1119 and 1122 are the exception: they
        /// return early and skip everything after.
        /// </summary>
        private void HandleEngineErrorMessage(MessageEventArgs e)
        {
            bool RestartSC = false;
            bool EmailCopyErr = false;
            bool DoNotCallHome = false;

            //If the message is 1119 or 1122, i.e. Overwrite archive Confirm Dialog
            try
            {
                if (e.ModuleErrors.Count > 0)
                {
                    // Codes 1119 and 1122 show the overwrite confirmation. OK sends the rekey
                    // action to the engine and asks the user for a manual backup. Either answer
                    // ends the method, so no report and no restart follow.
                    if (e.ModuleErrors[0].ErrorCode == 1119 || e.ModuleErrors[0].ErrorCode == 1122)
                    {
                        frmBackupOverwriteConfirmDialog f = new frmBackupOverwriteConfirmDialog(e.ModuleErrors[0].ErrorCode);
                        if (f.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                        {
                            EngineController.Instance.SendActionToEngine(Definitions.RemotingAction.SC_A_REKEYSNAPSHOTDATA);
                            System.Windows.Forms.MessageBox.Show(this, "Please take a manual backup by clicking 'Backup Now' to backup your data again.", "You Have Chosen To Overwrite Your Backup.",
                                System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
                        }
                        f.Dispose();
                        return; // No need to load the dialog box.  Return
                    }
                }

                // If the message is 4042 or 4051  - show dialog for manual maintenance
                if (e.ModuleErrors.Count > 0)
                {
                    // Codes 4042 and 4051 open the manual maintenance dialog. Handling then
                    // continues with the flags below.
                    if (e.ModuleErrors[0].ErrorCode == 4042 || e.ModuleErrors[0].ErrorCode == 4051)
                    {
                        frmManualMaintenance f = new frmManualMaintenance(true);
                        f.ShowDialog(this);
                        f.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("HandleEngineErrorMessage: Cannot Handle errors 1119 / 1122.  EXCEPTION: " + ex.Message);
            }

            // This default is only a starting value. If GetMessageAction throws, for example on an
            // empty ModuleErrors list, no flag below is set and no balloon or form is shown, but
            // the report stage still runs.
            Definitions.MessageHandlerType MsgHandler = Definitions.MessageHandlerType.FORM_DONT_SHOW_AND_EMAIL;

            //To Determine what to do based on the messge action
            try
            {
                // MessageHandlerType is a set of flags. Each test masks one bit, so a single code
                // can ask for a balloon, an error icon, a form and a restart all at once.
                MsgHandler = StatusMessages.GetMessageAction(e.ModuleErrors[0].ErrorCode);
                if (((uint)(MsgHandler & Definitions.MessageHandlerType.FLAG_DONOTCALLHOME)) > 0) DoNotCallHome = true;
                // Once the restart limit has been hit, reports stay off whatever the code's flags
                // say.
                if (stopSendingCHErrors) DoNotCallHome = true;

                if (((uint)(MsgHandler & Definitions.MessageHandlerType.FLAG_RESTARTSC)) > 0) RestartSC = true;
                if (((uint)(MsgHandler & Definitions.MessageHandlerType.FLAG_DOMIRRORCOPY)) > 0) EmailCopyErr = true;
                if (((uint)(MsgHandler & Definitions.MessageHandlerType.BALLOON_SHOW)) > 0)
                {
                    DisplayBalloon(e);
                }
                // The information flag and the warning flag both switch the tray icon to the error
                // icon.
                if (((uint)(MsgHandler & Definitions.MessageHandlerType.ICON_INFORMATION)) > 0)
                {
                    notifyIcon1.Icon = ProductBrandManager.NotifyIconError;
                }
                if (((uint)(MsgHandler & Definitions.MessageHandlerType.ICON_WARNING)) > 0)
                {
                    notifyIcon1.Icon = ProductBrandManager.NotifyIconError;
                }
                // Only one form flag applies, checked in this order: always show the form; show it
                // only if the control panel is open; show it if the control panel is open and
                // otherwise show a balloon.
                if (((uint)(MsgHandler & Definitions.MessageHandlerType.FORM_SHOW_AND_EMAIL)) > 0)
                {
                    ShowErrorForm(e, RestartSC, EmailCopyErr, DoNotCallHome);
                }
                else if (((uint)(MsgHandler & Definitions.MessageHandlerType.FORM_ONLY_IF_MANAGER_SHOW_AND_EMAIL)) > 0)
                {
                    if (this.frmControlPanel != null && this.frmControlPanel.Disposing == false)
                    {
                        ShowErrorForm(e, RestartSC, EmailCopyErr, DoNotCallHome);
                    }
                }
                else if (((uint)(MsgHandler & Definitions.MessageHandlerType.FORM_ONLY_IF_MANAGER_SHOW_OR_POPUP_AND_EMAIL)) > 0)
                {
                    if (this.frmControlPanel != null && this.frmControlPanel.Disposing == false)
                    {
                        ShowErrorForm(e, RestartSC, EmailCopyErr, DoNotCallHome);
                    }
                    else
                    {
                        DisplayBalloon(e);
                    }
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmManager - HandleEngineErrorMessage - UNABLE TO HANDLE ENGINE MESSAGE.");
                UILogProvider.WriteToLog(ex.Message);
            }

            //Send Error Report
            if (!DoNotCallHome)
            {
                // Every field of the report is filled first. The send itself is gated afterwards
                // by the SendErrorUsageReports setting.
                try
                {
                    Fenriro.CommArch.LannotoService.ErrorObject ErrorSubmission = new Fenriro.CommArch.LannotoService.ErrorObject();
                    switch (UISystemController.VersionType)
                    {
                        case VersionType.Evaluation:
                            ErrorSubmission.VersionType = 0;
                            break;
                        case VersionType.Licensed:
                            ErrorSubmission.VersionType = 1;
                            break;
                    }
                    ErrorSubmission.DotNetErrorCode = 0;
                    ErrorSubmission.DotNetErrorMessage = "";
                    // The stack trace field holds the exception text when the message carries one,
                    // and otherwise a tail of the engine log. Codes 0, 9999 and 1000 to 1999 take
                    // the main log (empty module name) with the message number; any other code
                    // takes the failing module's log with its own code. For example, a first code
                    // of 1500 reads the main log, while 4042 reads that module's log.
                    if (e.Exception != "") ErrorSubmission.DotNetStackTrace = e.Exception;
                    else if (e.ModuleErrors[0].ErrorCode == 0 || e.ModuleErrors[0].ErrorCode == 9999 || (e.ModuleErrors[0].ErrorCode > 999 && e.ModuleErrors[0].ErrorCode < 2000))
                    {
                        //Get Log For Main Module
                        ErrorSubmission.DotNetStackTrace = EngineController.Instance.GetLogTail("", e.ErrorNumber);
                    }
                    else
                    {
                        //Get Log For Specific Module
                        ErrorSubmission.DotNetStackTrace = EngineController.Instance.GetLogTail(e.ModuleErrors[0].ModuleName, e.ModuleErrors[0].ErrorCode);
                    }
                    ErrorSubmission.ErrorCode = e.ErrorNumber;
                    ErrorSubmission.HasModuleErrors = e.ModuleErrors.Count > 0 ? true : false;
                    ErrorSubmission.IpAddress = "";
                    ErrorSubmission.LicenseKey = "";
                    ErrorSubmission.TimeStamp = DateTime.Now;
                    // UniqueID is filled with the engine's process name.
                    ErrorSubmission.UniqueID = EngineController.Instance.GetProcessName();
                    ErrorSubmission.VersionOfInstall = Application.ProductVersion;
                    ErrorSubmission.VersionType = 0;
                    // One entry per module error. Only the error code is copied into each entry.
                    ErrorSubmission.ModuleErrors = new Fenriro.CommArch.LannotoService.ErrorObjectModule[e.ModuleErrors.Count];
                    int j = 0;
                    foreach (ModuleErrorStruct m in e.ModuleErrors)
                    {
                        ErrorSubmission.ModuleErrors[j] = new Fenriro.CommArch.LannotoService.ErrorObjectModule();
                        ErrorSubmission.ModuleErrors[j].ErrorCode = m.ErrorCode;
                        j++;
                    }
                    if (Properties.Settings.Default.SendErrorUsageReports == true)
                    {
                        // Sent asynchronously with true. CommQueueTimer_Tick later sends entries
                        // from ErrorReportServiceProvider.ErrorQueue with the same call and false.
                        ErrorReportServiceProvider.SendErrorObjectAsync(ErrorSubmission, true, ProductBrandManager.BrandCode, Properties.Settings.Default.DownloadSourceCode);
                    }
                }
                catch (Exception ex)
                {
                    UILogProvider.WriteToLog("frmManager - HandleEngineErrorMessage - Cannot send Error.");
                    UILogProvider.WriteToLog(ex.Message);
                }
            }

            //Restart Application
            if (RestartSC == true)
            {
                // Restart throttling: if the last restart is older than
                // ResetRestartCounterSeconds, the count starts over. With MaxRestartAttempts at 3,
                // three restarts inside the window go ahead, and the fourth request shows the
                // fatal dialog instead.
                if (EngineController.Instance.ProcessLastRestartTimeStamp != null)
                {
                    if (DateTime.Now.Subtract(EngineController.Instance.ProcessLastRestartTimeStamp.Value).TotalSeconds > EngineController.Instance.ResetRestartCounterSeconds)
                    {
                        EngineController.Instance.ProcessRestartCount = 0;
                    }
                }
                if (EngineController.Instance.ProcessRestartCount >= EngineController.Instance.MaxRestartAttempts) //stops sc and exits program.
                {
                    // At the limit, reports stop for the rest of the session. The fatal dialog
                    // opens only while frmError is null, so a second fatal message during its
                    // modal loop does not open another. The application exits once the dialog
                    // closes.
                    stopSendingCHErrors = true;
                    if (frmError == null)
                    {
                        frmError = new frmWhFatalErorDialogBox();
                        frmError.Disposed += new EventHandler(frmError_Disposed);
                        frmError.ShowDialog(this);
                        Application.Exit();
                    }
                }
                else //restart engine and increment counter
                {
                    // The count and the stamp are updated before the worker starts. If a restart
                    // is already running, the request still counts against the limit but starts
                    // nothing new.
                    EngineController.Instance.ProcessRestartCount = EngineController.Instance.ProcessRestartCount + 1;
                    EngineController.Instance.ProcessLastRestartTimeStamp = System.DateTime.Now;
                    if (!bgwRestartThread.IsBusy)
                    {
                        ShowRestartForm();
                        bgwRestartThread.RunWorkerAsync();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread and touches no UI. It discards the engine, initialises it again
        /// and returns any message as the result. After a one-second pause, every module found in
        /// LOADED or TAKINGSNAPSHOT is reverted to its previous snapshot.
        /// </summary>
        private void bgwRestartThread_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = null;
            UILogProvider.WriteToLog("Restarting System Controller..");
            EngineController.Instance.SystemControllerDiscard(true);
            MessageEventArgs nm = null;
            // A failed initialise always returns its message. A successful one returns its message
            // only if there is one.
            if (EngineController.Instance.SystemControllerInitialise(true, Application.ProductVersion, out nm) == Definitions.ReturnResult.SC_E_FAIL)
            {
                e.Result = nm;
            }
            else
            {
                if (nm != null) e.Result = nm;
            }
            Thread.Sleep(1000);

            foreach (XMLModule m in EngineController.Instance.GetModuleList())
            {
                if (EngineController.Instance.GetModuleStatus(m.ModuleName) == Definitions.Status.S_LOADED
                    || EngineController.Instance.GetModuleStatus(m.ModuleName) == Definitions.Status.S_TAKINGSNAPSHOT)
                {
                    //Revert to previous snapshot
                    EngineController.Instance.RevertSnapshot(m.ModuleName, out nm);
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread. Closes the restart screen, then acts on the result. Code 9990
        /// hides the tray icon, shows the info panel and closes the manager. Code 8001 shows the
        /// message and reruns StartupStage2. Any other message is shown and the manager keeps
        /// running. A null result shows nothing.
        /// </summary>
        private void bgwRestartThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (frmRestart != null) frmRestart.Close();
            if (e.Result != null && e.Result is MessageEventArgs)
            {
                if (((MessageEventArgs)e.Result).ErrorNumber == 9990)
                {
                    notifyIcon1.Visible = false;
                    frmInfoPanel f = new frmInfoPanel();
                    f.ShowDialog();
                    f.Dispose();
                    this.Close();
                }
                else
                {
                    if (((MessageEventArgs)e.Result).ErrorNumber == 8001)
                    {
                        frmWhDialogBox f = new frmWhDialogBox((MessageEventArgs)e.Result);
                        f.ShowDialog(this);
                        f.Dispose();
                        StartupStage2();
                    }
                    else
                    {
                        frmWhDialogBox f = new frmWhDialogBox((MessageEventArgs)e.Result);
                        f.ShowDialog(this);
                        f.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Clearing the field lets a later fatal condition show the dialog again.
        /// </summary>
        private void frmError_Disposed(object sender, EventArgs e)
        {
            frmError = null;
        }
        #endregion

        #region "WINDOW MANAGEMENT"

        /// <summary>
        /// Refused while UISystemController.LockUI is set. Otherwise creates quick launch on first
        /// use and raises it.
        /// </summary>
        public void ShowQuickLaunchForm()
        {
            if (UISystemController.LockUI)
            {
                UILogProvider.WriteToLog("Cannot open form as UI has been locked.");
                return;
            }

            if (frmQuickLaunch == null)
            {
                frmQuickLaunch = new Fenriro.Manager.ControlPanel.frmQuickLaunch();
                frmQuickLaunch.FormClosed += new FormClosedEventHandler(frmQuickLaunch_FormClosed);
                frmQuickLaunch.LaunchBrowserEvent += new EventHandler(frmQuickLaunch_LaunchBrowserEvent);
                frmQuickLaunch.NavigateBrowserEvent += new OnNavigateBrowserEvent(frmQuickLaunch_NavigateBrowserEvent);
                frmQuickLaunch.LaunchControlPanelEvent += new EventHandler(frmQuickLaunch_LaunchControlPanelEvent);
                frmQuickLaunch.Show();
            }

            // Setting TopMost on and then off lifts the window above other applications without
            // leaving it always on top. Every Show method here uses this sequence.
            if (frmQuickLaunch != null) frmQuickLaunch.BringToFront();
            if (frmQuickLaunch != null) frmQuickLaunch.TopMost = true;
            if (frmQuickLaunch != null) frmQuickLaunch.TopMost = false;
        }

        /// <summary>
        /// Opens the browser view, stores the requested module, include and path, then restarts
        /// IntervalTimer. The navigation happens 1.5 s later in tmrInterval2_Tick. Stop followed by
        /// Start resets the delay, so several requests in quick succession navigate once, to the
        /// last target.
        /// </summary>
        private void frmQuickLaunch_NavigateBrowserEvent(object sender, bool Navigate, XMLModule SearchModule, XMLInclude SearchInclude, bool ResetSnapshot, bool LoadActiveSnapshot, string FilePath)
        {
            if (frmControlPanel == null)
            {
                ShowBrowserForm();
            }
            else if (frmControlPanel.Mode == global::Fenriro.Manager.ControlPanel.Mode.Manager)
            {
                frmControlPanel.ToggleBrowser();
            }

            tempXModule = SearchModule;
            tempXInclude = SearchInclude;
            tempPath = FilePath;
            this.IntervalTimer.Stop();
            this.IntervalTimer.Enabled = true;
            this.IntervalTimer.Start();
        }

        /// <summary>
        /// One-shot: the timer stops itself before navigating. If the control panel was closed
        /// during the delay, nothing happens. The navigation passes false and true for its two
        /// flags, whatever the original event carried.
        /// </summary>
        private void tmrInterval2_Tick(object sender, EventArgs e)
        {
            this.IntervalTimer.Stop();
            this.IntervalTimer.Enabled = false;
            if (frmControlPanel != null) frmControlPanel.NavigateBrowser(tempXModule, tempXInclude, false, true, tempPath);
        }

        /// <summary>
        /// Sets the mode before the control panel is built and adds one to the browser-open count
        /// in the usage report. An existing panel is restored if minimized, and toggled only when
        /// it shows the manager, because ToggleBrowser flips between the two views.
        /// </summary>
        public void ShowBrowserForm()
        {
            UISystemController.ControlPanelMode = Fenriro.Manager.ControlPanel.Mode.Browser;
            UsageReportServiceProvider.PushObject.BrowserOpenCount += 1;

            if (frmControlPanel == null)
            {
                frmControlPanel = new frmControlPanel(true);
                frmControlPanel.FormClosed += new FormClosedEventHandler(frmControlPanel_FormClosed);
                frmControlPanel.ShowBrowserEvent += new EventHandler(frmControlPanel_ShowBrowserEvent);
                frmControlPanel.Show(this);
            }
            else
            {
                //If the frmControlPanel is minimized, must be restored.
                if (frmControlPanel.WindowState == System.Windows.Forms.FormWindowState.Minimized) frmControlPanel.WindowState = System.Windows.Forms.FormWindowState.Normal;
                // Make sure we are looking at the browser
                if (frmControlPanel.Mode == Fenriro.Manager.ControlPanel.Mode.Manager) frmControlPanel.ToggleBrowser();
            }

            if (frmControlPanel != null) frmControlPanel.BringToFront();
            if (frmControlPanel != null) frmControlPanel.TopMost = true;
            if (frmControlPanel != null) frmControlPanel.TopMost = false;
        }

        /// <summary>
        /// Only one popup exists at a time. While one is open, a new message just raises that
        /// window and is not displayed.
        /// </summary>
        public void ShowPopupForm(Fenriro.CommArch.LannotoService.MessageObject Message)
        {
            if (this.frmPopup == null)
            {
                frmPopup = new frmPopupMessage();
                frmPopup.DisplayMessage(Message);
                frmPopup.FormClosed += new FormClosedEventHandler(frmPopup_FormClosed);
                if (this.frmControlPanel != null && this.frmControlPanel.Disposing == false) frmPopup.Show(this.frmControlPanel);
                else if (this.frmQuickLaunch != null && this.frmQuickLaunch.Disposing == false) frmPopup.Show(this.frmQuickLaunch);
                else frmPopup.Show();
            }

            if (frmPopup != null) frmPopup.BringToFront();
            if (frmPopup != null) frmPopup.TopMost = true;
            if (frmPopup != null) frmPopup.TopMost = false;
        }

        /// <summary>
        /// Disposes and forgets the popup so the next message creates a new one. GC.Collect
        /// follows, as in every close handler in this form.
        /// </summary>
        private void frmPopup_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (this.frmPopup != null)
                {
                    this.frmPopup.Dispose();
                    this.frmPopup = null;
                }
            }
            catch
            {
            }

            GC.Collect();
        }

        /// <summary>
        /// Same one-window rule as ShowPopupForm: a second image message while one is open is not
        /// displayed.
        /// </summary>
        public void ShowPopupImage(Fenriro.CommArch.LannotoService.MessageObject Message)
        {
            if (this.frmPopupImg == null)
            {
                frmPopupImg = new frmPopupImage();
                frmPopupImg.DisplayMessage(Message);
                frmPopupImg.FormClosed += new FormClosedEventHandler(frmPopupImg_FormClosed);
                if (this.frmControlPanel != null && this.frmControlPanel.Disposing == false) frmPopupImg.Show(this.frmControlPanel);
                else if (this.frmQuickLaunch != null && this.frmQuickLaunch.Disposing == false) frmPopupImg.Show(this.frmQuickLaunch);
                else frmPopupImg.Show();
            }

            if (frmPopupImg != null) frmPopupImg.BringToFront();
            if (frmPopupImg != null) frmPopupImg.TopMost = true;
            if (frmPopupImg != null) frmPopupImg.TopMost = false;
        }

        private void frmPopupImg_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (this.frmPopupImg != null)
                {
                    this.frmPopupImg.Dispose();
                    this.frmPopupImg = null;
                }
            }
            catch
            {
            }

            GC.Collect();
        }

        /// <summary>
        /// Passes Exit and OpenedAfterBuyNowClicked to the license form unchanged. The form is
        /// shown modally, so this call returns only after it closes.
        /// </summary>
        public void ShowLicenseKeyForm(bool Exit, bool OpenedAfterBuyNowClicked)
        {
            if (frmLicKey == null)
            {
                frmLicKey = new frmLicenseKey(Exit, OpenedAfterBuyNowClicked);
                frmLicKey.FormClosed += new FormClosedEventHandler(frmLicKey_FormClosed);
                if (this.frmControlPanel != null && this.frmControlPanel.Disposing == false)
                {
                    if (frmLicKey.ShowDialog(this.frmControlPanel) == System.Windows.Forms.DialogResult.Cancel)
                    {
                    }
                }
                else if (this.frmQuickLaunch != null && this.frmQuickLaunch.Disposing == false)
                {
                    if (frmLicKey.ShowDialog(this.frmQuickLaunch) == System.Windows.Forms.DialogResult.Cancel)
                    {
                    }
                }
                else
                {
                    frmLicKey.ShowDialog(this);
                }
            }

            if (frmLicKey != null) frmLicKey.BringToFront();
            if (frmLicKey != null) frmLicKey.TopMost = true;
            if (frmLicKey != null) frmLicKey.TopMost = false;

        }

        /// <summary>
        /// Runs while the modal license dialog closes, so the field is already cleared by the time
        /// ShowLicenseKeyForm continues.
        /// </summary>
        private void frmLicKey_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (frmLicKey != null)
                {
                    frmLicKey.Dispose();
                    frmLicKey = null;
                }
            }
            catch
            {
            }

            GC.Collect();
        }

        /// <summary>
        /// The owner is the control panel or quick launch when open, and otherwise this hidden
        /// form.
        /// </summary>
        public void ShowStartupForm()
        {
            if (frmStartup == null)
            {
                frmStartup = new frmStartupScreen();
                frmStartup.FormClosed += new FormClosedEventHandler(frmStartup_FormClosed);
                if (this.frmControlPanel != null && this.frmControlPanel.Disposing == false) frmStartup.Show(this.frmControlPanel);
                else if (this.frmQuickLaunch != null && this.frmQuickLaunch.Disposing == false) frmStartup.Show(this.frmQuickLaunch);
                else frmStartup.Show(this);
            }

            if (frmStartup != null) frmStartup.BringToFront();
            if (frmStartup != null) frmStartup.TopMost = true;
            if (frmStartup != null) frmStartup.TopMost = false;
        }

        private void frmStartup_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (frmStartup != null)
                {
                    frmStartup.Dispose();
                    frmStartup = null;
                }
            }
            catch
            {
            }

            GC.Collect();
        }

        /// <summary>
        /// Same pattern as ShowStartupForm, used for the restart screen.
        /// </summary>
        public void ShowRestartForm()
        {
            if (frmRestart == null)
            {
                frmRestart = new frmRestartScreen();
                frmRestart.FormClosed += new FormClosedEventHandler(frmRestart_FormClosed);
                if (this.frmControlPanel != null && this.frmControlPanel.Disposing == false) frmRestart.Show(this.frmControlPanel);
                else if (this.frmQuickLaunch != null && this.frmQuickLaunch.Disposing == false) frmRestart.Show(this.frmQuickLaunch);
                else frmRestart.Show(this);
            }

            if (frmRestart != null) frmRestart.BringToFront();
            if (frmRestart != null) frmRestart.TopMost = true;
            if (frmRestart != null) frmRestart.TopMost = false;
        }

        private void frmRestart_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (frmRestart != null)
                {
                    frmRestart.Dispose();
                    frmRestart = null;
                }
            }
            catch
            {
            }

            GC.Collect();
        }

        /// <summary>
        /// Shows engine errors in one modal dialog. With no dialog open, a new one is shown and
        /// cleared when it returns. If this call arrives while a dialog already exists, inside that
        /// dialog's modal loop, the message is added to it, and the dialog is shown again only if
        /// it had been hidden.
        /// </summary>
        public void ShowErrorForm(MessageEventArgs Message, bool Restart, bool Email, bool DoNotCallHome)
        {
            try
            {
                if (this.frmErr == null)
                {
                    frmErr = new frmWhDialogBox(Message, Restart, Email, DoNotCallHome);
                    if (this.frmControlPanel != null && this.frmControlPanel.Disposing == false) frmErr.ShowDialog(this.frmControlPanel);
                    else if (this.frmQuickLaunch != null && this.frmQuickLaunch.Disposing == false) frmErr.ShowDialog(this.frmQuickLaunch);
                    else frmErr.ShowDialog();
                    // Clearing the field after ShowDialog returns marks that no error dialog is
                    // open, so the next error starts a new one.
                    if (this.frmErr != null) frmErr.Dispose();
                    this.frmErr = null;
                }
                else
                {
                    frmErr.AddMessage(Message, Restart, Email, DoNotCallHome);
                    if (frmErr.Visible == false)
                    {
                        if (this.frmControlPanel != null && this.frmControlPanel.Disposing == false) frmErr.ShowDialog(this.frmControlPanel);
                        else if (this.frmQuickLaunch != null && this.frmQuickLaunch.Disposing == false) frmErr.ShowDialog(this.frmQuickLaunch);
                        else frmErr.ShowDialog();
                        if (this.frmErr != null) frmErr.Dispose();
                        this.frmErr = null;
                    }
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmManager - ShowErrorForm - Cannot Show / Dispose Form");
                UILogProvider.WriteToLog(ex.Message);
            }
        }

        private void frmQuickLaunch_LaunchBrowserEvent(object sender, EventArgs e)
        {
            ShowBrowserForm();
        }

        private void frmQuickLaunch_LaunchControlPanelEvent(object sender, EventArgs e)
        {
            ShowControlPanelForm();
        }

        private void frmQuickLaunch_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (this.frmQuickLaunch != null)
                {
                    this.frmQuickLaunch.Dispose();
                    this.frmQuickLaunch = null;
                }
            }
            catch
            {
            }

            GC.Collect();
        }

        /// <summary>
        /// Mirror of ShowBrowserForm for the manager view: it sets Manager mode, counts manager
        /// opens, and toggles an existing panel only when it shows the browser.
        /// </summary>
        public void ShowControlPanelForm()
        {
            UISystemController.ControlPanelMode = Fenriro.Manager.ControlPanel.Mode.Manager;
            UsageReportServiceProvider.PushObject.ManagerOpenCount += 1;

            if (frmControlPanel == null)
            {
                frmControlPanel = new frmControlPanel();
                frmControlPanel.FormClosed += new FormClosedEventHandler(frmControlPanel_FormClosed);
                frmControlPanel.ShowBrowserEvent += new EventHandler(frmControlPanel_ShowBrowserEvent);
                frmControlPanel.Show(this);
            }
            else
            {
                //If the frmControlPanel is minimized, must be restored.
                if (frmControlPanel.WindowState == System.Windows.Forms.FormWindowState.Minimized) frmControlPanel.WindowState = System.Windows.Forms.FormWindowState.Normal;
                // Make sure we are looking at the manager
                if (frmControlPanel.Mode == global::Fenriro.Manager.ControlPanel.Mode.Browser) frmControlPanel.ToggleBrowser();
            }

            if (frmControlPanel != null) frmControlPanel.BringToFront();
            if (frmControlPanel != null) frmControlPanel.TopMost = true;
            if (frmControlPanel != null) frmControlPanel.TopMost = false;
        }

        private void frmControlPanel_ShowBrowserEvent(object sender, EventArgs e)
        {
            ShowBrowserForm();
        }

        /// <summary>
        /// Calls the panel's DisposeControls before Dispose, then empties the file preview temp
        /// folder. Failures are logged and GC.Collect still runs.
        /// </summary>
        private void frmControlPanel_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                if (this.frmControlPanel != null)
                {
                    this.frmControlPanel.DisposeControls();
                    this.frmControlPanel.Dispose();
                    this.frmControlPanel = null;
                }
                FilePreviewProvider.CleanTempFolder();
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmManager - Cannot Dispose Control Panel Form controls");
                UILogProvider.WriteToLog(ex.Message);
            }

            GC.Collect();
        }
        #endregion

        #region "STARTUP AND STATUS CHECKS"

        /// <summary>
        /// Returns whether the manager may run and reports the evaluation state. A key that
        /// Licensing accepts returns true with EvalMode false. Otherwise LicenseKey2 holds an
        /// encrypted date. The evaluation runs while start &lt;= today &lt; start + 30 days.
        /// Outside that window, the license dialog decides: OK returns true with EvalMode false,
        /// and cancel returns false.
        /// </summary>
        private bool VerifyLicenseKey(bool IsFirstRun, out bool EvalMode, out int DaysLeft)
        {
            DaysLeft = 0;
            EvalMode = false;
            string encryptionKey = "LICENSE_ENCRYPTION_KEY_PLACEHOLDER";
            string verifyMessage = "";
            if (Licensing.VerifyLicenseKey(UISystemController.XMLLicenseKey.LicenseKey, out verifyMessage))
            {
                EvalMode = false;
                return true;
            }
            UILogProvider.WriteToLog("Cannot Verify Licene Key: " + verifyMessage);

            if (IsFirstRun)
            {
                // On a first run, an encrypted STARTEVAL marker is replaced by today's date, so
                // the evaluation begins on that day. The same key string encrypts the marker, the
                // date and the Decrypt call below; changing one of them breaks the match.
                if (UISystemController.XMLLicenseKey.LicenseKey2 == GeneralEncryption.Encrypt("STARTEVAL", encryptionKey))
                {
                    UISystemController.XMLLicenseKey.LicenseKey2 = GeneralEncryption.Encrypt(DateTime.Today.ToString("yyyy-MM-dd"), encryptionKey);
                }
                try
                {
                    // On a first run the license file is saved whether or not the marker was
                    // found. A save failure only warns that the key may be asked for again.
                    string licenseFile = XMLMasterFile.GetMasterPath() + "\\" + Fenriro.Common.Properties.FileNames.Default.LICENSE_DIR + "\\" + Fenriro.Common.Properties.FileNames.Default.LICENSE_FILE;
                    XMLLicenseKey.Serialize(UISystemController.XMLLicenseKey, licenseFile);
                }
                catch (Exception ex)
                {
                    UILogProvider.WriteToLog("frmManager - VerifyLicenseKey - Cannot serialize key.");
                    UILogProvider.WriteToLog(ex.Message);
                    System.Windows.Forms.MessageBox.Show("An error occured while saving your license key to disk.  You may be asked to enter it again the next time " + ProductBrandManager.ProductName + " is started.", "Unable to save your license key");
                }
            }

            DateTime evalStart;
            // Parses the decrypted text as exactly yyyy-MM-dd. For example, if the evaluation
            // started 10 days ago, start + 30 lies 20 days ahead and the start is not in the
            // future, so DaysLeft = 30 - 10 = 20. Inside the window DaysLeft runs from 30 down to
            // 1; on day 30 the window is closed.
            if (DateTime.TryParseExact(GeneralEncryption.Decrypt(UISystemController.XMLLicenseKey.LicenseKey2, encryptionKey), "yyyy-MM-dd", CultureInfo.CurrentCulture, DateTimeStyles.None, out evalStart)
                && evalStart.AddDays(30) > DateTime.Today && evalStart <= DateTime.Today)
            {
                DaysLeft = 30 - DateTime.Today.Subtract(evalStart).Days;
                EvalMode = true;
            }

            // Outside the window, or when LicenseKey2 does not decrypt to a date, the license
            // dialog decides the result, and EvalMode stays false.
            if (!EvalMode)
            {
                bool keyEntered = false;
                frmLicenseKey f = new frmLicenseKey(true, false);
                if (f.ShowDialog(this) == System.Windows.Forms.DialogResult.OK) keyEntered = true;
                f.Dispose();
                return keyEntered;
            }

            EvalMode = true;
            return true;
        }

        /// <summary>
        /// First startup stage, called from Load. It stops on a profile last saved by a newer
        /// manager, then hands off to StartupStage1.
        /// </summary>
        private void Startup()
        {
            //Check to ensure that the product is compatible with the xmlmaster.

            try
            {
                XMLMaster XMLMaster = null;
                Exception e;
                DateTime ts;

                // The master is read only when GetDocument returns false. A
                // CompareTwoClientVersions result of 1 for (this version, the profile's version)
                // shows the message and exits. Any exception here, a null master included, is
                // logged and startup continues.
                if (!XMLMasterFile.GetDocument(ref XMLMaster, false, out ts, out e))
                {
                    if (updateManager.CompareTwoClientVersions(Application.ProductVersion, XMLMaster.ManagerVersion) == 1)
                    {
                        // TopMost keeps the message from opening behind other windows, since its
                        // owner is this invisible form.
                        TopMost = true;
                        System.Windows.Forms.MessageBox.Show(this, "This " + ProductBrandManager.ProductName + " Profile was previously modified by a newer version of " + ProductBrandManager.ProductName + ".  Please visit " + ProductBrandManager.CompanyWebpage + " and download and install the latest version of " + ProductBrandManager.ProductName + ".  " + ProductBrandManager.ProductName + " will now close.", "This " + ProductBrandManager.ProductName + " profile requires " + ProductBrandManager.ProductName + " " + XMLMaster.ManagerVersion + " or newer", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                        Application.Exit();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Cannot check current version: " + ex.Message);
            }

            try
            {
                autoStart = false;
            }
            catch
            {
            }

            StartupStage1();
        }

        /// <summary>
        /// Loads the usage statistics, decides whether to show the startup screen, and starts
        /// bgwStartupThread. The screen is skipped when the profile already names a device ID or a
        /// UNC backup path.
        /// </summary>
        private void StartupStage1()
        {
            UILogProvider.WriteToLog("UI Starting up...");

            notifyIcon1.Icon = ProductBrandManager.NotifyIconIdle;
            UsageReportServiceProvider.DeserializePushObject();
            UsageReportServiceProvider.PushObject.LastStartTime = DateTime.Now;
            bool ShowStartUpPanel = true;
            XMLMaster x = null;
            Exception e;
            DateTime ts;
            if (!XMLMasterFile.GetDocument(ref x, false, out ts, out e))
            {
                if ((x.DeviceID != "" && x.DeviceID != null) || (x.UNCBackupPath != null && x.UNCBackupPath != "")) ShowStartUpPanel = false;
            }

            // Starts the worker only if it is idle. If it is busy, this call does nothing more.
            if (bgwStartupThread.IsBusy == false)
            {
                if (ShowStartUpPanel == true && autoStart == false) ShowStartupForm();
                bgwStartupThread.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on a worker thread: hides folders, initialises the engine and refreshes the drive
        /// list. The result is the engine's message, or null. A failed drive refresh sets
        /// IncompleteDriveList, and StartupStage2 later retries it through bgwRefreshDrives.
        /// </summary>
        private void bgwStartupThread_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = null;
            MessageEventArgs nm = null;
            EngineController.Instance.SetHiddenFolders();

            if (EngineController.Instance.SystemControllerInitialise(true, Application.ProductVersion, out nm) == Definitions.ReturnResult.SC_E_SUCCESS)
            {
                // A message from a successful initialise is kept as the result too. The completion
                // handler acts on any message by its number.
                if (nm != null) e.Result = nm;
                List<LogicalDrive> drives = new List<LogicalDrive>();
                if (EngineController.Instance.RefreshLogicalDrives(ref drives) == Definitions.ReturnResult.SC_E_FAIL)
                {
                    UISystemController.IncompleteDriveList = true;
                    return; // Cannot continue.  Must refresh logical drives to detect all physical media device connected first.
                }
                else
                {
                    UISystemController.IncompleteDriveList = false;
                }
            }
            else
            {
                e.Result = nm;
            }
        }

        /// <summary>
        /// Runs on the UI thread. Closes the startup screen. A null result goes straight to
        /// StartupStage2. Code 9990 closes the manager after the info panel. Code 8001 shows the
        /// message and then continues to StartupStage2. Any other message is shown and the manager
        /// closes.
        /// </summary>
        private void bgwStartupThread_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (frmStartup != null) frmStartup.Close();
            if (e.Result != null && e.Result is MessageEventArgs)
            {
                if (((MessageEventArgs)e.Result).ErrorNumber == 9990)
                {
                    notifyIcon1.Visible = false;
                    frmInfoPanel f = new frmInfoPanel();
                    f.ShowDialog();
                    f.Dispose();
                    this.Close();
                }
                else
                {
                    if (((MessageEventArgs)e.Result).ErrorNumber == 8001)
                    {
                        frmWhDialogBox f = new frmWhDialogBox((MessageEventArgs)e.Result);
                        f.ShowDialog(this);
                        f.Dispose();

                        //after showing the error message, we can continue with startup
                        StartupStage2();
                    }
                    else
                    {
                        frmWhDialogBox f = new frmWhDialogBox((MessageEventArgs)e.Result);
                        f.ShowDialog(this);
                        f.Dispose();
                        this.Close();
                    }
                    return;
                }
            }

            StartupStage2();
        }

        /// <summary>
        /// Last startup stage, on the UI thread once the engine worker is done. It sets the
        /// licensed or evaluation state, then runs first-run work or the normal checks. Unless the
        /// form is closing, it then starts the debug hook, drive refresh, timers, balloons, license
        /// report and launcher watcher. It clears startingup, which enables tray clicks and drive
        /// events.
        /// </summary>
        private void StartupStage2()
        {
            MessageEventArgs nm = null;
            bool EvalMode = false;
            int DaysLeft = 0;
            // False means no valid key and no running evaluation. Every module then loses auto,
            // manual and restore permissions, not saved persistently, and the manager continues as
            // an expired evaluation with DaysLeft 0.
            if (VerifyLicenseKey(EngineController.Instance.IsFirstRun(), out EvalMode, out DaysLeft) == false)
            {
                foreach (XMLModule m in EngineController.Instance.GetModuleList())
                {
                    ScheduleSettings s = new ScheduleSettings();
                    s.AllowAuto = false;
                    s.AllowManual = false;
                    s.AllowRestore = false;
                    s.Persistent = false;
                    s.ModuleName = m.ModuleName;
                    if (EngineController.Instance.UpdatePermissions(s, out nm) == Definitions.ReturnResult.SC_E_FAIL)
                    {
                        System.Windows.Forms.MessageBox.Show(this, "This evaluation version of " + ProductBrandManager.ProductName + " has expired and will now exit.");
                        Application.Exit();
                        break;
                    }
                }

                EvalMode = true;
            }

            if (EvalMode)
            {
                UISystemController.VersionType = VersionType.Evaluation;
                UISystemController.EvaluationDaysLeft = DaysLeft;
                // TestEvaluationTimer starts only in evaluation mode and turns itself off once
                // Licensing.Verified becomes true.
                TestEvaluationTimer.Enabled = true;
            }
            else
            {
                UISystemController.VersionType = VersionType.Licensed;
            }

            // initialized copies the engine's own state at this point. The tray click, launcher
            // and context menu handlers read it later.
            if (EngineController.Instance.IsEngineInitialised())
            {
                initialized = true;

                // First run: records the install time, copies the optional download-source and
                // splash files, then opens the Setup Wizard or leaves it to a balloon.
                if (EngineController.Instance.IsFirstRun())
                {
                    Properties.Settings.Default.InstallTimeStamp = DateTime.Now;
                    Properties.Settings.Default.Save();

                    try
                    {
                        //Copy Download Source
                        string dlsrc = "";
                        // altdlsrc.dat is looked for in the profile folder first and then in the
                        // TEMP folder.
                        string dlsrc1 = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), "altdlsrc.dat");
                        string dlsrc2 = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("temp"), "altdlsrc.dat");
                        if (System.IO.File.Exists(dlsrc1))
                        {
                            UILogProvider.WriteToLog("Using DLSRC A");
                            dlsrc = dlsrc1;
                        }
                        else if (System.IO.File.Exists(dlsrc2))
                        {
                            UILogProvider.WriteToLog("Using DLSRC B");
                            dlsrc = dlsrc2;
                        }
                        if (dlsrc != "" && System.IO.File.Exists(dlsrc))
                        {
                            // Read file and copy to Properties.Settings.Default.DownloadSourceCode

                            System.IO.StreamReader a = System.IO.File.OpenText(dlsrc);
                            // Only the first line is kept, cut to three characters: 'ABCD' is
                            // stored as 'ABC'. An empty file gives a null line, the Length check
                            // throws, and the catch logs it.
                            string b = a.ReadLine();
                            a.Close();
                            a.Dispose();
                            if (b.Length > 3) b = b.Substring(0, 3);

                            Properties.Settings.Default.DownloadSourceCode = b;
                            Properties.Settings.Default.Save();

                            // Also Copy File For Later Use & prepare for backup
                            string dlsrcTargetfolderpath = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), "Identity");
                            string dlsrcTargetfilepath = System.IO.Path.Combine(dlsrcTargetfolderpath, "altdlsrc.dat"); ;

                            // The file is also copied once into the profile's Identity folder. An
                            // existing copy is not overwritten.
                            if (!System.IO.Directory.Exists(dlsrcTargetfolderpath)) Fenriro.Common.WhCopyUtilities.CreateDirectories(dlsrcTargetfolderpath);
                            if (!System.IO.File.Exists(dlsrcTargetfilepath)) System.IO.File.Copy(dlsrc, dlsrcTargetfilepath);
                        }

                    }
                    catch (Exception exxx)
                    {
                        UILogProvider.WriteToLog("frmManager - Startup: Cannot load download source file. EXCEPTION: " + exxx.Message);
                    }

                    try
                    {
                        //Copy the spash screen
                        string datsrcupdate2 = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("temp"), "altscrn.dat");
                        // The splash file is copied from TEMP into the profile folder only when
                        // the profile has none yet. RunSetupWizard shows it from there.
                        string altscrfile1 = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), "altscrn.dat");
                        if (System.IO.File.Exists(datsrcupdate2) && !System.IO.File.Exists(altscrfile1))
                        {
                            System.IO.File.Copy(datsrcupdate2, altscrfile1);
                        }
                    }
                    catch (Exception exx)
                    {
                        UILogProvider.WriteToLog("frmManager - Startup: Cannot load splash screen file. EXCEPTION: " + exx.Message);
                    }
                    if (!autoStart)
                    {
                        // First Run and We Need To Load The Wizard
                        this.LastBalloonTipCode = "NONE";
                        notifyIcon1.ShowBalloonTip(5000, ProductBrandManager.ProductName + " is starting for the first time", "Please create a backup plan using the Setup Wizard.", System.Windows.Forms.ToolTipIcon.Info);
                        // The wizard is modal, so the rest of this method, including clearing
                        // startingup, waits until the wizard closes.
                        RunSetupWizard();
                    }

                }
                else
                {
                    // Later runs, with the backup drive connected: warn if any module has any
                    // permission off, and revert modules left in LOADED to their previous
                    // snapshot.
                    if (EngineController.Instance.IsChosenDriveConnected(out nm))
                    {
                        bool anyPaused = false;
                        List<ScheduleSettings> permissions = EngineController.Instance.GetSchedulePermissions();
                        foreach (ScheduleSettings s in permissions)
                        {
                            // One permission off in any module is enough to count as paused.
                            if (!s.AllowManual || !s.AllowAuto || !s.AllowRestore)
                            {
                                anyPaused = true;
                                break;
                            }
                        }
                        if (anyPaused)
                        {
                            this.LastBalloonTipCode = "NONE";
                            notifyIcon1.ShowBalloonTip(5000, ProductBrandManager.ProductName + " is running", "Certain backups may be skipped as one or more backup folders have been Paused.  You may resume all backups from the Manager.", System.Windows.Forms.ToolTipIcon.Info);
                        }

                        foreach (XMLModule m in EngineController.Instance.GetModuleList())
                        {
                            if (EngineController.Instance.GetModuleStatus(m.ModuleName) == Definitions.Status.S_LOADED)
                            {
                                //Revert to previous snapshot
                                MessageEventArgs e3;
                                EngineController.Instance.RevertSnapshot(m.ModuleName, out e3);
                            }
                        }
                    }
                }
            }
            else
            {
                initialized = false;
            }

            startingup = false;

            // Skipped entirely when FormClosing already ran while the startup worker was busy.
            if (!closing)
            {

                if (initialized)
                {
                    // Debug mode also makes ModuleEnabled skip the first snapshots.
                    if (global::Fenriro.Manager.Debugger.DebugController.IsDebugMode())
                    {
                        global::Fenriro.Manager.Debugger.DebugController.Start();
                    }

                    notifyIcon1.Icon = ProductBrandManager.NotifyIconIdle;
                    // This adds a second subscription to the event already subscribed in the
                    // constructor.
                    EngineController.Instance.ChosenDriveConnected += new DriveEventHandler(Instance_ChosenDriveConnected);

                    if (UISystemController.IncompleteDriveList == true)
                    {
                        // Retries in the background, using RefreshLogicalDrivesNoTimeout, a drive
                        // refresh that failed in the startup worker.
                        if (!bgwRefreshDrives.IsBusy) bgwRefreshDrives.RunWorkerAsync();
                        else UILogProvider.WriteToLog("frmManager - Startup: Drive list is incomplete but cannot be refreshed because thread is busy.");
                    }
                }

                notifyIcon1.Text = StatusManager.GetNotifyIconText();

                // The license menu item is disabled in the designer until this point, so it cannot
                // be used during startup.
                enterYourLicenseKeyToolStripMenuItem.Enabled = true;

                if (Properties.Settings.Default.CheckForUpdates == true)
                {
                    // The first timed update check can run 5 minutes after startup, at the first
                    // tick.
                    CheckForUpdatesTimer.Enabled = true;
                }
                // StatusUpdateTimer ticks every minute and CommQueueTimer every five minutes.
                StatusUpdateTimer.Enabled = true;
                CommQueueTimer.Enabled = true;

                // Evaluation balloons: 1 to 15 days left shows a countdown, '1 day' or 'n days'; 0
                // shows the expired notice. Both are tagged EVALMODE, so a click opens the license
                // form.
                if (EvalMode == true && DaysLeft > 0 && DaysLeft <= 15)
                {
                    this.LastBalloonTipCode = "EVALMODE";
                    this.notifyIcon1.ShowBalloonTip(20 * 1000, ProductBrandManager.ProductName + " Evaluation Version", "You have " + DaysLeft.ToString() + " " + (DaysLeft == 1 ? "day" : "days") + " left for evaluation.  You may click here to enter your License Key.", System.Windows.Forms.ToolTipIcon.Info);
                }
                else if (EvalMode == true && DaysLeft == 0)
                {
                    this.LastBalloonTipCode = "EVALMODE";
                    this.notifyIcon1.ShowBalloonTip(20 * 1000, "This " + ProductBrandManager.ProductName + " Evaluation Version has expired", ProductBrandManager.ProductName + " will continue running in paused mode.  Backup and restore operations have been disabled.  You may click here to enter your License Key.", System.Windows.Forms.ToolTipIcon.Info);
                }

                if (EngineController.Instance.IsFirstRun() && autoStart == true)
                {
                    this.LastBalloonTipCode = "SETUP";
                    notifyIcon1.ShowBalloonTip(20000, ProductBrandManager.ProductName + ": Click here to start protecting your files.", "Click here to create a backup plan using the Setup Wizard and start protecting your files.", System.Windows.Forms.ToolTipIcon.Info);
                }

                // Sends at most once every 7 days; see SubmitLicenseKeyReport.
                SubmitLicenseKeyReport();

                try
                {
                    // Creates Launcher under the profile folder if needed and points fswLauncher
                    // at it. fswLauncher_Created reacts when Launcher.dat appears there.
                    if (!Directory.Exists(System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), "Launcher"))) Directory.CreateDirectory(System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), "Launcher"));
                    // The watcher takes the system's own separators (under Mono a path with '\' raises no events).
                    fswLauncher.Path = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), "Launcher").Replace('\\', System.IO.Path.DirectorySeparatorChar);
                    fswLauncher.EnableRaisingEvents = true;
                }
                catch (Exception exc)
                {
                    UILogProvider.WriteToLog("Cannot initialise launcher: ERROR: " + exc.Message);
                }
            }

            // Stops the busy animation in case StartBusy enabled it during initialisation. From
            // here on, StartBusy and EndBusy control it.
            AnimateTrayIconTimer.Enabled = false;
        }

        /// <summary>
        /// Shows the optional splash screen, then the Setup Wizard. On OK, every module is queued
        /// and started, and ModuleEnabled starts one snapshot per module as each reports enabled. A
        /// reused profile pauses automatic backups and opens the browser for restoring; a new
        /// profile opens the control panel. On cancel, a balloon warns if no drive or no module is
        /// set up.
        /// </summary>
        private void RunSetupWizard()
        {
            if (setupInProgress) return;

            setupInProgress = true;

            string datsrcupdate;
            MessageEventArgs nm = null;
            try
            {
                //Show splash screen if there is one
                datsrcupdate = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), "altscrn.dat");
                if (File.Exists(datsrcupdate))
                {
                    frmSplashScreen f = new frmSplashScreen();
                    // A false return from DisplayMessage skips the splash dialog.
                    if (f.DisplayMessage("Welcome to " + ProductBrandManager.ProductName, datsrcupdate, "Next")) f.ShowDialog(this);
                    f.Dispose();
                }
            }
            catch (Exception exx)
            {
                UILogProvider.WriteToLog("frmManager - Startup: Cannot show splash screen. EXCEPTION: " + exx.Message);
            }

            Fenriro.Manager.SetupWizard.frmSetupWizard f1 = new Fenriro.Manager.SetupWizard.frmSetupWizard();
            if (f1.ShowDialog(this) == DialogResult.OK)
            {
                // The queue is filled before StartModule, so enabled events raised during or after
                // the start find their modules in it. If StartModule fails, the queue keeps every
                // name and no snapshot starts.
                UISystemController.ModuleQueue.Clear();
                foreach (XMLModule m in EngineController.Instance.GetModuleList()) UISystemController.ModuleQueue.Add(m.ModuleName);
                if (EngineController.Instance.StartModule(UISystemController.ModuleQueue, out nm) == Definitions.ReturnResult.SC_E_FAIL)
                {
                    frmWhDialogBox f2 = new frmWhDialogBox(nm);
                    f2.ShowDialog();
                    f2.Dispose();
                }
                else
                {
                    // The success balloon differs for a reused profile, which points the user to
                    // the browser to restore files.
                    if (f1.ReusingXMLMaster == true)
                    {
                        this.LastBalloonTipCode = "NONE";
                        notifyIcon1.ShowBalloonTip(5000, "Your " + ProductBrandManager.ProductName + " Profile has been restored successfully", "You should now restore your files using the " + ProductBrandManager.BrowserName + " Browser...", System.Windows.Forms.ToolTipIcon.Info);
                    }
                    else
                    {
                        this.LastBalloonTipCode = "NONE";
                        notifyIcon1.ShowBalloonTip(5000, ProductBrandManager.ProductName + " Setup completed successfully", "A backup of your files will begin now.  Click on the tray icon for further options...", System.Windows.Forms.ToolTipIcon.Info);
                    }
                }

                // Reused profile: each module keeps manual backups and restores but loses
                // automatic backups, saved persistently. The user resumes them from the manager.
                if (f1.ReusingXMLMaster == true)
                {
                    //Pause automatic backups of all modules

                    UISystemController.ModuleQueue.Clear();
                    bool anyActiveOnNext = false;

                    foreach (XMLModule m in EngineController.Instance.GetModuleList())
                    {
                        ScheduleSettings x = new ScheduleSettings();
                        x.AllowAuto = false;
                        x.AllowManual = true;
                        x.AllowRestore = true;
                        x.ModuleName = m.ModuleName;
                        x.Persistent = true;
                        if (EngineController.Instance.UpdatePermissions(x, out nm) == Definitions.ReturnResult.SC_E_SUCCESS)
                        {
                            anyActiveOnNext = true;
                        }
                    }

                    // The message appears if at least one module's permissions were updated.
                    if (anyActiveOnNext)
                    {
                        System.Windows.Forms.MessageBox.Show(this, "Automatic Backups have been paused to ensure that you are able to restore any necessary files and folders, please restore any necessary folders from the " + ProductBrandManager.BrowserName + " browser and resume the backup folders from the manager.", "Your Backup schedule has been paused", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    ShowBrowserForm();
                }
                else
                {
                    ShowControlPanelForm();
                }
            }
            else
            {
                bool driveChosen = false;
                LogicalDrive chosenDrive = null;
                if (EngineController.Instance.GetChosenDrive(ref chosenDrive, out nm) == Definitions.ReturnResult.SC_E_SUCCESS) driveChosen = true;
                else driveChosen = false;

                // After a cancel, setup counts as unfinished when the chosen drive cannot be read,
                // is null, or there are no modules.
                if (!driveChosen || chosenDrive == null || EngineController.Instance.GetModuleList().Count == 0)
                {
                    this.LastBalloonTipCode = "NONE";
                    notifyIcon1.ShowBalloonTip(5000, ProductBrandManager.ProductName + " Setup Cancelled", "You have not setup " + ProductBrandManager.ProductName + " correctly and your computer is not yet protected.  Click on the tray icon for further options...", System.Windows.Forms.ToolTipIcon.Info);
                }
            }

            f1.Dispose();

            setupInProgress = false;
        }

        /// <summary>
        /// Runs on a worker thread: retries the drive refresh without a timeout and records the
        /// outcome in IncompleteDriveList. There is no completion handler, so only the flag and the
        /// log report the result.
        /// </summary>
        private void bgwRefreshDrives_DoWork(object sender, DoWorkEventArgs e)
        {
            List<LogicalDrive> drives = new List<LogicalDrive>();
            if (EngineController.Instance.RefreshLogicalDrivesNoTimeout(ref drives) == Definitions.ReturnResult.SC_E_FAIL)
            {
                UISystemController.IncompleteDriveList = true;
                UILogProvider.WriteToLog("frmManager - Startup: Drive list is incomplete and cannot be refreshed.");
            }
            else
            {
                UISystemController.IncompleteDriveList = false;
            }
        }

        private void ChosenDriveConnected_ThreadSafe()
        {
            try
            {
                // The drive details from the event are not passed on. ChosenDriveConnected takes
                // no arguments.
                OnChosenDriveConnected del = new OnChosenDriveConnected(ChosenDriveConnected);
                this.BeginInvoke(del);
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>" + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Delays the on-drive backups by 5 seconds through DriveConnectedTimer. Connect events are
        /// ignored during startup and when an evaluation has expired. The timer is one-shot, and
        /// starting a timer that is already running changes nothing, so several connect events
        /// within those 5 s give one backup run.
        /// </summary>
        private void ChosenDriveConnected()
        {
            if (this.startingup == false)
            {
                // Start this after a delay.
                if (UISystemController.VersionType == VersionType.Evaluation && UISystemController.EvaluationDaysLeft == 0)
                {
                    //no need for drive connect events on expired eval
                    UILogProvider.WriteToLog("frmManager - Evaluation Expired - Plug and protect skipped");
                }
                else
                {
                    DriveConnectedTimer.Enabled = true;
                    DriveConnectedTimer.Start();
                }
            }
            else UILogProvider.WriteToLog("frmManager - Chosen Drive Connected Event Ignore - Still starting up");
        }

        /// <summary>
        /// Stops itself first, so each delay leads to a single TakeOnDriveBackups call.
        /// </summary>
        private void DriveConnectedTimer_Tick(object sender, EventArgs e)
        {
            DriveConnectedTimer.Stop();
            DriveConnectedTimer.Enabled = false;

            TakeOnDriveBackups();
        }

        /// <summary>
        /// Acts only when the chosen drive is USB. Modules left in LOADED are reverted first. Then
        /// each module with a timer frequency (disk, daily, weekly or monthly) whose AllowAuto is
        /// not off gets a snapshot. A module with no permission entry counts as not paused. A
        /// failed start shows the engine's message, and the loop goes on to the next module.
        /// </summary>
        private void TakeOnDriveBackups()
        {
            try
            {
                if (EngineController.Instance.IsChosenDriveUSB())
                {
                    //Take snapshot
                    MessageEventArgs nm = null;
                    List<ScheduleSettings> permissions = EngineController.Instance.GetSchedulePermissions();
                    List<string> modules = new List<string>();
                    foreach (XMLModule m in EngineController.Instance.GetModuleList())
                    {
                        if (EngineController.Instance.GetModuleStatus(m.ModuleName) == Definitions.Status.S_LOADED)
                        {
                            //Revert to previous snapshot
                            MessageEventArgs e2;
                            EngineController.Instance.RevertSnapshot(m.ModuleName, out e2);
                        }
                        if ((uint)m.Frequency == (uint)Definitions.Frequencies.timer_disk ||
                            (uint)m.Frequency == (uint)Definitions.Frequencies.timer_daily ||
                            (uint)m.Frequency == (uint)Definitions.Frequencies.timer_weekly ||
                            (uint)m.Frequency == (uint)Definitions.Frequencies.timer_monthly)
                        {
                            bool paused = false;
                            try
                            {
                                foreach (ScheduleSettings s in permissions)
                                {
                                    if (s.ModuleName == m.ModuleName)
                                    {
                                        if (s.AllowAuto == true)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            paused = true;
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception exxx)
                            {
                                UILogProvider.WriteToLog("frmManager - TakeOnDriveBackup - Cannot check if paused.  EXCEPTION: " + exxx.Message);
                            }

                            if (paused == false)
                            {
                                modules.Add(m.ModuleName);
                            }
                        }
                    }

                    if (modules.Count > 0)
                    {
                        int i = 0;
                        foreach (string ModuleName in modules)
                        {
                            i++;
                            // i == modules.Count is true only for the last module; with three
                            // modules the flags are false, false, true.
                            if (EngineController.Instance.StartSnapshot(ModuleName, i == modules.Count, out nm) != Definitions.ReturnResult.SC_E_SUCCESS)
                            {
                                frmWhDialogBox f = new frmWhDialogBox(nm);
                                f.ShowDialog(this);
                                f.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmManager - TakeOnDriveBackups -Unable to start OnDrive backup.");
                UILogProvider.WriteToLog(ex.Message);
            }
        }

        private void Instance_ChosenDriveConnected(object sender, DriveEventArgs e)
        {
            ChosenDriveConnected_ThreadSafe();
        }

        private void notifyIcon1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Left single click only. Before startup ends, or after a failed start, it does nothing.
        /// Once setup is done it opens quick launch. On a first run it opens the wizard and then
        /// submits the license report, which sends only once setup has finished.
        /// </summary>
        private void notifyIcon1_MouseClick(object sender, MouseEventArgs e)
        {
            // Windows reports this click with a count of 0, Mono with 1.
            if (e.Button == System.Windows.Forms.MouseButtons.Left && e.Clicks < 2)
            {
                if (startingup == false && initialized == true && EngineController.Instance.IsFirstRun() == false)
                {
                    ShowQuickLaunchForm();
                }
                else if (startingup == false && initialized == true && EngineController.Instance.IsFirstRun() == true)
                {
                    RunSetupWizard();
                    SubmitLicenseKeyReport();
                }
            }
        }

        private void fenriroManagerToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowControlPanelForm();
        }

        /// <summary>
        /// Asks before closing, with a different warning when a module is busy. Closing runs
        /// FormClosing, which discards the engine.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (EngineController.Instance.IsAnyModuleBusy())
            {
                if (MessageBox.Show(this, ProductBrandManager.ProductName + " is busy performing a backup or a restore operation.  Exiting the application now will cause this operation to be aborted. Are you sure you would like to exit?", ProductBrandManager.ProductName + " is currently performing a Backup / Restore", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No) return;
            }
            else
            {
                if (MessageBox.Show(this, ProductBrandManager.ProductName + " is currently protecting your files.  By exiting the application any changes to your files will not be backed up. Are you sure you would like to exit?", ProductBrandManager.ProductName + " is currently protecting your files", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No) return;
            }

            this.Close();
        }

        private void setupWizardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            RunSetupWizard();
        }

        private void browseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowBrowserForm();
        }

        /// <summary>
        /// Rebuilds the tray menu each time it opens, for one of four states: starting up, failed
        /// start, not set up, or running. Setup Wizard is shown only in the not-set-up state. While
        /// LockUI is set, the menu is cancelled.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (UISystemController.LockUI)
            {
                UILogProvider.WriteToLog("Cannot open context menu as UI has been locked.");
                e.Cancel = true;
            }

            this.btnSetupWizard.Visible = false;

            if (this.startingup == true)
            {
                lblStatus.Text = ProductBrandManager.ProductName + " is starting up... Please wait.";
                this.btnBackupNow.Enabled = false;
                this.btnBrowse.Enabled = false;
                this.btnManage.Enabled = false;
                this.btnOtherSettings.Enabled = false;
                this.btnSetupWizard.Enabled = false;
                this.btnPause.Enabled = false;
                this.btnPause.Visible = true;
                this.btnResume.Visible = false;
            }
            else if (this.initialized == false)
            {
                lblStatus.Text = ProductBrandManager.ProductName + " was unable to startup correctly.";
                this.btnBackupNow.Enabled = false;
                this.btnBrowse.Enabled = false;
                this.btnManage.Enabled = false;
                this.btnOtherSettings.Enabled = false;
                this.btnSetupWizard.Enabled = false;
                this.btnPause.Enabled = false;
                this.btnPause.Visible = true;
                this.btnResume.Visible = false;
            }
            else if (EngineController.Instance.IsFirstRun())
            {
                lblStatus.Text = ProductBrandManager.ProductName + " has not been setup yet";
                this.btnBackupNow.Enabled = false;
                this.btnBrowse.Enabled = false;
                this.btnManage.Enabled = false;
                this.btnOtherSettings.Enabled = true;
                this.btnSetupWizard.Enabled = true;
                this.btnSetupWizard.Visible = true;
                this.btnPause.Enabled = false;
                this.btnPause.Visible = true;
                this.btnResume.Visible = false;
            }
            else
            {
                lblStatus.Text = ProductBrandManager.ProductName + " is protecting your data";
                // Backup Now is greyed out while any module is busy.
                if (EngineController.Instance.IsAnyModuleBusy()) this.btnBackupNow.Enabled = false;
                else this.btnBackupNow.Enabled = true;
                this.btnBrowse.Enabled = true;
                this.btnManage.Enabled = true;
                this.btnOtherSettings.Enabled = true;
                this.btnSetupWizard.Enabled = true;

                //Pause / Resume
                try
                {
                    // A running evaluation or a licensed copy shows Pause or Resume according to
                    // the schedule permissions. An expired evaluation offers only Resume, and
                    // btnResume_Click then explains why it cannot resume.
                    if (UISystemController.EvaluationDaysLeft > 0 || UISystemController.VersionType == VersionType.Licensed)
                    {
                        bool anyPaused = false;
                        List<ScheduleSettings> permissions = EngineController.Instance.GetSchedulePermissions();
                        foreach (ScheduleSettings s in permissions)
                        {
                            if (s.AllowAuto && s.AllowManual && s.AllowRestore)
                            {
                                break;
                            }
                            else
                            {
                                anyPaused = true;
                                break;
                            }
                        }

                        if (anyPaused)
                        {
                            this.btnPause.Visible = false;
                            this.btnPause.Enabled = false;
                            this.btnResume.Visible = true;
                            this.btnResume.Enabled = true;
                        }
                        else
                        {
                            this.btnPause.Visible = true;
                            this.btnPause.Enabled = true;
                            this.btnResume.Visible = false;
                            this.btnResume.Enabled = false;
                        }
                    }
                    else
                    {
                        this.btnPause.Visible = false;
                        this.btnPause.Enabled = false;
                        this.btnResume.Visible = true;
                        this.btnResume.Enabled = true;
                    }

                }
                catch (Exception ex)
                {
                    UILogProvider.WriteToLog("frmManager - error toggling pause / resume button ERROR: " + ex.Message);
                }



            }
        }

        /// <summary>
        /// The item does not check itself on click, so Checked still holds the old state. The
        /// inverse is written to the registry, and the mark is then read back, so it shows what was
        /// actually stored.
        /// </summary>
        private void chkOtherSettings_StartAutomatically_Click(object sender, EventArgs e)
        {
            global::Fenriro.Manager.Common.RegistryTools.SetStartupStatus(!chkOtherSettings_StartAutomatically.Checked);
            chkOtherSettings_StartAutomatically.Checked = global::Fenriro.Manager.Common.RegistryTools.GetStartupStatus();
        }

        /// <summary>
        /// Same toggle pattern, stored in user settings.
        /// </summary>
        private void chkOtherSettings_BackupCompletedNotifications_Click(object sender, EventArgs e)
        {
            global::Fenriro.Manager.Properties.Settings.Default.ShowBackupCompletedToolTip = !chkOtherSettings_BackupCompletedNotifications.Checked;
            Properties.Settings.Default.Save();
            chkOtherSettings_BackupCompletedNotifications.Checked = global::Fenriro.Manager.Properties.Settings.Default.ShowBackupCompletedToolTip;
        }

        /// <summary>
        /// Same toggle pattern. The new value is also copied to
        /// UICommonSystemController.SendErrorUsageReports.
        /// </summary>
        private void callHomeMenuItem_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.SendErrorUsageReports = !this.callHomeMenuItem.Checked;
            Properties.Settings.Default.Save();
            this.callHomeMenuItem.Checked = Properties.Settings.Default.SendErrorUsageReports;
            UICommonSystemController.SendErrorUsageReports = Properties.Settings.Default.SendErrorUsageReports;
        }

        private void automaticallyCheckForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Properties.Settings.Default.CheckForUpdates = !this.automaticallyCheckForUpdatesToolStripMenuItem.Checked;
            Properties.Settings.Default.Save();
            this.automaticallyCheckForUpdatesToolStripMenuItem.Checked = Properties.Settings.Default.CheckForUpdates;
        }

        /// <summary>
        /// Refreshes every check mark from stored state before the submenu opens, so changes made
        /// elsewhere show up. One brand code hides the error-report option.
        /// </summary>
        private void btnOtherSettings_DropDownOpening(object sender, EventArgs e)
        {
            chkOtherSettings_StartAutomatically.Checked = global::Fenriro.Manager.Common.RegistryTools.GetStartupStatus();
            chkOtherSettings_BackupCompletedNotifications.Checked = global::Fenriro.Manager.Properties.Settings.Default.ShowBackupCompletedToolTip;
            callHomeMenuItem.Checked = Properties.Settings.Default.SendErrorUsageReports;
            automaticallyCheckForUpdatesToolStripMenuItem.Checked = Properties.Settings.Default.CheckForUpdates;
            //Hide the error report option for this brand
            if (ProductBrandManager.BrandCode == "LORMEREL") this.callHomeMenuItem.Visible = false;
        }

        /// <summary>
        /// Refused without the chosen drive. Otherwise snapshots every module whose allowed buttons
        /// include backup, flagging the last one. If no module qualifies, the 'all modules
        /// disabled' message is shown.
        /// </summary>
        private void btnBackupNow_Click(object sender, EventArgs e)
        {
            // First Check to see if a drive is connected.. if it is not then display error message
            MessageEventArgs nm = null;
            if (EngineController.Instance.IsChosenDriveConnected(out nm) == false)
            {
                System.Windows.Forms.MessageBox.Show(this, StatusMessages.GetMessageString("QUICKLAUNCH_CANNOTBAK_NODRIVE_MESSAGE"), StatusMessages.GetMessageString("QUICKLAUNCH_CANNOTBAK_NODRIVE_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            List<string> modules = new List<string>();
            foreach (XMLModule m in EngineController.Instance.GetModuleList())
            {
                if (EngineController.Instance.AllowedButtons(m.ModuleName).Contains(Definitions.ModuleButtons.BTN_BACKUP))
                {
                    modules.Add(m.ModuleName);
                }
            }

            if (modules.Count > 0)
            {
                int i = 0;
                foreach (string ModuleName in modules)
                {
                    i++;
                    if (EngineController.Instance.StartSnapshot(ModuleName, i == modules.Count, out nm) != Definitions.ReturnResult.SC_E_SUCCESS)
                    {
                        frmWhDialogBox f = new frmWhDialogBox(nm);
                        f.ShowDialog(this);
                        f.Dispose();
                    }
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(this, StatusMessages.GetMessageString("QUICKLAUNCH_ALLMODULESDISABLED_MESSAGE"), StatusMessages.GetMessageString("QUICKLAUNCH_ALLMODULESDISABLED_TITLE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Moves LastCheckForUpdates to now unless it is already later, so
            // CheckForUpdatesTimer_Tick will not check again within 24 hours. Then runs a check
            // with true.
            if (DateTime.Now > Properties.Settings.Default.LastCheckForUpdates)
            {
                Properties.Settings.Default.LastCheckForUpdates = DateTime.Now;
                Properties.Settings.Default.Save();
            }
            updateManager.CheckForUpdates(true);
        }

        /// <summary>
        /// Load is where startup begins. It reads the screen DPI into UICommonSystemController.DPI,
        /// using 96 if no Graphics can be created, then calls Startup.
        /// </summary>
        private void frmManager_Load(object sender, EventArgs e)
        {
            //get DPI
            try
            {
                // CreateGraphics works even though the form is invisible, because Load runs after
                // its window handle exists.
                using (Graphics g = this.CreateGraphics())
                {
                    UICommonSystemController.DPI = (int)g.DpiX;
                }
            }
            catch
            {
                UICommonSystemController.DPI = 96;
            }

            Startup();
        }

        /// <summary>
        /// The log is closed first, so the steps after it write no log lines. Usage data gets its
        /// end time and is saved.
        /// </summary>
        private void frmManager_FormClosed(object sender, FormClosedEventArgs e)
        {
            UILogProvider.WriteToLog("UI Closing...");
            UILogProvider.CloseLog();
            UsageReportServiceProvider.PushObject.LastEndTime = DateTime.Now;
            UsageReportServiceProvider.SerializePushObject();
            FilePreviewProvider.Close();
            FilePreviewProvider.CleanTempFolder();
        }

        private void frmManager_FormClosing(object sender, FormClosingEventArgs e)
        {
            UILogProvider.WriteToLog("Form Closing...");
            UILogProvider.WriteToLog("Reason = " + e.CloseReason.ToString());
            // The tray icon goes before the program ends: under Mono an icon still shown is taken
            // down by its finalizer after the display link has closed, which fails or hangs. (Mono
            // raises FormClosing, but not FormClosed, on Application.Exit.)
            notifyIcon1.Visible = false;

            // The engine's ProgramClosing flag is set before the discard. closing = true comes
            // last, and StartupStage2 checks it if it has not run yet.
            EngineController.Instance.ProgramClosing = true;

            UILogProvider.WriteToLog("Closing System Controller...");
            EngineController.Instance.SystemControllerDiscard(false);
            closing = true;
        }
        #endregion

        #region "MISC HANDLER CODE"

        private void SubmitLicenseKeyReport()
        {
            try
            {
                if (!EngineController.Instance.IsFirstRun())
                {
                    string ch = "";
                    if (Properties.Settings.Default.SendErrorUsageReports == true) ch = "[CH]";
                    string dls = "";
                    if (Properties.Settings.Default.DownloadSourceCode != "") dls = "[" + Properties.Settings.Default.DownloadSourceCode + "]";
                    // A Compare result of 0 or less means the stamp is at least 7 days old: a
                    // stamp 8 days back sends, 6 days back does not.
                    if (DateTime.Compare(Properties.Settings.Default.LastSuccessfulCommAttempt2, DateTime.Now.AddDays(-7)) <= 0)
                    {
                        if (Properties.Settings.Default.LastSuccessfulCommAttempt2.Year == 1770)
                        {
                            LicenseKeyReportServiceProvider.SendLicenseKeyReportAsync(Properties.Settings.Default.UniqueID, Application.ProductVersion + "[S]" + ch + dls, Licensing.LicenseKey, ProductBrandManager.BrandCode, Properties.Settings.Default.DownloadSourceCode);
                        }
                        else
                        {
                            LicenseKeyReportServiceProvider.SendLicenseKeyReportAsync(Properties.Settings.Default.UniqueID, Application.ProductVersion + ch + dls, Licensing.LicenseKey, ProductBrandManager.BrandCode, Properties.Settings.Default.DownloadSourceCode);
                        }                        
                        // The stamp is set once the asynchronous send has been issued, whatever
                        // its outcome.
                        Properties.Settings.Default.LastSuccessfulCommAttempt2 = DateTime.Now;
                        Properties.Settings.Default.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmManager - License Key Repory - Cannot Push Object.");
                UILogProvider.WriteToLog(ex.Message);
            }
        }

        private void CallHome()
        {
            try
            {
                if (Properties.Settings.Default.SendErrorUsageReports == true)
                {
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmManager - PushObject - Cannot Push Object.");
                UILogProvider.WriteToLog(ex.Message);
            }
        }

        #endregion

        private void enterYourLicenseKeyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowLicenseKeyForm(false, true);
        }

        private void notifyIcon1_BalloonTipClosed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Acts on the tag of the last balloon shown, then clears the tag, so a second click does
        /// nothing. NONE, BACKUPREMINDER and unknown tags do nothing. RUNNING turns off the
        /// still-running balloon setting. COMPLETED asks before turning off completed balloons.
        /// EVALMODE opens the license form. SETUP runs the wizard. LINK opens the stored link.
        /// </summary>
        private void notifyIcon1_BalloonTipClicked(object sender, EventArgs e)
        {
            switch (this.LastBalloonTipCode)
            {
                case "RUNNING":
                    global::Fenriro.Manager.Properties.Settings.Default.ShowStillRunningToolTip = false;
                    global::Fenriro.Manager.Properties.Settings.Default.Save();
                    break;
                case "COMPLETED":
                    if (System.Windows.Forms.MessageBox.Show(this, "Are you sure you would like to stop receiving notifications each time a backup is completed successfully?", "Disable Backup Notification", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                    {
                        global::Fenriro.Manager.Properties.Settings.Default.ShowBackupCompletedToolTip = false;
                        global::Fenriro.Manager.Properties.Settings.Default.Save();
                        this.chkOtherSettings_BackupCompletedNotifications.Checked = global::Fenriro.Manager.Properties.Settings.Default.ShowBackupCompletedToolTip;
                    }
                    break;
                case "EVALMODE":
                    ShowLicenseKeyForm(false, true);
                    break;
                case "SETUP":
                    RunSetupWizard();
                    break;
                case "LINK":
                    try
                    {
                        if (this.LastBalloonTipLink != "")
                        {
                            // Process.Start runs only for links that begin with the brand's
                            // allowed prefix. Other links are dropped without a log line.
                            if (LastBalloonTipLink.StartsWith(ProductBrandManager.AllowedDomainsPrefix))
                            {
                                Process.Start(this.LastBalloonTipLink);
                            }
                        }
                    }
                    catch
                    {
                        UILogProvider.WriteToLog("Unable to load the link: " + this.LastBalloonTipLink);
                    }
                    break;
            }

            this.LastBalloonTipCode = "";
        }

        private void Instance_EndBusy(object sender, EventArgs e)
        {
            EndBusy_ThreadSafe();
        }

        private void Instance_StartBusy(object sender, EventArgs e)
        {
            StartBusy_ThreadSafe();
        }

        private void Instance_ChangeCheckStarted(object sender, string ModuleName)
        {
            StartCheck_ThreadSafe();
        }

        private void Instance_ChangeCheckFinished(object sender, string ModuleName)
        {
            EndCheck_ThreadSafe();
        }

        private void StartCheck_ThreadSafe()
        {
            try
            {
                OnStartCheck del = new OnStartCheck(StartCheck);
                this.BeginInvoke(del);
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>" + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        private void EndCheck_ThreadSafe()
        {
            try
            {
                OnEndCheck del = new OnEndCheck(EndCheck);
                this.BeginInvoke(del);
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>" + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// True between ChangeCheckStarted and ChangeCheckFinished. While it is set, the busy
        /// animation pauses on the idle icon.
        /// </summary>
        private bool doingCheck = false;
        private void StartCheck()
        {
            doingCheck = true;
        }

        private void EndCheck()
        {
            doingCheck = false;
        }

        private void StartBusy_ThreadSafe()
        {
            try
            {
                OnStartBusy del = new OnStartBusy(StartBusy);
                this.BeginInvoke(del);
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>" + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// StartBusy turns the tray animation on; EndBusy turns it off and chooses the resting
        /// icon.
        /// </summary>
        private void StartBusy()
        {
            this.AnimateTrayIconTimer.Enabled = true;
        }

        private void EndBusy_ThreadSafe()
        {
            try
            {
                OnEndBusy del = new OnEndBusy(EndBusy);
                this.BeginInvoke(del);
            }
            catch (Exception ex)
            {
                Console.WriteLine(">>>>>>>" + System.Reflection.MethodBase.GetCurrentMethod().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Stops the animation first, so no later tick overwrites the chosen icon. Picks the error
        /// icon if any module has a message with an error icon, and the idle icon otherwise, then
        /// refreshes the tooltip. animationCounter is not reset, so the next animation resumes from
        /// the frame where this one stopped.
        /// </summary>
        private void EndBusy()
        {
            try
            {
                this.AnimateTrayIconTimer.Enabled = false;

                //Check for error icons in the modules

                bool anyErrors = false;
                List<XMLModule> modules = EngineController.Instance.GetModuleList();
                foreach (XMLModule m in modules)
                {
                    if (EngineController.Instance.GetNumberOfMessagesWithErrorIcon(m.ModuleName) > 0)
                    {
                        anyErrors = true;
                        break;
                    }
                }

                if (anyErrors)
                {
                    notifyIcon1.Icon = ProductBrandManager.NotifyIconError;
                }
                else
                {
                    notifyIcon1.Icon = ProductBrandManager.NotifyIconIdle;
                }

                notifyIcon1.Text = StatusManager.GetNotifyIconText();
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Error handling EndBusy Event - " + ex.Message);
            }
        }

        private int animationCounter = 0;
        /// <summary>
        /// Runs every 150 ms. During a change check it shows the idle icon and holds the frame
        /// index. Otherwise it shows the next frame and wraps the index to 0 after the eighth. With
        /// an empty list nothing changes.
        /// </summary>
        private void AnimateTrayIconTimer_Tick(object sender, EventArgs e)
        {
            if (doingCheck && iconList.Count > 0)
            {
                notifyIcon1.Icon = ProductBrandManager.NotifyIconIdle;
                return;
            }
            else if (animationCounter >= 0 && animationCounter < iconList.Count)
            {
                notifyIcon1.Icon = iconList[animationCounter];
                animationCounter++;
            }
            if (animationCounter >= iconList.Count) animationCounter = 0;
        }

        /// <summary>
        /// Every 4 hours: runs the license report, which itself waits 7 days between sends, and
        /// then CallHome.
        /// </summary>
        private void ServiceTimer_Tick(object sender, EventArgs e)
        {
            this.SubmitLicenseKeyReport();
            this.CallHome();
        }

        /// <summary>
        /// Every hour, asks the message service for messages, passing the version, the verification
        /// state and the download source code.
        /// </summary>
        private void MessageCheckTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                MessagingServiceProvider.GetMessages(Application.ProductVersion, Licensing.Verified, Properties.Settings.Default.DownloadSourceCode);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Error checking for messages - " + ex.Message);
            }
        }

        /// <summary>
        /// Runs every 5 minutes until a tick finds no module busy. That tick turns the timer off,
        /// and the check runs only if 24 hours have passed since the last one, so there is at most
        /// one timed check per session.
        /// </summary>
        private void CheckForUpdatesTimer_Tick(object sender, EventArgs e)
        {
            if (!EngineController.Instance.IsAnyModuleBusy()) //if not running - Call the Update Call
            {
                CheckForUpdatesTimer.Enabled = false;
                if (DateTime.Now.Subtract(Properties.Settings.Default.LastCheckForUpdates).TotalHours >= 24)
                {
                    Properties.Settings.Default.LastCheckForUpdates = DateTime.Now;
                    Properties.Settings.Default.Save();
                    updateManager.CheckForUpdates(false);
                }
            }
        }

        /// <summary>
        /// Every minute: polls the engine status only when neither the control panel nor quick
        /// launch is open, and refreshes the tooltip every time.
        /// </summary>
        private void StatusUpdateTimer_Tick(object sender, EventArgs e)
        {
            if (this.frmQuickLaunch == null && this.frmControlPanel == null)
            {
                EngineController.Instance.PollStatus();
            }
            notifyIcon1.Text = StatusManager.GetNotifyIconText();
        }

        /// <summary>
        /// Hourly while unlicensed; turns itself off once Licensing.Verified is true. The file
        /// counts of all entries are added up for the panel. Tiers by days left: 25 or more shows
        /// nothing; 5 to 24 shows a panel at most every 24 hours; 1 to 4 at most every 6 hours; 0
        /// or less shows the expired panel at most every 6 hours.
        /// </summary>
        private void TestEvaluationTimer_Tick(object sender, EventArgs e)
        {
            if (!Licensing.Verified)
            {
                try
                {
                    long numWord = 0;
                    long numPowerPoint = 0; long numExcel = 0; long numPictures = 0; long numMusic = 0; long numTotal = 0;

                    try
                    {
                        XMLFileCountsCollection FileCountsCollection = new XMLFileCountsCollection();
                        if (XMLFileCountsFile.GetDocument(out FileCountsCollection) == Definitions.ReturnResult.SC_E_SUCCESS)
                        {
                            foreach (XMLFileCounts FileCounts in FileCountsCollection.Collection)
                            {
                                numWord += FileCounts.WordCount;
                                numPowerPoint += FileCounts.PowerPointCount;
                                numExcel += FileCounts.ExcelCount;
                                numPictures += FileCounts.PictureCount;
                                numMusic += FileCounts.MusicCount;
                                numTotal += FileCounts.AllFilesCount;
                            }
                        }
                    }
                    catch (Exception exxx)
                    {
                        UILogProvider.WriteToLog("frmManager - TestEvaluationTimer_Tick - Cannot load file counts - EXCEPTION: " + exxx.Message);
                    }

                    if (UISystemController.EvaluationDaysLeft < 25)
                    {
                        if ((UISystemController.EvaluationDaysLeft > 4 && UISystemController.EvaluationDaysLeft < 25))
                        {
                            //We will show the full notifciation panel only if at least 24 hours have elapsed since the last one was displayed.
                            if (this.lastEvalBallonTimeStamp == null || (lastEvalBallonTimeStamp != null && DateTime.Now.Subtract(lastEvalBallonTimeStamp.Value).TotalHours >= 24.0))
                            {
                                // In the two running-evaluation tiers the panel needs a non-zero
                                // total file count. The stamp below is updated anyway, so the wait
                                // restarts even when nothing was shown.
                                if (numTotal > 0)
                                {
                                    try
                                    {
                                        frmNotificationPanel x = new frmNotificationPanel(UISystemController.EvaluationDaysLeft, false, numTotal, numWord, numPowerPoint, numExcel, numPictures, numMusic);
                                        x.BuyNowButtonClicked += new EventHandler(frm_BuyNowButtonClicked);
                                        x.Show();
                                    }
                                    catch (Exception exx)
                                    {
                                        UILogProvider.WriteToLog("Cannot show eval popup: " + exx.Message);
                                    }
                                }
                                lastEvalBallonTimeStamp = DateTime.Now;
                            }
                        }
                        else if (UISystemController.EvaluationDaysLeft > 0 && UISystemController.EvaluationDaysLeft <= 4)
                        {
                            //We will show the full notifciation panel only if at least 6 hours have elapsed since the last one was displayed.
                            if (this.lastEvalBallonTimeStamp == null || (lastEvalBallonTimeStamp != null && DateTime.Now.Subtract(lastEvalBallonTimeStamp.Value).TotalHours >= 6.0))
                            {
                                if (numTotal > 0)
                                {
                                    try
                                    {
                                        frmNotificationPanel x = new frmNotificationPanel(UISystemController.EvaluationDaysLeft, false, numTotal, numWord, numPowerPoint, numExcel, numPictures, numMusic);
                                        x.BuyNowButtonClicked += new EventHandler(frm_BuyNowButtonClicked);
                                        x.Show();
                                    }
                                    catch (Exception exx)
                                    {
                                        UILogProvider.WriteToLog("Cannot show eval popup: " + exx.Message);
                                    }
                                }
                                lastEvalBallonTimeStamp = DateTime.Now;
                            }
                        }
                        else
                        {
                            //We will show the full notifciation panel only if at least 6 hours have elapsed since the last one was displayed.
                            if (this.lastEvalBallonTimeStamp == null || (lastEvalBallonTimeStamp != null && DateTime.Now.Subtract(lastEvalBallonTimeStamp.Value).TotalHours >= 6.0))
                            {
                                try
                                {
                                    // The expired tier passes true and shows the panel even when
                                    // no files were counted.
                                    frmNotificationPanel x = new frmNotificationPanel(UISystemController.EvaluationDaysLeft, true, numTotal, numWord, numPowerPoint, numExcel, numPictures, numMusic);
                                    x.BuyNowButtonClicked += new EventHandler(frm_BuyNowButtonClicked);
                                    x.Show();
                                }
                                catch (Exception exx)
                                {
                                    UILogProvider.WriteToLog("Cannot show eval popup: " + exx.Message);
                                }
                                lastEvalBallonTimeStamp = DateTime.Now;
                            }
                        }
                    }


                }
                catch (Exception ex)
                {
                    UILogProvider.WriteToLog("frmManager - TestEvaluationTimer_Tick - Cannot show eval dialog - EXCEPTION: " + ex.Message);
                }
            }
            else
            {
                TestEvaluationTimer.Enabled = false;
            }
        }

        /// <summary>
        /// Buy Now in the notification panel opens the license form as if chosen from the menu.
        /// </summary>
        private void frm_BuyNowButtonClicked(object sender, EventArgs e)
        {
            ShowLicenseKeyForm(false, true);
        }

        /// <summary>
        /// Every 5 minutes, resends the oldest queued error report, one per tick; three queued
        /// reports take 15 minutes. The entry leaves the queue before it is sent and is resent with
        /// false.
        /// </summary>
        private void CommQueueTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (Fenriro.CommArch.ErrorReportServiceProvider.ErrorQueue.Count > 0)
                {
                    Fenriro.CommArch.LannotoService.ErrorObject s = Fenriro.CommArch.ErrorReportServiceProvider.ErrorQueue[0];
                    Fenriro.CommArch.ErrorReportServiceProvider.ErrorQueue.RemoveAt(0);
                    Fenriro.CommArch.ErrorReportServiceProvider.SendErrorObjectAsync(s, false, ProductBrandManager.BrandCode, Properties.Settings.Default.DownloadSourceCode);
                    UILogProvider.WriteToLog("Resending Error Report");
                }
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmManager - CommQueueTimer_Tick - Cannot Resend Error Object.");
                UILogProvider.WriteToLog(ex.Message);
            }
        }

        private void BackupReminderTimer_Tick(object sender, EventArgs e)
        {
            // First runs 15 minutes after launch, then hands off to the daily
            // BackupReminderTimer2. Both remind only if 72 hours have passed since the last
            // reminder and StatusManager reports a backup due. The stamp is saved only when a
            // reminder is shown.
            BackupReminderTimer.Enabled = false;
            BackupReminderTimer2.Enabled = true;

            if (DateTime.Now.Subtract(Properties.Settings.Default.LastBackupOverdueReminder).TotalHours >= 72.0)
            {
                if (StatusManager.ShowBackupReminder())
                {
                    this.LastBalloonTipCode = "BACKUPREMINDER";
                    notifyIcon1.ShowBalloonTip(20000, "The backup for one or more folders is overdue.", ProductBrandManager.ProductName + " has detected that one or more folders scheduled for backup is overdue.  Please ensure that your backup drive is connected and perform a manual backup.", System.Windows.Forms.ToolTipIcon.Info);
                    Properties.Settings.Default.LastBackupOverdueReminder = DateTime.Now;
                    Properties.Settings.Default.Save();
                }
            }
        }

        private void BackupReminderTimer2_Tick(object sender, EventArgs e)
        {
            BackupReminderTimer.Enabled = false;

            if (DateTime.Now.Subtract(Properties.Settings.Default.LastBackupOverdueReminder).TotalHours >= 72.0)
            {
                if (StatusManager.ShowBackupReminder())
                {
                    this.LastBalloonTipCode = "BACKUPREMINDER";
                    notifyIcon1.ShowBalloonTip(20000, "The backup for one or more folders is overdue.", ProductBrandManager.ProductName + " has detected that one or more folders scheduled for backup is overdue.  Please ensure that your backup drive is connected and perform a manual backup.", System.Windows.Forms.ToolTipIcon.Info);
                    Properties.Settings.Default.LastBackupOverdueReminder = DateTime.Now;
                    Properties.Settings.Default.Save();
                }
            }
        }

        /// <summary>
        /// Pauses automatic backups. For each named module, its current manual and restore
        /// permissions are kept and AllowAuto is turned off, saved persistently. A module with no
        /// permission entry keeps the all-true defaults for those two. Refused while any module is
        /// busy. Afterwards, FireBackupScheduleChangedEvent announces the change.
        /// </summary>
        private void btnPause_Click(object sender, EventArgs e)
        {
            try
            {
                if (EngineController.Instance.IsAnyModuleBusy())
                {
                    System.Windows.Forms.MessageBox.Show(this, "Please wait for " + ProductBrandManager.ProductName + " to finish the current operation before pausing the backup schedule.");
                    return;
                }

                foreach (XMLModule x in EngineController.Instance.GetModuleList())
                {
                    string ModuleName = x.ModuleName;
                    if (ModuleName != "")
                    {
                        MessageEventArgs nm = null;
                        ScheduleSettings s = new ScheduleSettings();
                        s.AllowAuto = true;
                        s.AllowManual = true;
                        s.AllowRestore = true;
                        s.ModuleName = ModuleName;
                        s.Persistent = false;

                        List<ScheduleSettings> p = EngineController.Instance.GetSchedulePermissions();
                        foreach (ScheduleSettings n in p)
                        {
                            if (n.ModuleName == ModuleName)
                            {
                                s = n;
                                break;
                            }
                        }

                        ScheduleSettings f = new ScheduleSettings();
                        f.AllowAuto = false;
                        f.AllowManual = s.AllowManual;
                        f.AllowRestore = s.AllowRestore;
                        f.ModuleName = ModuleName;
                        f.Persistent = true;
                        if (EngineController.Instance.UpdatePermissions(f, out nm) == Definitions.ReturnResult.SC_E_FAIL)
                        {
                            frmWhDialogBox f2 = new frmWhDialogBox(nm);
                            f2.ShowDialog(this);
                            f2.Dispose();
                        }
                    }
                }
                UISystemController.FireBackupScheduleChangedEvent();
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmManager - error pausing modules ERROR: " + ex.Message);
            }
        }

        /// <summary>
        /// Turns all three permissions on for every named module, saved persistently. Refused while
        /// a module is busy, or when the evaluation has expired with EvaluationDaysLeft below 1.
        /// </summary>
        private void btnResume_Click(object sender, EventArgs e)
        {
            try
            {
                if (EngineController.Instance.IsAnyModuleBusy())
                {
                    System.Windows.Forms.MessageBox.Show(this, "Please wait for " + ProductBrandManager.ProductName + " to finish the current operation before pausing the backup schedule.");
                    return;
                }

                if (UISystemController.EvaluationDaysLeft < 1 && UISystemController.VersionType == VersionType.Evaluation)
                {
                    System.Windows.Forms.MessageBox.Show(this, "Your evaluation period has expired and your backup schedule has been paused until you purchase a license key", "Unable to resume backup schedule", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                foreach (XMLModule x in EngineController.Instance.GetModuleList())
                {
                    string ModuleName = x.ModuleName;
                    if (ModuleName != "")
                    {
                        MessageEventArgs nm = null;
                        ScheduleSettings s = new ScheduleSettings();
                        s.AllowAuto = true;
                        s.AllowManual = true;
                        s.AllowRestore = true;
                        s.ModuleName = ModuleName;
                        s.Persistent = false;

                        List<ScheduleSettings> p = EngineController.Instance.GetSchedulePermissions();
                        foreach (ScheduleSettings n in p)
                        {
                            if (n.ModuleName == ModuleName)
                            {
                                s = n;
                                break;
                            }
                        }

                        ScheduleSettings f = new ScheduleSettings();
                        f.AllowAuto = true;
                        f.AllowManual = true;
                        f.AllowRestore = true;
                        f.ModuleName = ModuleName;
                        f.Persistent = true;
                        if (EngineController.Instance.UpdatePermissions(f, out nm) == Definitions.ReturnResult.SC_E_FAIL)
                        {
                            frmWhDialogBox f2 = new frmWhDialogBox(nm);
                            f2.ShowDialog(this);
                            f2.Dispose();
                        }
                    }

                }

                UISystemController.FireBackupScheduleChangedEvent();
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("frmManager - error resuming modules ERROR: " + ex.Message);
            }

        }

        /// <summary>
        /// After confirmation, discards the engine and deletes the profile. That covers the master
        /// file with its .bak, .xmb and .xmb.bak copies, both config archive folders, the .bin file
        /// and the data folder. Each deletion has its own try, so one failure does not stop the
        /// rest. Then the instance lock is released and the application restarts.
        /// </summary>
        private void startFromScratchToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show(this, "By running the setup wizard again your current backup profile will be discarded and a new one will be created.  The old backup profile will remain stored on your backup drive to allow you to restore it in the future.", "Are you sure you would like to discard this backup profile?", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
            {
                return;
            }
            EngineController.Instance.SystemControllerDiscard(false);
            UILogProvider.WriteToLog("DISCARDING CURRENT PROFILE AND RESTARTING");
            string f = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), ProductBrandManager.XML_MASTER);
            try
            {
                System.IO.File.Delete(f);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Start from scratch: cannot delete file: " + ex.Message);
            }
            try
            {
                System.IO.File.Delete(f + ".bak");
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Start from scratch: cannot delete file: " + ex.Message);
            }

            try
            {
                System.IO.File.Delete(f + ".xmb");
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Start from scratch: cannot delete file: " + ex.Message);
            }
            try
            {
                System.IO.File.Delete(f + ".xmb.bak");
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Start from scratch: cannot delete file: " + ex.Message);
            }

            try
            {
                System.IO.Directory.Delete(System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), "ConfigArchive"), true);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Start from scratch: cannot delete directory: " + ex.Message);
            }
            try
            {
                System.IO.Directory.Delete(System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), "ConfigArchive_copy"), true);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Start from scratch: cannot delete directory: " + ex.Message);
            }
            try
            {
                // Replace changes every '.xml' in the full path: 'profile.xml' becomes
                // 'profile.bin', but a folder name containing '.xml' would change too.
                string b = f.Replace(".xml", ".bin");
                System.IO.File.Delete(b);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Start from scratch: cannot delete file: " + ex.Message);
            }
            try
            {
                string n = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), Fenriro.Common.Properties.FileNames.Default.DATA_DIR);
                System.IO.Directory.Delete(n, true);
            }
            catch (Exception ex)
            {
                UILogProvider.WriteToLog("Start from scratch: cannot delete snapshotdata: " + ex.Message);
            }
            // The lock is released before Restart starts the new process.
            Program.ReleaseInstanceLock();
            Application.Restart();
        }

        /// <summary>
        /// Runs on the UI thread, because the watcher's SynchronizingObject is this form. The
        /// trigger file is deleted first, so the next one can be created again. Then the wizard or
        /// the browser opens, but only after startup, outside setup, and with an initialised
        /// engine.
        /// </summary>
        private void fswLauncher_Created(object sender, FileSystemEventArgs e)
        {
            if (e.Name == "Launcher.dat")
            {
                try
                {
                    string launcherFile = System.IO.Path.Combine(XMLMasterFile.GetMasterPath(), "Launcher\\Launcher.dat");
                    if (System.IO.File.Exists(launcherFile)) System.IO.File.Delete(launcherFile);
                }
                catch (Exception ex)
                {
                    UILogProvider.WriteToLog("Cannot delete Launcher.dat File. ERROR: " + ex.Message);
                }

                if (!startingup && !setupInProgress && initialized)
                {
                    if (EngineController.Instance.IsFirstRun()) RunSetupWizard();
                    else ShowBrowserForm();
                }
            }
        }

        #region "Windows Form Designer generated code"

        /// <summary>
        /// components owns the tray icon, the context menu and the timers, so disposing it releases
        /// them together.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem btnManage;
        private System.Windows.Forms.ToolStripMenuItem btnBrowse;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem btnOtherSettings;
        private System.Windows.Forms.ToolStripMenuItem chkOtherSettings_StartAutomatically;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem btnExit;
        private System.Windows.Forms.ToolStripMenuItem btnSetupWizard;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ToolStripMenuItem lblStatus;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem checkForUpdatesToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem chkOtherSettings_BackupCompletedNotifications;
        private System.Windows.Forms.Timer ServiceTimer;
        private System.Windows.Forms.Timer MessageCheckTimer;
        private System.Windows.Forms.ToolStripMenuItem enterYourLicenseKeyToolStripMenuItem;
        private System.Windows.Forms.Timer IntervalTimer;
        private System.Windows.Forms.Timer DriveConnectedTimer;
        private System.Windows.Forms.Timer AnimateTrayIconTimer;
        private System.Windows.Forms.Timer CheckForUpdatesTimer;
        private System.Windows.Forms.Timer StatusUpdateTimer;
        private System.Windows.Forms.ToolStripMenuItem btnBackupNow;
        private System.Windows.Forms.Timer TestEvaluationTimer;
        private System.ComponentModel.BackgroundWorker bgwStartupThread;
        private System.ComponentModel.BackgroundWorker bgwRestartThread;
        private System.ComponentModel.BackgroundWorker bgwRefreshDrives;
        private System.Windows.Forms.ToolStripMenuItem callHomeMenuItem;
        private System.Windows.Forms.Timer CommQueueTimer;
        private System.Windows.Forms.ToolStripMenuItem automaticallyCheckForUpdatesToolStripMenuItem;
        private System.Windows.Forms.Timer BackupReminderTimer;
        private System.Windows.Forms.Timer BackupReminderTimer2;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem4;
        private System.Windows.Forms.ToolStripMenuItem btnPause;
        private System.Windows.Forms.ToolStripMenuItem btnResume;
        private System.Windows.Forms.ToolStripSeparator divStartFromScratch;
        private System.Windows.Forms.ToolStripMenuItem startFromScratchToolStripMenuItem;
        private System.IO.FileSystemWatcher fswLauncher;

        /// <summary>
        /// Disposing components removes the tray icon and stops the timers along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the designer layout. The form is made invisible with opacity 0, minimized, no
        /// taskbar entry and no control box. Timer intervals in milliseconds are: service 4 h,
        /// messages 1 h, navigation 1.5 s, drive 5 s, animation 150 ms, updates 5 min, status 1
        /// min, evaluation 1 h, error queue 5 min, reminders 15 min and then 24 h. Only
        /// ServiceTimer, MessageCheckTimer and BackupReminderTimer start enabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmManager));
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.lblStatus = new System.Windows.Forms.ToolStripMenuItem();
            this.btnSetupWizard = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnBackupNow = new System.Windows.Forms.ToolStripMenuItem();
            this.btnBrowse = new System.Windows.Forms.ToolStripMenuItem();
            this.btnManage = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPause = new System.Windows.Forms.ToolStripMenuItem();
            this.btnResume = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.enterYourLicenseKeyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.checkForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.btnOtherSettings = new System.Windows.Forms.ToolStripMenuItem();
            this.chkOtherSettings_StartAutomatically = new System.Windows.Forms.ToolStripMenuItem();
            this.chkOtherSettings_BackupCompletedNotifications = new System.Windows.Forms.ToolStripMenuItem();
            this.callHomeMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.automaticallyCheckForUpdatesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.divStartFromScratch = new System.Windows.Forms.ToolStripSeparator();
            this.startFromScratchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnExit = new System.Windows.Forms.ToolStripMenuItem();
            this.ServiceTimer = new System.Windows.Forms.Timer(this.components);
            this.MessageCheckTimer = new System.Windows.Forms.Timer(this.components);
            this.IntervalTimer = new System.Windows.Forms.Timer(this.components);
            this.DriveConnectedTimer = new System.Windows.Forms.Timer(this.components);
            this.AnimateTrayIconTimer = new System.Windows.Forms.Timer(this.components);
            this.CheckForUpdatesTimer = new System.Windows.Forms.Timer(this.components);
            this.StatusUpdateTimer = new System.Windows.Forms.Timer(this.components);
            this.TestEvaluationTimer = new System.Windows.Forms.Timer(this.components);
            this.bgwStartupThread = new System.ComponentModel.BackgroundWorker();
            this.bgwRestartThread = new System.ComponentModel.BackgroundWorker();
            this.bgwRefreshDrives = new System.ComponentModel.BackgroundWorker();
            this.CommQueueTimer = new System.Windows.Forms.Timer(this.components);
            this.BackupReminderTimer = new System.Windows.Forms.Timer(this.components);
            this.BackupReminderTimer2 = new System.Windows.Forms.Timer(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.fswLauncher = new System.IO.FileSystemWatcher();
            this.contextMenuStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fswLauncher)).BeginInit();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Font = new System.Drawing.Font("Tahoma", 10F);
            this.label2.ForeColor = System.Drawing.Color.AliceBlue;
            this.label2.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label2.Location = new System.Drawing.Point(575, 32);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(55, 17);
            this.label2.TabIndex = 1;
            this.label2.Text = "first run";
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Font = new System.Drawing.Font("Tahoma", 16F);
            this.label1.ForeColor = System.Drawing.Color.AliceBlue;
            this.label1.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.label1.Location = new System.Drawing.Point(526, 5);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(107, 27);
            this.label1.TabIndex = 0;
            this.label1.Text = "[%Product Name%]";
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "Loading...";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseClick);
            this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseDoubleClick);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus,
            this.btnSetupWizard,
            this.toolStripMenuItem3,
            this.btnBackupNow,
            this.btnBrowse,
            this.btnManage,
            this.toolStripMenuItem4,
            this.btnPause,
            this.btnResume,
            this.toolStripMenuItem1,
            this.enterYourLicenseKeyToolStripMenuItem,
            this.checkForUpdatesToolStripMenuItem,
            this.btnOtherSettings,
            this.toolStripMenuItem2,
            this.btnExit});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(304, 292);
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // lblStatus
            // 
            this.lblStatus.Enabled = false;
            this.lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Italic);
            this.lblStatus.ForeColor = System.Drawing.Color.DimGray;
            this.lblStatus.Image = ((System.Drawing.Image)(resources.GetObject("lblStatus.Image")));
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(303, 22);
            this.lblStatus.Text = "[%Product Name%] is protecting your data";
            // 
            // btnSetupWizard
            // 
            this.btnSetupWizard.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.btnSetupWizard.Name = "btnSetupWizard";
            this.btnSetupWizard.Size = new System.Drawing.Size(303, 22);
            this.btnSetupWizard.Text = "Setup Wizard...";
            this.btnSetupWizard.Visible = false;
            this.btnSetupWizard.Click += new System.EventHandler(this.setupWizardToolStripMenuItem_Click);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(300, 6);
            // 
            // btnBackupNow
            // 
            this.btnBackupNow.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold);
            this.btnBackupNow.Image = global::Fenriro.Manager.Properties.Resources.play;
            this.btnBackupNow.Name = "btnBackupNow";
            this.btnBackupNow.Size = new System.Drawing.Size(303, 22);
            this.btnBackupNow.Text = "Backup Now...";
            this.btnBackupNow.Click += new System.EventHandler(this.btnBackupNow_Click);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Image = global::Fenriro.Manager.Properties.Resources.restoremodule16;
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(303, 22);
            this.btnBrowse.Text = "[%Browser Label%]";
            this.btnBrowse.Click += new System.EventHandler(this.browseToolStripMenuItem_Click);
            // 
            // btnManage
            // 
            this.btnManage.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F);
            this.btnManage.Image = global::Fenriro.Manager.Properties.Resources.configuration16;
            this.btnManage.Name = "btnManage";
            this.btnManage.Size = new System.Drawing.Size(303, 22);
            this.btnManage.Text = "Manage...";
            this.btnManage.Click += new System.EventHandler(this.fenriroManagerToolStripMenuItem_Click);
            // 
            // toolStripMenuItem4
            // 
            this.toolStripMenuItem4.Name = "toolStripMenuItem4";
            this.toolStripMenuItem4.Size = new System.Drawing.Size(300, 6);
            // 
            // btnPause
            // 
            this.btnPause.Image = global::Fenriro.Manager.Properties.Resources.pause16;
            this.btnPause.Name = "btnPause";
            this.btnPause.Size = new System.Drawing.Size(303, 22);
            this.btnPause.Text = "Pause Backup Schedule";
            this.btnPause.Click += new System.EventHandler(this.btnPause_Click);
            // 
            // btnResume
            // 
            this.btnResume.Name = "btnResume";
            this.btnResume.Size = new System.Drawing.Size(303, 22);
            this.btnResume.Text = "Resume Backup Schedule";
            this.btnResume.Click += new System.EventHandler(this.btnResume_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(300, 6);
            // 
            // enterYourLicenseKeyToolStripMenuItem
            // 
            this.enterYourLicenseKeyToolStripMenuItem.Enabled = false;
            this.enterYourLicenseKeyToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("enterYourLicenseKeyToolStripMenuItem.Image")));
            this.enterYourLicenseKeyToolStripMenuItem.Name = "enterYourLicenseKeyToolStripMenuItem";
            this.enterYourLicenseKeyToolStripMenuItem.Size = new System.Drawing.Size(303, 22);
            this.enterYourLicenseKeyToolStripMenuItem.Text = "Enter your License Key...";
            this.enterYourLicenseKeyToolStripMenuItem.Click += new System.EventHandler(this.enterYourLicenseKeyToolStripMenuItem_Click);
            // 
            // checkForUpdatesToolStripMenuItem
            // 
            this.checkForUpdatesToolStripMenuItem.Name = "checkForUpdatesToolStripMenuItem";
            this.checkForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(303, 22);
            this.checkForUpdatesToolStripMenuItem.Text = "Check For Online Updates";
            this.checkForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.checkForUpdatesToolStripMenuItem_Click);
            // 
            // btnOtherSettings
            // 
            this.btnOtherSettings.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.chkOtherSettings_StartAutomatically,
            this.chkOtherSettings_BackupCompletedNotifications,
            this.callHomeMenuItem,
            this.automaticallyCheckForUpdatesToolStripMenuItem,
            this.divStartFromScratch,
            this.startFromScratchToolStripMenuItem});
            this.btnOtherSettings.Name = "btnOtherSettings";
            this.btnOtherSettings.Size = new System.Drawing.Size(303, 22);
            this.btnOtherSettings.Text = "Other Settings";
            this.btnOtherSettings.DropDownOpening += new System.EventHandler(this.btnOtherSettings_DropDownOpening);
            // 
            // chkOtherSettings_StartAutomatically
            // 
            this.chkOtherSettings_StartAutomatically.Name = "chkOtherSettings_StartAutomatically";
            this.chkOtherSettings_StartAutomatically.Size = new System.Drawing.Size(376, 22);
            this.chkOtherSettings_StartAutomatically.Text = "Start automatically with Windows";
            this.chkOtherSettings_StartAutomatically.Click += new System.EventHandler(this.chkOtherSettings_StartAutomatically_Click);
            // 
            // chkOtherSettings_BackupCompletedNotifications
            // 
            this.chkOtherSettings_BackupCompletedNotifications.Name = "chkOtherSettings_BackupCompletedNotifications";
            this.chkOtherSettings_BackupCompletedNotifications.Size = new System.Drawing.Size(376, 22);
            this.chkOtherSettings_BackupCompletedNotifications.Text = "Show backup completed notifications";
            this.chkOtherSettings_BackupCompletedNotifications.Click += new System.EventHandler(this.chkOtherSettings_BackupCompletedNotifications_Click);
            // 
            // callHomeMenuItem
            // 
            this.callHomeMenuItem.Name = "callHomeMenuItem";
            this.callHomeMenuItem.Size = new System.Drawing.Size(376, 22);
            this.callHomeMenuItem.Text = "Automatically send error reports to [%Company Name%]";
            this.callHomeMenuItem.Click += new System.EventHandler(this.callHomeMenuItem_Click);
            // 
            // automaticallyCheckForUpdatesToolStripMenuItem
            // 
            this.automaticallyCheckForUpdatesToolStripMenuItem.Name = "automaticallyCheckForUpdatesToolStripMenuItem";
            this.automaticallyCheckForUpdatesToolStripMenuItem.Size = new System.Drawing.Size(376, 22);
            this.automaticallyCheckForUpdatesToolStripMenuItem.Text = "Automatically check for updates";
            this.automaticallyCheckForUpdatesToolStripMenuItem.Click += new System.EventHandler(this.automaticallyCheckForUpdatesToolStripMenuItem_Click);
            // 
            // divStartFromScratch
            // 
            this.divStartFromScratch.Name = "divStartFromScratch";
            this.divStartFromScratch.Size = new System.Drawing.Size(373, 6);
            // 
            // startFromScratchToolStripMenuItem
            // 
            this.startFromScratchToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("startFromScratchToolStripMenuItem.Image")));
            this.startFromScratchToolStripMenuItem.Name = "startFromScratchToolStripMenuItem";
            this.startFromScratchToolStripMenuItem.Size = new System.Drawing.Size(376, 22);
            this.startFromScratchToolStripMenuItem.Text = "Run the Setup Wizard again...";
            this.startFromScratchToolStripMenuItem.Click += new System.EventHandler(this.startFromScratchToolStripMenuItem_Click);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(300, 6);
            // 
            // btnExit
            // 
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(303, 22);
            this.btnExit.Text = "Exit";
            this.btnExit.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // ServiceTimer
            // 
            this.ServiceTimer.Enabled = true;
            this.ServiceTimer.Interval = 14400000;
            this.ServiceTimer.Tick += new System.EventHandler(this.ServiceTimer_Tick);
            // 
            // MessageCheckTimer
            // 
            this.MessageCheckTimer.Enabled = true;
            this.MessageCheckTimer.Interval = 3600000;
            this.MessageCheckTimer.Tick += new System.EventHandler(this.MessageCheckTimer_Tick);
            // 
            // IntervalTimer
            // 
            this.IntervalTimer.Interval = 1500;
            this.IntervalTimer.Tick += new System.EventHandler(this.tmrInterval2_Tick);
            // 
            // DriveConnectedTimer
            // 
            this.DriveConnectedTimer.Interval = 5000;
            this.DriveConnectedTimer.Tick += new System.EventHandler(this.DriveConnectedTimer_Tick);
            // 
            // AnimateTrayIconTimer
            // 
            this.AnimateTrayIconTimer.Interval = 150;
            this.AnimateTrayIconTimer.Tick += new System.EventHandler(this.AnimateTrayIconTimer_Tick);
            // 
            // CheckForUpdatesTimer
            // 
            this.CheckForUpdatesTimer.Interval = 300000;
            this.CheckForUpdatesTimer.Tick += new System.EventHandler(this.CheckForUpdatesTimer_Tick);
            // 
            // StatusUpdateTimer
            // 
            this.StatusUpdateTimer.Interval = 60000;
            this.StatusUpdateTimer.Tick += new System.EventHandler(this.StatusUpdateTimer_Tick);
            // 
            // TestEvaluationTimer
            // 
            this.TestEvaluationTimer.Interval = 3600000;
            this.TestEvaluationTimer.Tick += new System.EventHandler(this.TestEvaluationTimer_Tick);
            // 
            // bgwStartupThread
            // 
            this.bgwStartupThread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwStartupThread_DoWork);
            this.bgwStartupThread.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwStartupThread_RunWorkerCompleted);
            // 
            // bgwRestartThread
            // 
            this.bgwRestartThread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwRestartThread_DoWork);
            this.bgwRestartThread.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwRestartThread_RunWorkerCompleted);
            // 
            // bgwRefreshDrives
            // 
            this.bgwRefreshDrives.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwRefreshDrives_DoWork);
            // 
            // CommQueueTimer
            // 
            this.CommQueueTimer.Interval = 300000;
            this.CommQueueTimer.Tick += new System.EventHandler(this.CommQueueTimer_Tick);
            // 
            // BackupReminderTimer
            // 
            this.BackupReminderTimer.Enabled = true;
            this.BackupReminderTimer.Interval = 900000;
            this.BackupReminderTimer.Tick += new System.EventHandler(this.BackupReminderTimer_Tick);
            // 
            // BackupReminderTimer2
            // 
            this.BackupReminderTimer2.Interval = 86400000;
            this.BackupReminderTimer2.Tick += new System.EventHandler(this.BackupReminderTimer2_Tick);
            // 
            // panel1
            // 
            this.panel1.BackgroundImage = global::Fenriro.Manager.Properties.Resources.BackLarge;
            this.panel1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel1.Controls.Add(this.label3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(297, 44);
            this.panel1.TabIndex = 10;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.ForeColor = System.Drawing.Color.DarkGray;
            this.label3.Location = new System.Drawing.Point(12, 15);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(271, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "[%Product Name%] is running as a background process.";
            // 
            // fswLauncher
            // 
            this.fswLauncher.EnableRaisingEvents = true;
            this.fswLauncher.Filter = "Launcher.dat";
            this.fswLauncher.SynchronizingObject = this;
            this.fswLauncher.Created += new System.IO.FileSystemEventHandler(this.fswLauncher_Created);
            // 
            // frmManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(297, 44);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmManager";
            this.Opacity = 0D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Loading...";
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.Load += new System.EventHandler(this.frmManager_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmManager_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmManager_FormClosing);
            this.contextMenuStrip1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.fswLauncher)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
