using Fenriro.Common;

namespace Fenriro.Manager.Common
{
	public static class PathTools
	{
		/// <summary>
		/// The path as the backup plan keeps it: without surrounding spaces and with a final slash,
		/// so that a folder is a prefix only of the paths inside it ("C:\Data\" of "C:\Data\Docs\",
		/// not of "C:\Database\").
		/// </summary>
		public static string PreparePath(string Path)
		{
			return WhCopyUtilities.AddFinalSlashToPath(Path.Trim());
		}
	}
}
