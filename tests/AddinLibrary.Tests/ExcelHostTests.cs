using System;
using System.Collections.Generic;
using System.Diagnostics;
using ExcelExtensions;
using ExcelExtensions.AnchorRow;
using ExcelExtensions.Facade;
using ExcelExtensions.NameRanges;
using ExcelExtensions.Presentation;
using ExcelFormulaParser;
using Microsoft.Office.Interop.Excel;
using Xunit;
using PowerPointPresentation = Microsoft.Office.Interop.PowerPoint.Presentation;

namespace AddinLibrary.Tests
{
    /// <summary>ExcelExtensions jobs around the host: selection, application settings, PowerPoint parts, name and formula helpers.</summary>
    public class ExcelHostTests
    {
        static ExcelHostTests() => ExcelStandIn.Init();

        [Fact]
        public void SelectionHelperReportsValidatedSelection()
        {
            var ws = ExcelStandIn.NewSheet();
            Application app = ws.Application;
            var changes = new List<string>();
            CellsSelectionValidator onlyColumnA = (Range r, ref string err) =>
            {
                err = r.Column == 1 ? "" : "column A only";
                return r.Column == 1;
            };

            using (var helper = new SelectionHelper(app, onlyColumnA, AllowedSelectedObjects.Range, new SelectedRange(ws.Range["A2:A3"])))
            {
                helper.OnSelectionChangeHandler = (address, type, err, file) => changes.Add($"{address}|{type}|{err}|{file}");
                Assert.Equal("$A$2:$A$3", helper.SelectedObject.Address);
                Pump(() => changes.Count == 1);

                helper.UpdateSelection(new SelectedRange(ws.Range["C1"]));
                Pump(() => changes.Count == 2);
                helper.Clear();
            }

            Assert.Equal(new[] { "$A$2:$A$3|Range||Book1", "|Range|column A only|Book1" }, changes);
            using (var chartsOnly = new SelectionHelper(app, null, AllowedSelectedObjects.Chart))
            {
                Assert.Null(chartsOnly.SelectedObject);
            }
        }

        // The helper polls on a WinForms timer, which ticks from the message loop.
        private static void Pump(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.ElapsedMilliseconds < 5000)
            {
                System.Windows.Forms.Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        [Fact]
        public void ExcelAppFacadeSetsCalculationAndScreenUpdating()
        {
            var app = ExcelStandIn.NewSheet().Application;
            IExcelAppFacade facade = new ExcelAppFacade(app);

            Assert.True(facade.SafeSetCalculationMode(XlCalculation.xlCalculationManual));
            Assert.Equal(XlCalculation.xlCalculationManual, app.Calculation);
            Assert.True(facade.TryEnableScreenUpdatingAsync(false));
            Assert.False(app.ScreenUpdating);

            // with Excel-DNA's macro queue switched off nothing is queued
            AppExtensions.EnableExcelAsyncUtil = false;
            try
            {
                Assert.False(facade.TryEnableScreenUpdatingAsync(true));
                Assert.False(facade.ScreenUpdating);
            }
            finally
            {
                AppExtensions.EnableExcelAsyncUtil = true;
            }
        }

        [Fact]
        public void PresentationCustomPartsKeepOneJsonValuePerName()
        {
            var handler = new PresentationCustomPartsHandler();
            var deck = new PowerPointPresentation(@"C:\decks\q1.pptx");

            Assert.True(handler.TrySetCustomPart(deck, "dr_links", new Dictionary<string, int> { ["a<b"] = 1 }));
            Assert.True(handler.TrySetCustomPart(deck, "dr_links", new Dictionary<string, int> { ["c"] = 2 }));
            Assert.Equal(1, deck.CustomXMLParts.Count);
            Assert.Equal(2, handler.GetCustomPart<Dictionary<string, int>>(deck, "dr_links")["c"]);

            handler.TryDeleteCustomPart(deck, "<dr_links");
            Assert.Null(handler.GetCustomPart<Dictionary<string, int>>(deck, "dr_links"));
            // a presentation never saved gets no part
            Assert.False(handler.TrySetCustomPart(new PowerPointPresentation(), "dr_links", 1));
        }

        [Fact]
        public void ClonedSheetNamesDuplicatingWorkbookNames()
        {
            Assert.Equal(new[] { "DR_Total", "dr_total" },
                ClonedSheetNameCleaner.GetDuplicateSheetScopedNames(new[] { "dr_total", " " }, new[] { "DR_Total", "local", "", "dr_total" }));
            Assert.Empty(ClonedSheetNameCleaner.GetDuplicateSheetScopedNames(null, new[] { "a" }));
        }

        [Fact]
        public void AnchorRowKeepsTwoRowsWhenEnabled()
        {
            Assert.Equal(2, AnchorRowHelpers.ComputeEffectiveRows(-3, true));
            Assert.Equal(2, AnchorRowHelpers.ComputeEffectiveRows(1, true));
            Assert.Equal(5, AnchorRowHelpers.ComputeEffectiveRows(5, true));
            Assert.Equal(1, AnchorRowHelpers.ComputeEffectiveRows(1, false));
            Assert.Equal(0, AnchorRowHelpers.ComputeEffectiveRows(-1, false));
        }

        [Fact]
        public void FormulaFunctionExtraction()
        {
            var formula = new ExcelFormula("=IF('My Sheet'!A1>=1.5E+3,dr_get(\"say \"\"hi\"\"\",Table1[[#This Row],[Qty]]),SUM(B1:B3)%)");

            Assert.Equal(new[] { "'My Sheet'!A1", "1.5E+3", "say \"hi\"", "Table1[[#This Row],[Qty]]", "B1:B3" },
                formula.GetOperands().ConvertAll(t => t.Value));
            Assert.Equal("dr_get", formula.FirstFunctionByName("DR_GET").Value);
            Assert.Null(formula.FirstFunctionByName("VLOOKUP"));
            Assert.Equal("B1:B3", formula.FirstFunctionByNameNextValue("sum").Item2);
            Assert.Equal(2, formula.AllFunctionsByNames(new[] { "IF", "SUM" }).Count);
            Assert.Empty(new ExcelFormula("").GetOperands());
            Assert.Throws<FormatException>(() => new ExcelFormula("=dr_get(\"open"));
        }
    }
}
