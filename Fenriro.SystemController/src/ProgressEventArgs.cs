/*
 * Carries progress for a module operation: the count done, the total, the module name and the file
 * being written. The constructor sets all four, and each property stays settable afterwards.
 */
using System;

namespace Fenriro.SystemController
{
    public class ProgressEventArgs : EventArgs
    {
        private long progress;
        private long total;
        private string moduleName;
        private string writingFile;

        /// <summary>
        /// Progress denominated in files.
        /// </summary>
        public long Progress
        {
            get { return progress; }
            set { progress = value; }
        }

        /// <summary>
        /// Total denominated in files.
        /// </summary>
        public long Total
        {
            get { return total; }
            set { total = value; }
        }

        public string ModuleName
        {
            get { return moduleName; }
            set { moduleName = value; }
        }

        public string WritingFile
        {
            get { return writingFile; }
            set { writingFile = value; }
        }

        /// <summary>
        /// Nothing ties Progress to Total. A listener that turns them into a percentage, for
        /// example 25 of 200 giving 12.5%, must guard against a Total of zero.
        /// </summary>
        public ProgressEventArgs(long Progress, long Total, string ModuleName, string WritingFile)
        {
            this.Progress = Progress;
            this.Total = Total;
            this.ModuleName = ModuleName;
            this.WritingFile = WritingFile;
        }
    }
}
