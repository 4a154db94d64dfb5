using System;
using System.Collections.Generic;
using System.Drawing;
using Fenriro.Common;
using System.Windows.Forms;
using Fenriro.UICommon;
using Fenriro.SystemController;

namespace Fenriro.Interface
{
    public enum FileType
    {
        Module,
        Folder,
        Folder_Ghost,
        Device,
        File,
        File_Ghost
    };


    /// <summary>
    /// represents an element in the folder browser - either a file or folder
    /// </summary>
    public class FolderBrowserItem
    {

        #region public properties

        private bool delta = false;
        public bool Delta
        {
            get
            {
                return delta;
            }
            set
            {
                delta = value;
            }
        }

        /// <summary>
        /// the image to be displayed with this item
        /// </summary>
        private System.Drawing.Image bitmapImage;
        public System.Drawing.Image BitmapImage
        {
            get
            {
                return bitmapImage;
            }
            set
            {
                bitmapImage = value;
            }
        }

        /// <summary>
        /// the name of this element in the folder browser (ie. folder or file name)
        /// </summary>
        private string fileName = "";
        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }

        /// <summary>
        /// the file size in bytes
        /// </summary>
        private long fileSize = 0;
        public long FileSize
        {
            get
            {
                return fileSize;
            }
            set
            {
                fileSize = value;
            }
        }

        /// <summary>
        /// get: the pretty printed 'file size' eg. "50 Bytes" or "100 KB" or "700 MB" etc.
        /// </summary>
        private string fileSizeLabel = "";
        public string FileSizeLabel
        {
            get
            {
                //if already requested, return the requested value
                if (fileSizeLabel != "")
                {
                    return fileSizeLabel;
                }

                //create a prettier 'file size' string (bytes, kb, mb, gb)
                string fileSizeString = "";

                // Sizes are compared with strict greater-than, so exactly 1024 bytes shows as
                // "1024 Bytes" and exactly 1 MB (1048576) shows as "1024 KB", not "1 MB".
                if (fileSize > Math.Pow(1024, 3))
                {
                    // Worked example: 1610612736 bytes / 1024 / 1024 / 1024 = 1.5, shown as "1.5
                    // GB"; the value is rounded to two decimals and formatted with the current
                    // culture.
                    double showFileSizeInGb = (double)fileSize / 1024d / 1024d / 1024d;
                    showFileSizeInGb = Math.Round(showFileSizeInGb, 2);
                    fileSizeString = showFileSizeInGb.ToString() + " GB";
                }
                else if (fileSize > Math.Pow(1024, 2))
                {
                    double showFileSizeInMb = (double)fileSize / 1024d / 1024d;
                    showFileSizeInMb = Math.Round(showFileSizeInMb, 2);
                    fileSizeString = showFileSizeInMb.ToString() + " MB";
                }
                else if (fileSize > Math.Pow(1024, 1))
                {
                    double showFileSizeInKb = (double)fileSize / 1024d;
                    showFileSizeInKb = Math.Round(showFileSizeInKb, 2);
                    fileSizeString = showFileSizeInKb.ToString() + " KB";
                }
                else
                {
                    // Zero or negative sizes fall through to here, so an unset size shows as "0
                    // Bytes".
                    fileSizeString = fileSize.ToString() + " Bytes";
                }
                
                //remember the label so not to recalculate it
                if (fileSize > 0)
                {
                    fileSizeLabel = fileSizeString;
                }

                //return the requested value
                return fileSizeString;
            }
        }

        /// <summary>
        /// the file format (eg. WINDOWS MEDIA AUDIO/VIDEO FILE, or RAR COMPRESSED ARCHIVE
        /// </summary>
        private string fileFormat = "";
        public string FileFormat
        {
            get
            {
                return fileFormat;
            }
            set
            {
                fileFormat = value;
            }
        }

        /// <summary>
        /// the file date modified
        /// </summary>
        private DateTime? lastModified = null;
        public DateTime? LastModified
        {
            get
            {
                return lastModified;
            }
            set
            {
                lastModified = value;
            }
        }

        /// <summary>
        /// the file path
        /// </summary>
        private string filePath = "";
        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }

        /// <summary>
        /// returns the file extension eg. 'mp3'
        /// </summary>
        private string fileExtension = "";
        public string FileExtension
        {
            get
            {
                return fileExtension;
            }
            set
            {
                fileExtension = value;
            }
        }

        /// <summary>
        /// returns whether this is a file or a folder
        /// </summary>
        private FileType fileType;
        public FileType FileType
        {
            get
            {
                return fileType;
            }
            set
            {
                fileType = value;
            }
        }

        #endregion

        #region item-level events

        /// <summary>
        /// returns the actual ListViewItem object, for future reference eg. if we need to add an image
        /// to this item.  This needs to be saved for comparison later eg. on a 'ItemActivate'
        /// </summary>
        private ListViewItem listViewItem;
        public ListViewItem ListViewItem
        {
            get
            {
                return listViewItem;
            }
            set
            {
                listViewItem = value;
            }
        }



        /// <summary>
        /// restores this file or folder from the backup, after asking the user where to restore it to
        /// and whether the restored files should also be sent by email
        /// </summary>
        public void Restore()
        {
            // Any schedule for the active module with AllowRestore turned off blocks the restore
            // before any other check runs.
            List<ScheduleSettings> allSchedules = SystemController.SystemController.Instance.GetSchedulePermissions();
            foreach (ScheduleSettings setting in allSchedules)
            {
                if (setting.ModuleName == UISystemController.ActiveModule.ModuleName && setting.AllowRestore == false)
                {
                    MessageBox.Show("Please resume this backup folder from the manager.", "Restore operations on this folder have been disabled", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
            }

            // In the Current view there is nothing older to restore from, so the user is sent to
            // the timeline instead.
            if (UISystemController.ActiveMode == ActiveModeType.Current)
            {
                MessageBox.Show("The 'On My PC' view shows you files and folders as they currently are on your computer."
                    + "  Therefore to restore an older version, simply select the version from the timeline on the right, and"
                    + " choose the restore option once again.", "You are currently viewing the 'Right Now' version of this Folder / File.", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            // Only one operation may run at a time, so a restore is refused while any module is
            // busy.
            if (SystemController.SystemController.Instance.IsAnyModuleBusy())
            {
                MessageBox.Show(ProductBrandManager.ProductName + " is currently busy performing another operation.  Please wait for this operation to finish before starting a File / Folder restoration.", ProductBrandManager.ProductName + " cannot start a File / Folder restoration now", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            XMLRestoreParameters thisRestore;
            thisRestore = new XMLRestoreParameters();

            List<XMLRestoreParameters> xrpList = new List<XMLRestoreParameters>();
            // The snapshot time is set only in History mode; in Latest mode it is left at its
            // default.
            if (UISystemController.ActiveMode == ActiveModeType.History)
            {
                thisRestore.SnapshotTime = UISystemController.ActiveSnapshot.SnapshotTime;
            }
            string fileName = "";
            string latestFolderPath = "";
            // This returns the backup-side root for the active include and also fills
            // latestFolderPath through the ref argument, which the path building below relies on.
            string restorePath = SystemController.SystemController.Instance.ConvertPathForRestore(UISystemController.ActiveModuleInclude, UISystemController.ActiveModule.ModuleName, (UISystemController.ActiveMode == ActiveModeType.History), ref latestFolderPath);

            if (this.fileType == Interface.FileType.Folder)
            {
                thisRestore.IsFile = false;
                // Strip the include's root from the item path and add the rest to the latest
                // folder root; if no latest root came back, LatestPath stays empty.
                thisRestore.LatestPath = latestFolderPath + (latestFolderPath != "" ? this.filePath.Replace(UISystemController.ActiveModuleInclude.Path, "") : "");
                thisRestore.RestorePath = this.filePath;
                // SourcePath is the matching location inside the backup, built the same way from
                // restorePath.
                thisRestore.SourcePath = restorePath + this.filePath.Replace(UISystemController.ActiveModuleInclude.Path, "");
            }
            else if (this.fileType == Fenriro.Interface.FileType.File)
            {
                thisRestore.IsFile = true;
                // fileName is only set for files, so the restore dialog gets an empty name for
                // folders.
                fileName = this.fileName;
                thisRestore.LatestPath = latestFolderPath + (latestFolderPath != "" ? this.filePath.Replace(UISystemController.ActiveModuleInclude.Path, "") : "");
                thisRestore.RestorePath = this.filePath;
                thisRestore.SourcePath = restorePath + this.filePath.Replace(UISystemController.ActiveModuleInclude.Path, "");
            }
            else
            {
                MessageBox.Show("It appears that you are attempting to restore an unsupported file type.  Please ensure that the selected item has not been excluded from your backup plan.", "Cannot Restore the selected item");
                return;
            }

            frmWhRestoreDialogBox frmRestore = new frmWhRestoreDialogBox(thisRestore.SourcePath, thisRestore.RestorePath, fileName);
            if (frmRestore.ShowDialog(UISystemController.MainForm) == DialogResult.OK)
            {
                // The dialog may change the destination, so RestorePath is replaced before it is
                // used as the email key and the list key.
                thisRestore.RestorePath = frmRestore.DestinationPath;
                thisRestore.CleanRestore = frmRestore.CleanRestore;
                thisRestore.OverWrite = frmRestore.Overwrite;
                
                frmWhDialogBox d;

                Dictionary<string, XMLRestoreParameters> emailFiles = new Dictionary<string, XMLRestoreParameters>();
                if (frmRestore.SendFilesByEmail)
                {
                    // Only files are offered for email; for a folder the email form gets an empty
                    // dictionary.
                    if (thisRestore.IsFile && !emailFiles.ContainsKey(thisRestore.RestorePath))
                    {
                        emailFiles.Add(thisRestore.RestorePath, thisRestore);
                    }

                    frmEmailRestoredFiles frmEmail = new frmEmailRestoredFiles(emailFiles);
                    if (frmEmail.ShowDialog(UISystemController.MainForm) == DialogResult.OK)
                    {
                        foreach (string attachedFile in frmEmail.FilesToAttach)
                        {
                            // An attached file is matched to this restore by its destination path,
                            // so the email details are copied only if the user kept this file
                            // attached.
                            if (thisRestore.RestorePath == attachedFile)
                            {
                                thisRestore.SendByEmail = true;
                                thisRestore.Subject = frmEmail.MessageSubject;
                                thisRestore.Message = frmEmail.MessageBody;
                                thisRestore.Recipients = frmEmail.Recipients;
                            }
                        }
                    }
                    // The email form is disposed whether the user confirmed it or cancelled.
                    frmEmail.Dispose();
                }

                // The list is still empty here, so this only guards against adding the same
                // destination twice.
                if (xrpList.Find(delegate(XMLRestoreParameters x) { return x.RestorePath == thisRestore.RestorePath; }) == null)
                {
                    xrpList.Add(thisRestore);
                }

                MessageEventArgs e = null;
                // On error, e is filled in through the ref argument and shown to the user; on
                // success nothing more is shown.
                if (SystemController.SystemController.Instance.RestoreModule(UISystemController.ActiveModule.ModuleName, xrpList, ref e) == Fenriro.Common.Definitions.ReturnResult.Error)
                {
                    d = new frmWhDialogBox(e);
                    d.ShowDialog(UISystemController.MainForm);
                    d.Dispose();
                }
            }
        }

        /// <summary>
        /// Assumes listViewItem has already been set; the control call is meant to be safe from a
        /// worker thread.
        /// </summary>
        public void UpdateThumbnail()
        {
            UISystemController.FolderBrowserControl.AddImage_ThreadSafe(listViewItem, bitmapImage, listViewItem.ImageIndex);
        }

        /// <summary>
        /// Reading FileSizeLabel here may build and cache the label for the first time.
        /// </summary>
        public void UpdateAttributes()
        {
            UISystemController.FolderBrowserControl.UpdateAttributes_ThreadSafe(listViewItem, FileSizeLabel, LastModified);
        }

        /// <summary>
        /// is the thumbnail loaded into the 'bitmapImage' (bitmap thumbnail) property?  We need this because
        /// the items in this FolderBrowserItem are lazy loaded ie. they are taken from the XML only the 1st
        /// time and saved permanently thereafter to make the program run faster in-memory, especially when
        /// browsing on slower network connections
        /// </summary>
        public bool thumbnailLoaded = false;

        /// <summary>
        /// is the attribute information fetched?  We need this because
        /// the items in this FolderBrowserItem are lazy loaded ie. they are taken from the XML only the 1st
        /// time and saved permanently thereafter to make the program run faster in-memory, especially when
        /// browsing on slower network connections
        /// </summary>
        public bool attributesLoaded = false;

        /// <summary>
        /// saves the parent 'FolderBrowser' control reference
        /// </summary>
        private FolderBrowser parentControl;

        #endregion

        /// <summary>
        /// constructor for the class - also saves a reference to the parent control
        /// </summary>
        /// <param name="ParentControl"></param>
        public FolderBrowserItem(FolderBrowser ParentControl)
        {
            this.parentControl = ParentControl;


        }


        /// <summary>
        /// properly close any open streams
        /// </summary>
        public void Dispose()
        {
            // The image is set to null after disposing so a second Dispose call does nothing and
            // UpdateThumbnail will not pass a disposed image.
            if (this.bitmapImage != null)
            {
                this.bitmapImage.Dispose();
                this.bitmapImage = null;
            }
        }

    }
}
