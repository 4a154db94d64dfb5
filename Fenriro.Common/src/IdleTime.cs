using System;
using System.Runtime.InteropServices;

namespace Fenriro.Common
{
    /// <summary>
    /// Time since the user last touched the keyboard or mouse. On Windows this comes from
    /// GetLastInputInfo (user32); elsewhere from the X server's screen saver extension
    /// (libXss) on the display in DISPLAY. With no display or no extension nothing is known about
    /// input, and 0 is returned, so the machine never counts as idle.
    /// </summary>
    public static class IdleTime
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public uint cbSize;
            public uint dwTime;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct XScreenSaverInfo
        {
            public IntPtr window;
            public int state;
            public int kind;
            public UIntPtr til_or_since;
            public UIntPtr idle;
            public UIntPtr eventMask;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(IntPtr display_name);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern IntPtr XDefaultRootWindow(IntPtr display);

        [DllImport("libXss.so.1")]
        private static extern bool XScreenSaverQueryExtension(IntPtr display, out int event_base, out int error_base);

        [DllImport("libXss.so.1")]
        private static extern int XScreenSaverQueryInfo(IntPtr display, IntPtr drawable, ref XScreenSaverInfo info);

        /// <summary>
        /// Milliseconds since the last user input.
        /// </summary>
        public static uint GetIdleTime()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                LASTINPUTINFO info = new LASTINPUTINFO();
                info.cbSize = (uint)Marshal.SizeOf(info);
                if (!GetLastInputInfo(ref info))
                {
                    return 0;
                }
                return (uint)Environment.TickCount - info.dwTime;
            }
            try
            {
                IntPtr display = XOpenDisplay(IntPtr.Zero);
                if (display == IntPtr.Zero)
                {
                    return 0;
                }
                try
                {
                    int eventBase, errorBase;
                    XScreenSaverInfo info = new XScreenSaverInfo();
                    if (!XScreenSaverQueryExtension(display, out eventBase, out errorBase) || XScreenSaverQueryInfo(display, XDefaultRootWindow(display), ref info) == 0)
                    {
                        return 0;
                    }
                    return (uint)Math.Min((ulong)info.idle, uint.MaxValue);
                }
                finally
                {
                    XCloseDisplay(display);
                }
            }
            catch (DllNotFoundException)
            {
                return 0;
            }
            catch (EntryPointNotFoundException)
            {
                return 0;
            }
        }
    }
}
