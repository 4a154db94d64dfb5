using System.Collections.Generic;
using Fenriro.Common;

namespace Fenriro.Engine
{
    /// <summary>
    /// A change to the backed-up folder tree, queued when includes or excludes change and carried
    /// out at the next snapshot: the source path, its folder in Latest on the backup drive, the
    /// patterns to leave out, and what to do.
    /// </summary>
    public class TreeViewOperation
    {
        public string Path;
        public string LatestDestPath;
        public List<string> Exception_Pattern;
        public Definitions.TreeViewOperations Operation;

        public TreeViewOperation(string _Path, string _LatestDestPath, List<string> _Exception_Pattern, Definitions.TreeViewOperations _Operation)
        {
            Path = _Path;
            LatestDestPath = _LatestDestPath;
            Exception_Pattern = _Exception_Pattern;
            Operation = _Operation;
        }
    }
}
