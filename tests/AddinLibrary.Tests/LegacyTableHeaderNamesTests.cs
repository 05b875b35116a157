using System.Collections.Generic;
using AddinInterfaces.Draw;
using AddinInterfaces.Models;
using Xunit;

namespace AddinLibrary.Tests
{
    /// <summary>AddinInterfaces legacy table header names: the table widget names on a table's header cells, read from the workbook.</summary>
    public class LegacyTableHeaderNamesTests
    {
        private readonly DrawHost _host = new DrawHost();

        [Fact]
        public void HeaderNamesOfTheTableAreCollected()
        {
            var sheet = _host.Sheet;
            sheet.Range["B2:C2"].Value2 = new object[,] { { "Region", "Jan" } };
            var table = sheet.ListObjects.Add(Microsoft.Office.Interop.Excel.XlListObjectSourceType.xlSrcRange, sheet.Range["B2:C4"]);
            var other = (Microsoft.Office.Interop.Excel.Worksheet)_host.Book.Worksheets.Add();
            var names = _host.Book.Names;
            names.Add("dr_tbl_col_7_1", sheet.Range["B2"]);
            sheet.Names.Add("dr_tbl_pvt_7_2_abc", sheet.Range["C2"]);
            names.Add("my_header", sheet.Range["C2"]);             // not a table widget name
            names.Add("dr_tbl_col_7_9", sheet.Range["B3"]);        // a data row
            names.Add("dr_tbl_col_7_8", sheet.Range["B2:C2"]);     // more than one cell
            names.Add("dr_tbl_col_7_6", other.Range["B2"]);        // another sheet
            names.Add("dr_tbl_col_7_5", "=Sheet1!#REF!");           // broken

            var found = LegacyTableHeaderNames.Collect(_host.Book, table);

            Assert.Equal(new[] { new KeyValuePair<int, string>(1, "dr_tbl_col_7_1"), new KeyValuePair<int, string>(2, "dr_tbl_pvt_7_2_abc") }, found);
            Assert.Equal(LegacyStampNewImplGate.Verdict.Admitted, LegacyStampNewImplGate.Evaluate(7, 2, found));
        }

        [Fact]
        public void NameThatIsNoRangeFailsTheScan()
        {
            var table = _host.Sheet.ListObjects.Add(Microsoft.Office.Interop.Excel.XlListObjectSourceType.xlSrcRange, _host.Sheet.Range["A1:B2"]);
            _host.Book.Names.Add("dr_tbl_col_7_1", "=42");

            Assert.Null(LegacyTableHeaderNames.Collect(_host.Book, table));
            Assert.True(LegacyTableHeaderNames.IsBrokenReference("=Sheet1!#ref!"));
        }
    }
}
