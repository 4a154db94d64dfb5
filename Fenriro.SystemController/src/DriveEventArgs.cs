/*
 * Carries a drive letter string with drive events. The field starts empty, and the constructor
 * sets it through the property.
 */
using System;

namespace Fenriro.SystemController
{
    public class DriveEventArgs : EventArgs
    {
        private string driveLetter = "";
        public string DriveLetter
        {
            get { return driveLetter; }
            set { driveLetter = value; }
        }

        public DriveEventArgs(string DriveLetter)
        {
            this.DriveLetter = DriveLetter;
        }
    }
}
