/*
 * Holds the data for one slider entry and builds its SliderItem button lazily, on the first read
 * of InstantiatedSliderItem, owned by UISystemController.SliderControl. Until then Expanded,
 * HeatMapValue and SnapshotLabel are only cached; afterwards their setters also push each change
 * to the live item. Dispose releases the button and clears the reference, so a later read builds a
 * fresh one from the cached values.
 */
using Fenriro.Common;

namespace Fenriro.Interface
{
    public class SliderItemStub
    {
        private bool expanded = false;
        private int heatMapValue;
        private string snapshotLabel;
        private string snapshotRoot;
        private XMLResults xmlResults;
        private ActiveModeType mode;

        public bool Expanded
        {
            get
            {
                return expanded;
            }
            set
            {
                expanded = value;
                if (Instantiated)
                {
                    item.Expanded = expanded;
                }
            }
        }

        public int HeatMapValue
        {
            get
            {
                return heatMapValue;
            }
            set
            {
                heatMapValue = value;
                if (Instantiated)
                {
                    item.HeatMapValue = heatMapValue;
                }
            }
        }

        public string SnapshotLabel
        {
            get
            {
                return snapshotLabel;
            }
            set
            {
                snapshotLabel = value;
                if (Instantiated)
                {
                    item.Label = snapshotLabel;
                }
            }
        }

        public string SnapshotRoot
        {
            get
            {
                return snapshotRoot;
            }
        }

        public XMLResults Snapshot
        {
            get
            {
                return xmlResults;
            }
        }

        public ActiveModeType Mode
        {
            get
            {
                return mode;
            }
        }


        SliderItem item;
        public SliderItem InstantiatedSliderItem
        {
            get
            {
                if (item == null)
                {
                    // The label, root, mode and snapshot go through the constructor. The heat
                    // value is applied afterwards, once mode and snapshot are set, because
                    // SetupHeatMapValue checks both.
                    item = new SliderItem(UISystemController.SliderControl, SnapshotLabel, SnapshotRoot, Mode, Snapshot);
                    item.HeatMapValue = heatMapValue;

                    // Expanded is copied only for a History entry with no snapshot, the only case
                    // where ToggleMode shows the expand icon; for other items its setter would
                    // overwrite their icon.
                    if (Snapshot == null && Mode == ActiveModeType.History)
                    {
                        item.Expanded = expanded;
                    }
                }
                return item;
            }
        }

        public bool Instantiated
        {
            get
            {
                return !(item == null);
            }
        }

        public void Dispose()
        {
            if (item != null)
            {
                item.Dispose();
                // Clearing the field makes Instantiated false, so the setters stop forwarding to
                // the disposed button.
                item = null;
            }
        }

        public SliderItemStub(string SnapshotLabel, string SnapshotRoot, XMLResults xmlResults, ActiveModeType Mode)
        {
            snapshotLabel = SnapshotLabel;
            snapshotRoot = SnapshotRoot;
            this.xmlResults = xmlResults;
            mode = Mode;
        }
    }
}
