/*
 * Carries two int values, NextTime and ModuleName, with new-time events. There is no constructor,
 * so both start at zero until set.
 */
using System;

namespace Fenriro.SystemController
{
    public class NewTimeEventArgs : EventArgs
    {
        private int nextTime;

        public int NextTime
        {
            get { return nextTime; }
            set { nextTime = value; }
        }

        private int moduleName;

        public int ModuleName
        {
            get { return moduleName; }
            set { moduleName = value; }
        }

    }
}
