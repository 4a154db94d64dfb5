using Fenriro.Common;

namespace Fenriro.Manager.ControlPanel
{
    /// <summary>
    /// What a row of BackupFoldersReviewPanel stands for: the module and include behind it, and
    /// the row's icon before any pause marking.
    /// </summary>
    public class BackupFoldersReviewPanelFolderProperties
    {
        public XMLModule XmlModule;
        public XMLInclude XmlInclude;
        public int ImageIndex;
    }
}
