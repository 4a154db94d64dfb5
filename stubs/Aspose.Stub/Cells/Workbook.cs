// Stand-in for Aspose.Cells.Workbook (Aspose.Cells.dll): opens a workbook only to count its
// sheets; an .xlsx has one worksheet part a sheet, any other workbook counts as one sheet.
using Fenriro.Stubs.Aspose;

namespace Aspose.Cells
{
    public class Workbook
    {
        private WorksheetCollection worksheets = new WorksheetCollection(0);

        public WorksheetCollection Worksheets
        {
            get { return worksheets; }
        }

        public void Open(string FileName)
        {
            PackageReader.CheckExists(FileName);
            int sheets = PackageReader.CountParts(FileName, @"^xl/worksheets/sheet\d+\.xml$");
            worksheets = new WorksheetCollection(sheets > 0 ? sheets : 1);
        }
    }
}
