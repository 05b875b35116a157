using System;
using AddinInterfaces.ExcelWrappers;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace AddinLibrary.Tests
{
    /// <summary>AddinInterfaces Excel wrappers (the seam over named ranges, cells and columns) on the stand-in workbook.</summary>
    public class ExcelWrapperTests
    {
        static ExcelWrapperTests() => ExcelStandIn.Init();

        private readonly Worksheet _sheet = ExcelStandIn.NewSheet();
        private Workbook Book => (Workbook)_sheet.Parent;

        [Fact]
        public void NamedRangeGivesCellsColumnsAndOffsets()
        {
            Book.Names.Add("dr_data", "=Sheet1!$B$2:$C$4");
            _sheet.Range["B2"].Value2 = 7.0;
            _sheet.Range["C4"].Formula = "=B2*2";
            IAppContext app = new ExcelAppContext(Book);

            var area = app.GetNamedRange("dr_data");
            Assert.Equal((3, 2, "$B$2:$C$4"), (area.RowCount, area.ColumnCount, area.Address));
            Assert.Equal(7.0, area.GetCell(0, 0).Value2);
            Assert.Equal("=R[-2]C[-1]*2", area.GetCell(2, 1).FormulaR1C1);
            Assert.True(area.GetCell(2, 1).HasFormulaValue());
            Assert.Equal("$C$3:$D$3", area.Offset(1, 1, 1, 2).Address);
            Assert.Throws<ArgumentOutOfRangeException>(() => area.GetCell(3, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => area.GetColumn(2));

            var cell = area.GetCell(1, 1);
            cell.NumberFormat = "0.00";
            cell.Value2 = "x";
            cell.ClearContents();
            Assert.Equal((null, "0.00"), (_sheet.Range["C3"].Value2, (string)_sheet.Range["C3"].NumberFormat));
        }

        [Fact]
        public void ColumnWritesValuesAsTextThenRestoresItsFormat()
        {
            Book.Names.Add("dr_col", "=Sheet1!$A$1:$A$3");
            _sheet.Range["A1:A3"].NumberFormat = "General";
            var column = new ExcelAppContext(Book).GetNamedRange("dr_col").GetColumn(0);

            column.Offset(1, 2).SetValues(new object[,] { { "007" }, { "008" } }, "@", null);
            Assert.Equal(("007", "General"), (_sheet.Range["A2"].Value2, (string)_sheet.Range["A2"].NumberFormat));

            column.SetFormulas(new object[,] { { "=1" }, { "=R[-1]C+1" }, { "=R[-1]C+1" } });
            Assert.Equal("=A2+1", _sheet.Range["A3"].Formula);
            Assert.Equal(3, column.RowCount);
            column.GetCell(0).ClearContents();
            Assert.Null(_sheet.Range["A1"].Value2);
            Assert.Throws<ArgumentNullException>(() => column.SetValues(null, null, null));
        }

        [Fact]
        public void SheetScopedNamesAndMissingNames()
        {
            _sheet.Names.Add("local_only", "=Sheet1!$D$1");
            var app = new ExcelAppContext(Book);

            Assert.Equal("$D$1", app.GetNamedRange("local_only").Address);
            var missing = Assert.Throws<InvalidOperationException>(() => app.GetNamedRange("nope"));
            Assert.Equal("Failed to get named range 'nope'.", missing.Message);
            Assert.Throws<ArgumentNullException>(() => app.GetNamedRange(" "));
            Assert.Throws<ArgumentNullException>(() => new ExcelAppContext(null));
        }

        [Fact]
        public void ProtectSheetLocksAndUnlocksTheAreasSheet()
        {
            Book.Names.Add("dr_data", "=Sheet1!$B$2:$C$4");
            var app = new ExcelAppContext(Book);
            var area = app.GetNamedRange("dr_data");

            app.ProtectSheet(area, true);
            Assert.True(_sheet.ProtectContents);
            Assert.ThrowsAny<Exception>(() => area.GetCell(0, 0).Value2 = 1.0);

            app.ProtectSheet(area, false);
            area.GetCell(0, 0).Value2 = 1.0;
            Assert.Equal(1.0, _sheet.Range["B2"].Value2);
            Assert.Throws<ArgumentException>(() => app.ProtectSheet(null, true));
        }

        [Fact]
        public void NamesWrapperReadsAndDeletesWorkbookNames()
        {
            Book.Names.Add("dr_a", "=Sheet1!$A$1");
            var names = new WorkbookWrapper(Book).Names;

            var name = names.Item("dr_a");
            Assert.Equal((1, "dr_a", "=Sheet1!$A$1"), (names.Count, name.Name, (string)name.RefersTo));
            Assert.Equal("dr_a", names.Item(1).Name);
            name.Delete();
            Assert.Equal(0, names.Count);
        }
    }
}
