using System.Threading;
using ExcelExtensions;
using ExcelExtensions.FeatureFlags;
using Microsoft.Office.Interop.Excel;
using Xunit;

namespace AddinLibrary.Tests
{
    /// <summary>ExcelExtensions RangeExtensions on a stand-in workbook (Book1/Sheet1).</summary>
    [Collection("ExcelFeatureFlags")]
    public class ExcelRangeTests
    {
        static ExcelRangeTests() => ExcelStandIn.Init();

        private static Worksheet NewSheet() => ExcelStandIn.NewSheet();

        [Fact]
        public void ValuesAndFormulas()
        {
            var ws = NewSheet();
            Range block = ws.Range["A1:B2"];
            Assert.True(block.TrySetValue(new object[,] { { 1, "x" }, { 2.5, null } }));
            ws.Range["C1"].TrySetFormula("=A1+A2");

            Assert.Equal(1.0, ws.Range["A1"].Value);
            Assert.Equal("x", ws.Range["B1"].StringValue());
            Assert.True(ws.Range["B2"].IsEmptyCell());
            Assert.True(ws.Range["C1"].HasFormulaValue());
            Assert.False(ws.Range["A1"].HasFormulaValue());
            Assert.Equal("=A1+A2", ws.Range["C1"].TryGetFormula());
            // text is skipped; each number passes through the caller's check
            Assert.Equal(7.0, block.SumRange(v => v * 2, CancellationToken.None));
            Assert.Equal("Sheet1!$A$1:$B$2", block.TryGetFullAddressWithoutExcelName());

            Assert.False(((Range)null).TrySetValue(1));
            Assert.Null(ws.Range["A1"].PrevRow());
        }

        [Fact]
        public void AdjustRangeRowsInsertsAndDeletesRows()
        {
            DynamicRangeFeatureFlags.Initialize(null);
            var ws = NewSheet();
            ws.Range["A2"].Value = "band";
            ws.Range["A9"].Value = "below";
            Range band = ws.Range["A2:B2"];
            band.Name = "dr_band";

            Range grown = band.AdjustRangeRows("dr_band", 5);
            Assert.Equal("$A$2:$B$6", grown.TryGetAddress());
            Assert.Equal("=Sheet1!$A$2:$B$6", ws.Parent.Names.Item("dr_band").RefersTo);
            // rows go in at the last row, so the band's row ends at the bottom
            Assert.Equal("band", ws.Range["A6"].Value);
            Assert.Equal("below", ws.Range["A13"].Value);

            Range shrunk = grown.AdjustRangeRows("dr_band", 2);
            Assert.Equal("$A$2:$B$3", shrunk.TryGetAddress());
            Assert.Equal("below", ws.Range["A10"].Value);

            // a cancelled grow returns null after the first step
            Assert.Null(ws.Range["D1"].AdjustRangeRows(null, 4, i => false));
            Assert.False(shrunk.DeleteBlockOfRows(1));
            Assert.True(shrunk.DeleteBlockOfRows(1, 1));
            Assert.Equal("below", ws.Range["A9"].Value);
        }

        [Fact]
        public void AutoFillCopiesFirstRowFormulas()
        {
            DynamicRangeFeatureFlags.Initialize(null);
            var ws = NewSheet();
            ws.Range["A1:A3"].Value = new object[,] { { 1 }, { 2 }, { 3 } };
            ws.Range["B1"].Formula = "=A1*2";
            ws.Range["C1"].Value = "label";
            ws.Range["C3"].Value = "old";

            ws.Range["B1:C3"].ApplyFirstRowFormattingToRange(onlyFormulas: true, clearContentForNonFilledColumns: true);
            Assert.Equal("=A3*2", ws.Range["B3"].Formula);
            Assert.Null(ws.Range["C3"].Value);

            // without onlyFormulas the row is copied as it is
            ws.Range["C1"].Value = "label";
            ws.Range["C1:C3"].ApplyFirstRowFormattingToRange();
            Assert.Equal("label", ws.Range["C3"].Value);
        }

        [Fact]
        public void ForceChangeFormulaOnATextRangeReentersItsFormulasOnly()
        {
            var ws = NewSheet();
            ws.Range["A1"].Formula = "=1+1";
            ws.Range["A2"].Value = "x";
            Range block = ws.Range["A1:A2"];
            block.NumberFormat = "@";

            Assert.True(block.ForceChangeFormula());
            Assert.Equal("x", ws.Range["A2"].Value);
            Assert.Equal("=1+1 ", ws.Range["A1"].Formula);
            Assert.Equal("@", ws.Range["A1"].NumberFormat);
        }

        [Fact]
        public void TryGetFormulaFindsFunctionWithEnoughOperands()
        {
            var ws = NewSheet();
            Range cell = ws.Range["A1"];
            cell.Formula = "=DR_GET(\"revenue\",B1,2024)+1";

            Assert.NotNull(cell.TryGetFormula("dr_get", 3));
            Assert.Null(cell.TryGetFormula("dr_get", 5));
            Assert.Null(cell.TryGetFormula("SUM", 0));
            FunctionExtractResultList found = cell.TryGetFormulaAndToken("DR_GET");
            Assert.Equal("revenue", found[0].FirstParam);
            Assert.Null(cell.TryGetFormulaAndToken("SUM"));
        }
    }
}
