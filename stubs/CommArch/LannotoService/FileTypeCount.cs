// Stand-in for Fenriro.CommArch.LannotoService.FileTypeCount: how many files of one type were
// previewed, part of the usage counts.
namespace Fenriro.CommArch.LannotoService
{
    public class FileTypeCount
    {
        public string FileType = "";
        public int Count;
    }
}
