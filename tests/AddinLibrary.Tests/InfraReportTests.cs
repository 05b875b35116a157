using System.Collections.Generic;
using System.Linq;
using TalveZo.DotNet.Infra.Abstracts;
using TalveZo.DotNet.Infra.Services;
using TalveZo.Dotnet.Infra.Services;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Models.ReportBuilder;
using Talvezo.DotNet.Utils.Json;
using Xunit;
using IStyleWrapperOf = Talvezo.DotNet.Infra.Abstracts.IStyleWrapper<AddinLibrary.Tests.Book, AddinLibrary.Tests.Style>;

namespace AddinLibrary.Tests
{
    // A small in-memory sheet, handed to the library through its wrapper interfaces as the add-in's host would.
    public class Book { public Dictionary<string, Style> Styles = new Dictionary<string, Style>(); }
    public class Style { public string Name; }
    public class Sheet { public string Name = "Report"; public Book Book = new Book(); public Dictionary<(int, int), Cell> Cells = new Dictionary<(int, int), Cell>(); }
    public class Cell { public int Row, Col; public object Value; public string Formula; public DataType? Type; public object Style; }

    public class SheetWrappers : ICellWrapper<Sheet, Cell, Style>, IRangeWrapper<List<Cell>, Sheet, Cell>, IWorksheetWrapper<Book, Sheet, Cell>, IStyleWrapperOf, IOffsetAddressProvider<Sheet>
    {
        public string GetFullAddress(Cell c) => $"R{c.Row}C{c.Col}";
        public bool IsFormula(Cell c) => !string.IsNullOrEmpty(c.Formula);
        public string GetFormula(Cell c) => c.Formula;
        public void SetFormula(Cell c, string formula) => c.Formula = formula;
        public Cell GetCell(Sheet ws, int row, int col) => ws.Cells.TryGetValue((row, col), out var c) ? c : ws.Cells[(row, col)] = new Cell { Row = row, Col = col };
        public void SetValue(Cell c, object value) => c.Value = value;
        public void PutValue(Cell c, object value) => c.Value = value;
        public void PutValue(Cell c, object value, DataType dataType) { c.Value = value; c.Type = dataType; }
        public object GetValue(Cell c) => c.Value;
        public string GetStringValue(Cell c) => c.Value?.ToString();
        public void SetStyle(Cell c, Style style) => c.Style = style;
        public void SetStyle(Cell c, ReportBuilderCellStyleData styleData, ReportBuilderCellData cellData, bool setCustomStyle) => c.Style ??= (styleData, setCustomStyle);
        public Style GetStyle(Cell c) => c.Style as Style;
        public void SetConditionalFormatting(Cell c, ReportBuilderIconSetConditionalFormattingData cf) { }
        public IEnumerable<Cell> GetCells(List<Cell> range) => range;
        public Sheet GetWorksheet(List<Cell> range) => Sheets[0];
        public Book GetWorkbook(Sheet ws) => ws.Book;
        public string GetName(Sheet ws) => ws.Name;
        public Style AddOrUpdateStyle(Book wb, string name, ReportBuilderCellStyleData data) => wb.Styles[name] = new Style { Name = name };
        public string GetOffsetAddress(Sheet ws, string nameRange, ReportBuilderFormulaAddress a) => $"OFFSET({nameRange},{a.RowOffset},{a.ColumnOffset})";

        public List<Sheet> Sheets = new List<Sheet> { new Sheet() };
    }

    public class ReportFormulaBuilderTests
    {
        private static ReportBuilderFormulaParameter Address(string kind, string refId, int? row = 1, int? col = 0) =>
            new ReportBuilderFormulaParameter { Type = "address", Address = new ReportBuilderFormulaAddress { Kind = kind, RefId = refId, RowOffset = row, ColumnOffset = col } };
        private static ReportBuilderFormulaParameter Delimiter(string d) => new ReportBuilderFormulaParameter { Type = "delimiter", Delimiter = d };

        internal static ReportBuilderFormula SumOfRowAndColumn() => new ReportBuilderFormula
        {
            Function = "SUM",
            Parameters = { Address("row", "r1"), Delimiter(","), Address("column", "c2", 0, 3), Delimiter(","),
                new ReportBuilderFormulaParameter { Type = "formula", Formula = new ReportBuilderFormula { Function = "ABS", Parameters = { new ReportBuilderFormulaParameter { Type = "value", Value = -5 } } } } }
        };

        private readonly ReportFormulaBuilder<Sheet> _builder = new ReportFormulaBuilder<Sheet>(new ReportNameRangesProvider(), new BudgetNameRangesProvider(), new SheetWrappers());

        [Fact]
        public void BuildsReportAndBudgetFormulasFromNameRanges()
        {
            Assert.Equal("=SUM(OFFSET(dr_report_7_row_r1,1,0),OFFSET(dr_report_7_column_c2,0,3),ABS(-5))",
                _builder.BuildFormula(new Sheet(), SumOfRowAndColumn(), 7, "report"));
            Assert.Equal("SUM(OFFSET(dr_budget_7_row_r1,1,0),OFFSET(dr_budget_7_column_c2,0,3),ABS(-5))",
                _builder.BuildFormula(new Sheet(), SumOfRowAndColumn(), 7, "budget", useEqualsPrefix: false));
        }

        [Fact]
        public void UnresolvableOrUnknownParametersAddNothing()
        {
            var f = new ReportBuilderFormula { Function = "MAX", Parameters = { Address("row", "r1"), Delimiter(" "), Address("row", null),
                new ReportBuilderFormulaParameter { Type = "lookup", Value = 1 }, new ReportBuilderFormulaParameter { Type = "value" }, Address("row", "r2", row: null) } };
            Assert.Equal("=MAX(OFFSET(dr_report_7_row_r1,1,0))", _builder.BuildFormula(new Sheet(), f, 7, "report"));
            Assert.Null(_builder.BuildFormula(new Sheet(), null, 7, "report"));
        }
    }

    public class ReportDataUpdaterTests
    {
        private readonly SheetWrappers _w = new SheetWrappers();
        private readonly ReportDataUpdater<Book, Sheet, List<Cell>, Cell, Style> _updater;

        public ReportDataUpdaterTests()
        {
            var builder = new ReportFormulaBuilder<Sheet>(new ReportNameRangesProvider(), new BudgetNameRangesProvider(), _w);
            _updater = new ReportDataUpdater<Book, Sheet, List<Cell>, Cell, Style>(builder, _w, _w, _w, _w);
        }

        [Fact]
        public void ComplexFormulaIsStoredThenExtractedIntoTheCellFormula()
        {
            var sheet = _w.Sheets[0];
            var cell = _updater.TrySetCellData(sheet, new ReportBuilderCellData { ComplexFormula = ReportFormulaBuilderTests.SumOfRowAndColumn() }, 2, 3, 7);
            Assert.StartsWith("{\"function\":\"SUM\"", (string)cell.Value);

            _updater.ExtractComplexFormulas(new List<Cell> { cell }, 7, "report");
            Assert.Equal("=SUM(OFFSET(dr_report_7_row_r1,1,0),OFFSET(dr_report_7_column_c2,0,3),ABS(-5))", cell.Formula);
        }

        [Fact]
        public void LongComplexFormulaIsCompressedAndStillExtracted()
        {
            var rnd = new System.Random(1);
            var longText = "\"" + string.Concat(Enumerable.Range(0, 1200).Select(_ => rnd.Next(10000000, 99999999))) + "\"";
            var f = new ReportBuilderFormula { Function = "LEN", Parameters = { new ReportBuilderFormulaParameter { Type = "value", Value = longText } } };
            var cell = _updater.TrySetCellData(_w.Sheets[0], new ReportBuilderCellData { ComplexFormula = f }, 1, 1, 7);
            Assert.False(((string)cell.Value).StartsWith("{"));

            _updater.ExtractComplexFormulas(new List<Cell> { cell }, 7, "report");
            Assert.Equal("=LEN(" + longText + ")", cell.Formula);
        }

        [Fact]
        public void PlainValueIsPutWithItsTypeAndStyled()
        {
            var cell = _updater.TrySetCellData(_w.Sheets[0], new ReportBuilderCellData { Value = 42, Type = "Integer" }, 1, 2, 7, formatCells: true);
            Assert.Equal(42, cell.Value);
            Assert.Equal(DataType.Integer, cell.Type);
            Assert.Equal(((ReportBuilderCellStyleData)null, false), cell.Style);
            Assert.Null(_updater.TrySetCellData(_w.Sheets[0], null, 1, 2, 7));
        }

        [Fact]
        public void CustomThemeStyleIsAddedToTheWorkbook()
        {
            var theme = new ReportBuilderThemeData { ApplyAsCustom = true, CellStyles = new Talvezo.DotNet.Utils.Extensions.DictionaryBaseStringNoCaseRef<ReportBuilderCellStyleData> { ["Header"] = new ReportBuilderCellStyleData() } };
            var cell = _updater.TrySetCellData(_w.Sheets[0], new ReportBuilderCellData { Value = "Title", Type = "Text", Style = "header" }, 1, 1, 7, true, theme);
            Assert.Equal("header", ((Style)cell.Style).Name);
            Assert.Same(cell.Style, _w.Sheets[0].Book.Styles["header"]);
        }

        [Fact]
        public void UserCellsAreWrittenAsActionsAndAppliedOnExtract()
        {
            var sheet = _w.Sheets[0];
            var user = _updater.TrySetCellData(sheet, new ReportBuilderCellData { IsUserCell = true, Actions = new ReportBuilderCellDataActions { IsUserCell = true, Formula = "=B1*2" } }, 1, 1, 7);
            var clean = _w.GetCell(sheet, 1, 2);
            clean.Value = new ReportBuilderCellDataActions { CleanCell = true }.Serialize();
            clean.Formula = "=OLD()";
            var plain = _w.GetCell(sheet, 1, 3);
            plain.Value = "text";

            var userCells = _updater.ExtractUserCellsSetData(new List<Cell> { user, clean, plain }, 7);

            Assert.Equal(new[] { user }, userCells);
            Assert.Equal("=B1*2", user.Formula);
            Assert.Null(clean.Formula);
            Assert.Null(clean.Value);
            Assert.Equal("text", plain.Value);
        }
    }
}
