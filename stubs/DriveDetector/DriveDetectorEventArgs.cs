// Stand-in: the arguments of the Windows drive detector's device notices (see DriveDetector.cs).
using System;

namespace Fenriro.Common
{
    /// <summary>
    /// The drive a notice is about: on Windows its letter without a colon ("E"), here the mount
    /// point of the file system ("/media/usb").
    /// </summary>
    public class DriveDetectorEventArgs : EventArgs
    {
        private string drive = "";

        public string Drive
        {
            get { return drive; }
            set { drive = value; }
        }
    }
}
