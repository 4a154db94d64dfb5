// Stand-in for the Windows drive detector, which listens in a hidden window for the device
// messages (WM_DEVICECHANGE: volume arrived / removed) and the end-of-session message
// (WM_QUERYENDSESSION). Windows sends no such messages here, so this polls the file systems this
// machine has mounted and reports the ones that come and go.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Fenriro.Common
{
    public delegate void DriveDetectorEventHandler(object sender, DriveDetectorEventArgs e);

    /// <summary>
    /// Raises DeviceArrived / DeviceRemoved with the mount point of each file system mounted or
    /// unmounted since the last look (every PollInterval ms, on a thread pool thread), and
    /// WinShutDown when the session reports that it is ending.
    /// </summary>
    public class DriveDetector
    {
        private const int PollInterval = 2000;

        private List<string> mounted;
        private Timer pollTimer;
        private object pollLock = new object();

        public event DriveDetectorEventHandler DeviceArrived;
        public event DriveDetectorEventHandler DeviceRemoved;
        public event EventHandler WinShutDown;

        public DriveDetector()
        {
            mounted = MountPoints();
            Microsoft.Win32.SystemEvents.SessionEnding += new Microsoft.Win32.SessionEndingEventHandler(SystemEvents_SessionEnding);
            pollTimer = new Timer(new TimerCallback(Poll), null, PollInterval, PollInterval);
        }

        private void SystemEvents_SessionEnding(object sender, Microsoft.Win32.SessionEndingEventArgs e)
        {
            EventHandler handler = WinShutDown;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void Poll(object state)
        {
            // A slow look (a hanging network mount) must not overlap the next one.
            if (!Monitor.TryEnter(pollLock))
            {
                return;
            }
            try
            {
                List<string> now = MountPoints();
                foreach (string drive in mounted)
                {
                    if (!now.Contains(drive))
                    {
                        Raise(DeviceRemoved, drive);
                    }
                }
                foreach (string drive in now)
                {
                    if (!mounted.Contains(drive))
                    {
                        Raise(DeviceArrived, drive);
                    }
                }
                mounted = now;
            }
            finally
            {
                Monitor.Exit(pollLock);
            }
        }

        private void Raise(DriveDetectorEventHandler Handler, string Drive)
        {
            if (Handler != null)
            {
                DriveDetectorEventArgs e = new DriveDetectorEventArgs();
                e.Drive = Drive;
                Handler(this, e);
            }
        }

        private static List<string> MountPoints()
        {
            List<string> drives = new List<string>();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                drives.Add(drive.Name);
            }
            return drives;
        }
    }
}
