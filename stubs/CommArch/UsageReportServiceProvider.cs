// Stand-in for Fenriro.CommArch.UsageReportServiceProvider, which keeps the usage counts between
// runs until they are pushed to the online usage report service. The counts are kept in
// PushObject.xml in this user's local application data folder (Fenriro.CommArch).
using System;
using System.IO;
using System.Xml.Serialization;

namespace Fenriro.CommArch
{
    public static class UsageReportServiceProvider
    {
        private static LannotoService.PushObject pushObject = new LannotoService.PushObject();

        public static LannotoService.PushObject PushObject
        {
            get { return pushObject; }
            set { pushObject = value; }
        }

        private static string PushObjectFile
        {
            get { return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Fenriro.CommArch"), "PushObject.xml"); }
        }

        /// <summary>
        /// Loads the counts kept by the last run; with none kept (or unreadable) the counts start
        /// at zero.
        /// </summary>
        public static void DeserializePushObject()
        {
            try
            {
                using (StreamReader reader = new StreamReader(PushObjectFile))
                {
                    pushObject = (LannotoService.PushObject)new XmlSerializer(typeof(LannotoService.PushObject)).Deserialize(reader);
                }
            }
            catch (Exception)
            {
                pushObject = new LannotoService.PushObject();
            }
        }

        /// <summary>
        /// Keeps the counts for the next run.
        /// </summary>
        public static void SerializePushObject()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PushObjectFile));
            using (StreamWriter writer = new StreamWriter(PushObjectFile))
            {
                new XmlSerializer(typeof(LannotoService.PushObject)).Serialize(writer, pushObject);
            }
        }

        /// <summary>
        /// Counts one preview of a file of this type (its extension).
        /// </summary>
        public static void IncreaseFilePreviewFileTypeCount(string FileType)
        {
            string type = FileType.ToLowerInvariant();
            foreach (LannotoService.FileTypeCount count in pushObject.FilePreviewFileTypes)
            {
                if (count.FileType == type)
                {
                    count.Count++;
                    return;
                }
            }
            LannotoService.FileTypeCount newCount = new LannotoService.FileTypeCount();
            newCount.FileType = type;
            newCount.Count = 1;
            pushObject.FilePreviewFileTypes.Add(newCount);
        }
    }
}
