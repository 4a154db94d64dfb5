using System;
using System.Collections.Generic;

namespace Fenriro.Interface.GroupedTimeline
{
    /// <summary>
    /// Groups one month's (or one week's) snapshots into days for the timeline slider.
    /// </summary>
    class GroupedTimelineMonth
    {
        private SliderItemStub item;

        public SliderItemStub Item
        {
            get
            {
                // As for a year: created on first use, Expanded copied from this month on every
                // read.
                if (item == null)
                    item = new SliderItemStub(Label, "", null, ActiveModeType.History);
                item.Expanded = expanded;
                return item;
            }
            set
            {
                item = value;
            }
        }

        private bool expanded = false;
        public bool Expanded
        {
            get
            {
                return expanded;
            }
            set
            {
                expanded = value;
            }
        }

        /// <summary>
        /// this holds a clustered list of days (eg. '03 Sep 2007' for each day in the month)
        /// </summary>
        Dictionary<string, GroupedTimelineDay> days = new Dictionary<string, GroupedTimelineDay>();
        internal Dictionary<string, GroupedTimelineDay> Days
        {
            get
            {
                return days;
            }
            set
            {
                days = value;
            }
        }

        private string label = "";
        public string Label
        {
            get
            {
                return label;
            }
            set
            {
                label = value;
            }
        }

        public void Clear()
        {
            foreach (GroupedTimelineDay day in days.Values)
            {
                day.Clear();
            }
            days.Clear();
        }

        /// <summary>
        /// Puts a snapshot into the day it belongs to, creating that day the first time it is seen.
        /// Days are keyed and labelled "dd MMM yyyy", so a day label is unique across months, and
        /// the snapshots under a day show their time only.
        /// </summary>
        public void Add(SliderItemStub Item, Dictionary<string, string> expandedLabels)
        {
            string dayLabel = Item.Snapshot.SnapshotTime.ToString("dd MMM yyyy");

            if (days.ContainsKey(dayLabel) == false)
            {
                GroupedTimelineDay day = new GroupedTimelineDay();
                day.Label = dayLabel;
                if (expandedLabels.ContainsKey(day.Label))
                    day.Expanded = true;
                this.days.Add(dayLabel, day);
                day.Add(Item, expandedLabels, true, "");
            }
            else
                this.days[dayLabel].Add(Item, expandedLabels, true, "");
        }
    }
}
