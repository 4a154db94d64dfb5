/*
 * Pairs one timeline entry's display label with its slider item, as a day's group stores it per
 * snapshot time.
 */
using System;
using System.Windows.Forms;

namespace Fenriro.Interface.GroupedTimeline
{
    class GroupedTimelineSnapshot
    {
        String label = "";
        public String Label { get => label; set => label = value; }

        SliderItemStub item = null;
        public SliderItemStub Item { get => item; set => item = value; }

        public void Clear()
        {
        }
    }
}
