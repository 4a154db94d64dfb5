using System;
using System.Collections.Generic;
using Fenriro.Common;

namespace Fenriro.Interface.GroupedTimeline
{
    /// <summary>
    /// Groups one year's snapshots into months for the timeline slider.
    /// </summary>
    class GroupedTimelineYear
    {
        private SliderItemStub item;


        public SliderItemStub Item
        {
            // all this property does is create one SliderItemStub object for this year, based on the
            // SnapshotItemCluster object that is passed to the constructor.  The year object will
            // be then rendered into the 'SliderControl'

            get
            {
                // The stub is created on first use and reused, but Expanded is copied from this
                // year on every read so the two stay in step.
                if (item == null)
                    item = new SliderItemStub(Label, "",null,ActiveModeType.History);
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
        /// this holds a clustered list of months (eg. 'Sept 2007' for each month in the year)
        /// </summary>
        Dictionary<string,GroupedTimelineMonth> months = new Dictionary<string,GroupedTimelineMonth>();
        internal Dictionary<string, GroupedTimelineMonth> Months
        {
            get
            {
                return months;
            }
            set
            {
                months = value;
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

        /// <summary>
        /// Each month is cleared before the dictionary itself so its own contents are released too.
        /// </summary>
        public void Clear()
        {
            foreach (GroupedTimelineMonth month in months.Values)
            {
                month.Clear();
            }
            months.Clear();
        }

        /// <summary>
        /// Puts a snapshot into the month it belongs to, creating that month the first time it is
        /// seen.
        /// </summary>
        public void Add(SliderItemStub Item, Dictionary<string,string> expandedLabels)
        {
            DateTime Date = Item.Snapshot.SnapshotTime;

            // Months are keyed by their "MMMM yyyy" label, which follows the current culture's
            // month names; expandedLabels must use the same format to match.
            if (months.ContainsKey(Date.ToString("MMMM yyyy")) == false)
            {
                GroupedTimelineMonth month = new GroupedTimelineMonth();
                month.Label = Date.ToString("MMMM yyyy");
                // A new month starts expanded if its label was expanded before, so a rebuild keeps
                // what the user had opened.
                if (expandedLabels.ContainsKey(month.Label))
                    month.Expanded = true;
                this.months.Add(Date.ToString("MMMM yyyy"), month);
                month.Add(Item,expandedLabels);
            }
            else
                this.months[Date.ToString("MMMM yyyy")].Add(Item,expandedLabels);
        }
    }
}
