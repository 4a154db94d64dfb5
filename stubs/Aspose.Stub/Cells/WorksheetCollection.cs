// Stand-in for Aspose.Cells.WorksheetCollection (Aspose.Cells.dll): the sheets of a workbook.
using System;

namespace Aspose.Cells
{
    public class WorksheetCollection
    {
        private readonly int count;

        internal WorksheetCollection(int Count)
        {
            count = Count;
        }

        public int Count
        {
            get { return count; }
        }

        public Worksheet this[int Index]
        {
            get
            {
                if (Index < 0 || Index >= count) throw new ArgumentOutOfRangeException("Index");
                // Each read returns a new Worksheet, unlike Aspose.Cells, which returns the
                // workbook's stored sheet.
                return new Worksheet();
            }
        }
    }
}
