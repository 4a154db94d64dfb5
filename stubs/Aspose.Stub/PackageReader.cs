// Part of the stand-in for the Aspose renderers: what the stand-ins read from a document, and the
// blank page they hand back. Office Open XML files (.docx, .xlsx, .pptx) are zip packages whose
// parts give page, sheet and slide counts and sizes cheaply; any other file, or a part that is
// missing, gives the caller's default.
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace Fenriro.Stubs.Aspose
{
    internal static class PackageReader
    {
        /// <summary>
        /// Throws FileNotFoundException as the renderers do for a file that is not there.
        /// </summary>
        public static void CheckExists(string FileName)
        {
            if (!File.Exists(FileName))
            {
                throw new FileNotFoundException("Could not find file '" + FileName + "'.", FileName);
            }
        }

        /// <summary>
        /// The number of parts whose names match Pattern; 0 when the file is no zip package.
        /// </summary>
        public static int CountParts(string FileName, string Pattern)
        {
            try
            {
                using (ZipArchive package = ZipFile.OpenRead(FileName))
                {
                    int count = 0;
                    foreach (ZipArchiveEntry entry in package.Entries)
                    {
                        if (Regex.IsMatch(entry.FullName, Pattern)) count++;
                    }
                    return count;
                }
            }
            catch (InvalidDataException)
            {
                return 0;
            }
        }

        /// <summary>
        /// The numbers captured by Pattern's groups in the first match within the part PartName,
        /// or null when the file is no zip package, the part is missing or nothing matches.
        /// </summary>
        public static double[] ReadNumbers(string FileName, string PartName, string Pattern)
        {
            try
            {
                using (ZipArchive package = ZipFile.OpenRead(FileName))
                {
                    ZipArchiveEntry entry = package.GetEntry(PartName);
                    if (entry == null) return null;
                    using (StreamReader reader = new StreamReader(entry.Open()))
                    {
                        Match match = Regex.Match(reader.ReadToEnd(), Pattern);
                        if (!match.Success) return null;
                        double[] numbers = new double[match.Groups.Count - 1];
                        for (int i = 1; i < match.Groups.Count; i++)
                        {
                            numbers[i - 1] = double.Parse(match.Groups[i].Value, System.Globalization.CultureInfo.InvariantCulture);
                        }
                        return numbers;
                    }
                }
            }
            catch (InvalidDataException)
            {
                return null;
            }
        }

        /// <summary>
        /// A white page of the given size in pixels.
        /// </summary>
        public static Bitmap BlankPage(int Width, int Height)
        {
            Bitmap page = new Bitmap(Width, Height);
            using (Graphics graphics = Graphics.FromImage(page))
            {
                graphics.Clear(Color.White);
            }
            return page;
        }
    }
}
