using System;
using System.IO;
using System.Security.Cryptography;

namespace Fenriro.Manager.Common
{
	public static class HashTools
	{
		/// <summary>
		/// The MD5 hash of the file's contents in hex, or an empty string when the file cannot be
		/// read.
		/// </summary>
		public static string GetHashOfFile(string FileName)
		{
			try
			{
				using (FileStream stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				using (MD5 md5 = MD5.Create())
				{
					return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
				}
			}
			catch (Exception)
			{
				return string.Empty;
			}
		}
	}
}
