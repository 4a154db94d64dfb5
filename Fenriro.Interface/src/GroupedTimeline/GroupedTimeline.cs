/*
 * Sorts timeline entries into nested groups by how far their snapshot time lies from today, and
 * flattens those groups into the slider item list. Add puts each SliderItemStub into one top-level
 * bucket: a "Today" or weekday day group for the current week, a month group for one of the three
 * previous weeks, last month or another month of this year, or a year group for any other year.
 * Expand toggles groups by label and records the label in expandedLabels, which survives Clear, so
 * groups rebuilt later come back expanded. GenerateSliderItemList refreshes ValidSliderItems only
 * when it is called, so it must follow any Add or Expand calls.
 */
using System.Collections.Generic;
using System;
using System.Globalization;

namespace Fenriro.Interface.GroupedTimeline
{
    class GroupedTimeline
    {
        /// <summary>
        /// Keys are the labels of expanded groups; the values are not read here.
        /// </summary>
        private Dictionary<string, string> expandedLabels = new Dictionary<string, string>();
        /// <summary>
        /// Output of GenerateSliderItemList, handed out through ValidSliderItems.
        /// </summary>
        private List<SliderItem> items = new List<SliderItem>();

        private Dictionary<string, GroupedTimelineSnapshot> snapshots = new Dictionary<string, GroupedTimelineSnapshot>();
        /// <summary>
        /// Top-level groups keyed by label, so an item with an existing label joins that group
        /// instead of creating another.
        /// </summary>
        private Dictionary<string, GroupedTimelineDay> days = new Dictionary<string, GroupedTimelineDay>();
        private Dictionary<string, GroupedTimelineMonth> months = new Dictionary<string, GroupedTimelineMonth>();
        private Dictionary<string, GroupedTimelineYear> years = new Dictionary<string, GroupedTimelineYear>();

        /// <summary>
        /// Returns the same list that GenerateSliderItemList clears and refills, so a caller
        /// holding it sees the new contents. Assigning a list makes that list the one refilled.
        /// </summary>
        public List<SliderItem> ValidSliderItems
        {
            get
            {
                return items;
            }
            set
            {
                items = value;
            }
        }

        public void Clear()
        {
            // Clears every group before dropping the dictionaries. expandedLabels is kept, so a
            // rebuilt timeline reopens the same groups.
            items.Clear();
            foreach (GroupedTimelineSnapshot s in snapshots.Values)
            {
                s.Clear();
            }

            foreach (GroupedTimelineDay d in days.Values)
            {
                d.Clear();
            }

            foreach (GroupedTimelineMonth m in months.Values)
            {
                m.Clear();
            }

            foreach (GroupedTimelineYear y in years.Values)
            {
                y.Clear();
            }

            snapshots.Clear();
            days.Clear();
            months.Clear();
            years.Clear();

        }

        public void Add(SliderItemStub Item)
        {
            DateTime snapDate = Item.Snapshot.SnapshotTime;

            CultureInfo cul = CultureInfo.CurrentCulture;
            // Weeks start on Monday, and week 1 begins on the first day of the year. Numbers
            // restart every year, which is why each week test also compares years.
            int week = cul.Calendar.GetWeekOfYear(snapDate, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Monday);
            int nowWeek = cul.Calendar.GetWeekOfYear(DateTime.Today, System.Globalization.CalendarWeekRule.FirstDay, DayOfWeek.Monday);


            // If snap shot is from today
            if (snapDate.Date == DateTime.Today && week == nowWeek)
            {
                // A same-date snapshot also passes the week, month and year tests, so it goes into
                // the "Today" group.
                if (snapDate.Month == DateTime.Today.Month)
                {
                    if (snapDate.Year == DateTime.Today.Year)
                    {
                        // The first item with a label creates the group and restores its expanded
                        // state from expandedLabels before the item is added.
                        if (!days.ContainsKey("Today"))
                        {
                            GroupedTimelineDay d = new GroupedTimelineDay();
                            d.Label = "Today";
                            if (expandedLabels.ContainsKey(d.Label))
                            {
                                d.Expanded = true;
                            }
                            days.Add("Today", d);
                            d.Add(Item, expandedLabels, true, "");
                        }
                        else
                        {
                            days["Today"].Add(Item, expandedLabels, true, "");
                        }
                        return;
                    }
                }

            }
            // If snapshot is from this week
            if (week == nowWeek)
            {
                // A snapshot from this week but the previous month fails here and falls through to
                // the later tests. For example, the Monday before a Wednesday that is the 2nd
                // skips the week tests and lands in "Last Month".
                if (snapDate.Month == DateTime.Today.Month)
                {
                    if (snapDate.Year == DateTime.Today.Year)
                    {
                        if (!days.ContainsKey(snapDate.DayOfWeek.ToString()))
                        {
                            GroupedTimelineDay d = new GroupedTimelineDay();
                            d.Label = snapDate.DayOfWeek.ToString();
                            if (expandedLabels.ContainsKey(d.Label))
                            {
                                d.Expanded = true;
                            }
                            days.Add(snapDate.DayOfWeek.ToString(), d);
                            d.Add(Item, expandedLabels, true, snapDate.DayOfWeek.ToString());
                        }
                        else
                        {
                            days[snapDate.DayOfWeek.ToString()].Add(Item, expandedLabels, true, snapDate.DayOfWeek.ToString());
                        }
                        return;
                    }
                }

            }

            // if snapshot is from last week
            if (week == (nowWeek - 1))
            {
                // The nowWeek - 1, - 2 and - 3 tests never reach back across a year boundary; such
                // snapshots fail the year test and end in a year group.
                if (snapDate.Year == DateTime.Today.Year)
                {
                    if (!months.ContainsKey("Last Week"))
                    {
                        GroupedTimelineMonth m = new GroupedTimelineMonth();
                        m.Label = "Last Week";
                        if (expandedLabels.ContainsKey(m.Label))
                        {
                            m.Expanded = true;
                        }
                        months.Add("Last Week", m);
                        m.Add(Item, expandedLabels);
                    }
                    else
                    {
                        months["Last Week"].Add(Item, expandedLabels);
                    }
                    return;
                }
            }
            if (week == (nowWeek - 2))
            {
                if (snapDate.Year == DateTime.Today.Year)
                {
                    if (!months.ContainsKey("Two Weeks Ago"))
                    {
                        GroupedTimelineMonth m = new GroupedTimelineMonth();
                        m.Label = "Two Weeks Ago";
                        if (expandedLabels.ContainsKey(m.Label))
                        {
                            m.Expanded = true;
                        }
                        months.Add("Two Weeks Ago", m);
                        m.Add(Item, expandedLabels);
                    }
                    else
                    {
                        months["Two Weeks Ago"].Add(Item, expandedLabels);
                    }
                    return;
                }
            }
            if (week == (nowWeek - 3))
            {
                if (snapDate.Year == DateTime.Today.Year)
                {
                    if (!months.ContainsKey("Three Weeks Ago"))
                    {
                        GroupedTimelineMonth m = new GroupedTimelineMonth();
                        m.Label = "Three Weeks Ago";
                        if (expandedLabels.ContainsKey(m.Label))
                        {
                            m.Expanded = true;
                        }
                        months.Add("Three Weeks Ago", m);
                        m.Add(Item, expandedLabels);
                    }
                    else
                    {
                        months["Three Weeks Ago"].Add(Item, expandedLabels);
                    }
                    return;
                }
            }


            // if snapshot is from last month
            if (snapDate.Month == (DateTime.Today.Month - 1))
            {
                // In January, Month - 1 is 0, which matches no month; December snapshots come from
                // another year anyway.
                if (snapDate.Year == DateTime.Today.Year)
                {
                    if (!months.ContainsKey("Last Month"))
                    {
                        GroupedTimelineMonth m = new GroupedTimelineMonth();
                        m.Label = "Last Month";
                        if (expandedLabels.ContainsKey(m.Label))
                        {
                            m.Expanded = true;
                        }
                        months.Add("Last Month", m);
                        m.Add(Item, expandedLabels);
                    }
                    else
                    {
                        months["Last Month"].Add(Item, expandedLabels);
                    }
                    return;
                }
            }
            // if snapshot is from this year but not last month
            if (snapDate.Year == DateTime.Today.Year)
            {
                // Label and key are the month name and four-digit year in the current culture, so
                // items from the same month share one group.
                if (!months.ContainsKey(snapDate.ToString("MMMM yyyy")))
                {
                    GroupedTimelineMonth m = new GroupedTimelineMonth();
                    m.Label = snapDate.ToString("MMMM yyyy");
                    if (expandedLabels.ContainsKey(m.Label))
                    {
                        m.Expanded = true;
                    }
                    months.Add(snapDate.ToString("MMMM yyyy"), m);
                    m.Add(Item, expandedLabels);
                }
                else
                {
                    months[snapDate.ToString("MMMM yyyy")].Add(Item, expandedLabels);
                }
                return;
            }


            // if snapshot is from any other year
            if (!years.ContainsKey(snapDate.ToString("yyyy")))
            {
                // Any snapshot from a different calendar year ends here, keyed by its four-digit
                // year.
                GroupedTimelineYear y = new GroupedTimelineYear();
                y.Label = snapDate.ToString("yyyy");
                if (expandedLabels.ContainsKey(y.Label))
                {
                    y.Expanded = true;
                }
                years.Add(snapDate.ToString("yyyy"), y);
                y.Add(Item, expandedLabels);
            }
            else
            {
                years[snapDate.ToString("yyyy")].Add(Item, expandedLabels);
            }
        }

        public void GenerateSliderItemList()
        {
            // Rebuilds items as a pre-order walk: each group adds its own item, then its children
            // only when expanded, so a collapsed group hides everything below it. Top-level order
            // is snapshots, days, months, then years, each in its dictionary's enumeration order.
            items.Clear();
            
            foreach (GroupedTimelineSnapshot s in snapshots.Values)
            {
                items.Add(s.Item.InstantiatedSliderItem);
            }

            foreach (GroupedTimelineDay d in days.Values)
            {
                if (!d.Expanded)
                {
                    items.Add(d.Item.InstantiatedSliderItem);
                }
                else
                {
                    items.Add(d.Item.InstantiatedSliderItem);
                    foreach (GroupedTimelineSnapshot s in d.Snapshots.Values)
                    {
                        items.Add(s.Item.InstantiatedSliderItem);
                    }
                }
            }

            foreach (GroupedTimelineMonth m in months.Values)
            {
                if (!m.Expanded)
                {
                    items.Add(m.Item.InstantiatedSliderItem);
                }
                else
                {
                    items.Add(m.Item.InstantiatedSliderItem);
                    foreach (GroupedTimelineDay d in m.Days.Values)
                    {
                        if (!d.Expanded)
                        {
                            items.Add(d.Item.InstantiatedSliderItem);
                        }
                        else
                        {
                            items.Add(d.Item.InstantiatedSliderItem);
                            foreach (GroupedTimelineSnapshot s in d.Snapshots.Values)
                            {
                                items.Add(s.Item.InstantiatedSliderItem);
                            }
                        }
                    }
                }
            }

            foreach (GroupedTimelineYear y in years.Values)
            {
                if (!y.Expanded)
                {
                    items.Add(y.Item.InstantiatedSliderItem);
                }
                else
                {
                    items.Add(y.Item.InstantiatedSliderItem);
                    foreach (GroupedTimelineMonth m in y.Months.Values)
                    {
                        if (!m.Expanded)
                        {
                            items.Add(m.Item.InstantiatedSliderItem);
                        }
                        else
                        {
                            items.Add(m.Item.InstantiatedSliderItem);
                            foreach (GroupedTimelineDay d in m.Days.Values)
                            {
                                if (!d.Expanded)
                                {
                                    items.Add(d.Item.InstantiatedSliderItem);
                                }
                                else
                                {
                                    items.Add(d.Item.InstantiatedSliderItem);
                                    foreach (GroupedTimelineSnapshot s in d.Snapshots.Values)
                                    {
                                        items.Add(s.Item.InstantiatedSliderItem);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public void Expand(string Label)
        {
            // Toggles rather than sets, so a second call with the same label collapses the group
            // again. expandedLabels and the Expanded flags flip together, and every group with
            // that label flips at any depth, not just the first.
            if (!expandedLabels.ContainsKey(Label))
            {
                expandedLabels.Add(Label, "");
            }
            else
            {
                expandedLabels.Remove(Label);
            }

            foreach (GroupedTimelineDay d in days.Values)
            {
                if (d.Label == Label)
                {
                    d.Expanded = !d.Expanded;
                }
            }

            foreach (GroupedTimelineMonth m in months.Values)
            {
                if (m.Label == Label)
                {
                    m.Expanded = !m.Expanded;
                }
                foreach (GroupedTimelineDay d in m.Days.Values)
                {
                    if (d.Label == Label)
                    {
                        d.Expanded = !d.Expanded;
                    }
                }
            }

            foreach (GroupedTimelineYear y in years.Values)
            {
                if (y.Label == Label)
                {
                    y.Expanded = !y.Expanded;
                }
                foreach (GroupedTimelineMonth m in y.Months.Values)
                {
                    if (m.Label == Label)
                    {
                        m.Expanded = !m.Expanded;
                    }
                    foreach (GroupedTimelineDay d in m.Days.Values)
                    {
                        if (d.Label == Label)
                        {
                            d.Expanded = !d.Expanded;
                        }
                    }
                }
            }
        }

    }
}
