using System.IO;
using System.Windows.Forms;
using Fenriro.Common;
using Fenriro.SystemController;
using Fenriro.UICommon;
using EngineController = Fenriro.SystemController.SystemController;

namespace Fenriro.Manager
{
    /// <summary>
    /// Leaves one file out of future backups, from the change lists.
    /// </summary>
    public static class FileExcludeManager
    {
        /// <summary>
        /// After the user agrees, adds an exclude for the file alone (its folder, its name as the
        /// filter, not recursive) to the backup folder that includes it, and hands the changed
        /// folder to the engine. A file that no backup folder includes is left as it is.
        /// </summary>
        public static void ExcludeFile(Control Owner, string FilePath)
        {
            if (MessageBox.Show(Owner, "\"" + Path.GetFileName(FilePath) + "\" will no longer be backed up. Would you like to continue?", "Exclude file from backups", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            foreach (XMLModule module in EngineController.Instance.GetModuleList())
            {
                foreach (XMLInclude include in module.IncludeList)
                {
                    if (FilePath.StartsWith(WhCopyUtilities.AddFinalSlashToPath(include.Path)))
                    {
                        XMLExclude exclude = new XMLExclude();
                        exclude.Path = WhCopyUtilities.AddFinalSlashToPath(Path.GetDirectoryName(FilePath));
                        exclude.FileFilter = Path.GetFileName(FilePath);
                        exclude.Recursive = false;
                        XMLModule toModify = module;
                        toModify.ExcludeList.Add(exclude);

                        MessageEventArgs nm = null;
                        if (EngineController.Instance.ModifyModuleDetails(ref toModify, true, out nm) == Definitions.ReturnResult.FAILURE)
                        {
                            frmWhDialogBox f = new frmWhDialogBox(nm);
                            f.ShowDialog(Owner);
                            f.Dispose();
                        }
                        return;
                    }
                }
            }
        }
    }
}
