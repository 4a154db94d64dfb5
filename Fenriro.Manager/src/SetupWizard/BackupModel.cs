using System;
using System.Collections.Generic;
using Fenriro.Common;

namespace Fenriro.Manager.SetupWizard
{
	/// <summary>
	/// The backup plan that the setup wizard's screens fill in: the modules to add, the folders
	/// included and excluded, and the backup drive. frmSetupWizard starts each run with a new plan
	/// and hands it to the system controller when OK is pressed.
	/// </summary>
	public class BackupModel
	{
		public static BackupModel BackupPlan = new BackupModel();

		public List<XMLModule> Modules = new List<XMLModule>();
		public List<string> IncludeList = new List<string>();
		public List<string> ExcludeList = new List<string>();
		public LogicalDrive Drive = null;
	}
}
