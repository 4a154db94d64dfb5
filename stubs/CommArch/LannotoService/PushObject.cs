// Stand-in for Fenriro.CommArch.LannotoService.PushObject, the usage counts of the online usage
// report service.
using System;
using System.Collections.Generic;

namespace Fenriro.CommArch.LannotoService
{
    public class PushObject
    {
        public int BrowserOpenCount;
        public int ManagerOpenCount;
        public int FilePreviewCount;
        public DateTime LastStartTime;
        public DateTime LastEndTime;
        public List<FileTypeCount> FilePreviewFileTypes = new List<FileTypeCount>();
    }
}
