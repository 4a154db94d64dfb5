/*
 * Pairs one device ID with a list of drive names; the list starts empty, but the public setter can
 * replace it, even with null.
 */
using System.Collections.Generic;

namespace Fenriro.Common
{
	public class Mappings 
	{
		private string deviceID;
		private List<string> driveNames;
		
		public string DeviceID
		{
			get { return deviceID; }
			set	{ deviceID = value; }
		}

		public List<string> DriveNames
		{
			get { return driveNames; }
			set { driveNames = value; }
		}
		
		public Mappings()
		{
			driveNames = new List<string>();
		}
	}
}
