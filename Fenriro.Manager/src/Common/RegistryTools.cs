using System.Windows.Forms;
using Fenriro.Common;
using Microsoft.Win32;

namespace Fenriro.Manager.Common
{
	/// <summary>
	/// Starting with Windows: a value named after the product in the current user's Run key, holding
	/// the manager's path.
	/// </summary>
	public static class RegistryTools
	{
		private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

		public static void SetStartupStatus(bool StartWithWindows)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
			{
				if (StartWithWindows) key.SetValue(ProductBrandManager.ProductName, "\"" + Application.ExecutablePath + "\"");
				else key.DeleteValue(ProductBrandManager.ProductName, false);
			}
		}

		public static bool GetStartupStatus()
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
			{
				return key != null && key.GetValue(ProductBrandManager.ProductName) != null;
			}
		}
	}
}
