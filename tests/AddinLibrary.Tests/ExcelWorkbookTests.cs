using System.Linq;
using ExcelExtensions;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace AddinLibrary.Tests
{
    /// <summary>ExcelExtensions workbook, worksheet, name, table, sort, filter and protection jobs on a stand-in workbook.</summary>
    public class ExcelWorkbookTests
    {
        static ExcelWorkbookTests() => ExcelStandIn.Init();

        private static ListObject NewTable(Worksheet ws)
        {
            ws.Range["A1:B4"].Value = new object[,] { { "Name", "Amount" }, { "b", 2 }, { "c", 3 }, { "a", 1 } };
            return ws.ListObjects.Add(XlListObjectSourceType.xlSrcRange, ws.Range["A1:B4"], null, XlYesNoGuess.xlYes);
        }

        [Fact]
        public void WorkbookSheetsAndNames()
        {
            var ws = ExcelStandIn.NewSheet();
            Workbook wb = ws.Parent;
            ws.Range["A1"].Value = "kept";

            Worksheet hidden = wb.GetOrCreateVeryHiddenSheet("__data");
            Assert.Equal(XlSheetVisibility.xlSheetVeryHidden, hidden.Visible);
            Assert.Equal("Sheet1", wb.ActiveSheet.Name);
            Assert.Same(hidden, wb.GetOrCreateSheet("__data"));
            Assert.Equal(2, wb.Worksheets.Count);

            _Worksheet copy = wb.CopyWorksheet(ws, wb.GetLastSheet(), "Copy", visible: false);
            Assert.Equal("kept", copy.Range["A1"].Value);
            Assert.Equal(XlSheetVisibility.xlSheetVeryHidden, copy.Visible);
            Assert.Equal(new[] { "Sheet1", "__data", "Copy" }, wb.TryGetWorksheetsNames());
            Assert.Null(wb.TryGetWorksheetByName("Missing"));

            wb.Names.Add("dr_total", "=Copy!$A$1:$B$2");
            Assert.True(wb.DoesRangeExistsInNameRange("dr_total", copy.Range["A1:B2"]));
            Assert.False(wb.DoesRangeExistsInNameRange("dr_total", copy.Range["A1"]));
            Assert.Null(wb.TryGetNamedValue("dr_missing"));

            Name total = wb.TryGetNamedValue("dr_total");
            Assert.True(total.ContainsSheetName("Copy"));
            wb.TryDeleteSheetByName("Copy");
            Assert.True(total.ContainsDeletedSheetName());
            Assert.True(total.SafeDelete());
            Assert.Equal(0, wb.Names.Count);
        }

        [Fact]
        public void WorksheetRangesAndGroups()
        {
            _Worksheet ws = ExcelStandIn.NewSheet();
            ws.Range["A2"].Value = "row";

            Assert.Equal("$B$2:$C$4", ws.TryCreateRange(2, 2, 4, 3).TryGetAddress());
            Assert.Null(ws.TryCreateRange(0, 1, 1, 1));
            Assert.Null(ws.TryCreateRange(3, 1, 2, 1));
            Assert.Equal("$A$1:$C$5", ws.TryCreateRangeFromAddress("A1:C5").TryGetAddress());
            Assert.Null(ws.TryCreateRangeFromAddress("A1:B2:C3"));
            _Worksheet quoted = ws.Parent.Worksheets.Add();
            quoted.Name = "It's";
            Assert.Equal("='It''s'!A1", quoted.SheetReferenceAddress("A1"));
            Assert.Equal(3, ws.GetNextEmptyRowIndex());

            Assert.True(ws.GroupColumns(2, 4, isHidden: true));
            Assert.True(ws.AreColumnsGrouped(2, 4, hidden: true));
            Assert.False(ws.GroupColumns(3, 3, false));
            Assert.True(ws.UngroupColumns(2, 4));
            Assert.False(ws.IsAnyColumnGrouped(2, 4));
        }

        [Fact]
        public void ListObjectJobs()
        {
            var ws = ExcelStandIn.NewSheet();
            ListObject table = NewTable(ws);
            table.SafeRenameListObject("dr_table");
            Workbook wb = ws.Parent;

            Assert.Same(table, wb.GetListObjectByName("dr_table"));
            Assert.Null(ws.ListObjects.GetListObjectByName("nope"));
            Assert.Null(table.ListColumns.GetListColumn("nope"));
            ListColumn added = table.ListColumns.TryAddColumn("Hidden", hideColumn: true);
            Assert.Equal("Hidden", ws.Range["C1"].Value);
            Assert.True(ws.Range["C1"].EntireColumn.Hidden);
            Assert.Equal("c", table.ListRows[2].GetListRowCell(1).Value);

            ws.Range["B5"].Formula = "=SUM(B2:B4)";
            ws.Range["C2"].Formula = "=B2*10";
            ws.ListObjects.TryCopyPasteAsValuesForList("dr_table");
            // the stand-in does not calculate, so only the formula's going is checked
            Assert.False(ws.Range["C2"].HasFormulaValue());
            Assert.Equal(2.0, ws.Range["B2"].Value);

            ws.ListObjects.SafeDeleteObjectByName("dr_table");
            Assert.Equal(0, ws.ListObjects.Count);
        }

        [Fact]
        public void SortOptionsRoundTrip()
        {
            var ws = ExcelStandIn.NewSheet();
            ListObject table = NewTable(ws);
            table.Sort.SortFields.Add(table.ListColumns["Name"].Range, XlSortOn.xlSortOnValues, XlSortOrder.xlDescending);

            SortOptions options = table.GetSortOptions();
            Assert.Equal("Name", Assert.Single(options).ColumnName);

            // a saved column the table no longer has is dropped, the others still apply
            options.Insert(0, new SortOption { ColumnName = "Gone", Address = "$D$1:$D$4" });
            table.ApplySortOptions(options);
            Assert.Equal(new object[] { "c", "b", "a" }, ((object[,])table.ListColumns["Name"].DataBodyRange.Value).Cast<object>());

            // a key without its header starts with a number; the fields after it are still read
            table.Sort.SortFields.Clear();
            table.Sort.SortFields.Add(table.ListColumns["Amount"].DataBodyRange, XlSortOn.xlSortOnValues, XlSortOrder.xlAscending);
            table.Sort.SortFields.Add(table.ListColumns["Name"].Range, XlSortOn.xlSortOnValues, XlSortOrder.xlDescending);
            Assert.Equal("Name", table.GetSortOptions().Last().ColumnName);
        }

        [Fact]
        public void FilterOptionsRoundTrip()
        {
            var ws = ExcelStandIn.NewSheet();
            ListObject table = NewTable(ws);
            table.Range.AutoFilter(1, new object[] { "a", "b", "z" }, XlAutoFilterOperator.xlFilterValues);

            FilterOptions options = table.GetFilters();
            Assert.Equal(2, options.Count);
            Assert.Equal("Name", options[0].ColumnName);
            Assert.False(options[1].On);
            Assert.True(ws.Range["A3"].EntireRow.Hidden);

            table.ClearTableFilters();
            Assert.False(ws.Range["A3"].EntireRow.Hidden);
            options.Add(new FilterOption { On = true, ColumnName = "Gone", Criterias = "x" });
            table.ApplyFilterOptions(options);
            Assert.True(ws.Range["A3"].EntireRow.Hidden);
            Assert.False(ws.Range["A4"].EntireRow.Hidden);

            // two comparisons joined by and come back as they were saved
            table.ClearTableFilters();
            table.Range.AutoFilter(2, ">1", XlAutoFilterOperator.xlAnd, "<3");
            options = table.GetFilters();
            table.ClearTableFilters();
            table.ApplyFilterOptions(options);
            Assert.Equal(new[] { false, true, true }, new[] { "A2", "A3", "A4" }.Select(a => (bool)ws.Range[a].EntireRow.Hidden));
        }

        [Fact]
        public void ProtectionHelperLiftsAndRestores()
        {
            _Worksheet ws = ExcelStandIn.NewSheet();
            ws.Protect(AllowSorting: true, AllowFormattingCells: true);

            var helper = new ProtectionHelper(ws);
            helper.TryUnprotect();
            Assert.False(ws.ProtectContents);
            ws.Range["A1"].Value = "edited";
            helper.TryProtect();
            Assert.True(ws.ProtectContents);
            Assert.True(ws.Protection.AllowSorting);
            Assert.True(ws.Protection.AllowFormattingCells);
            Assert.False(ws.Range["A2"].TrySetValue("refused"));

            // an unprotected sheet stays unprotected
            _Worksheet open = ExcelStandIn.NewSheet();
            var none = new ProtectionHelper(open);
            none.TryUnprotect();
            none.TryProtect();
            Assert.False(open.TryGetIsProtected());
        }
    }

}
