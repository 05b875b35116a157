using System.Collections.Generic;
using System.Linq;
using AddinInterfaces.Draw;
using AddinInterfaces.ForecastModule;
using AddinInterfaces.Models.DynamicRanges;
using AddinInterfaces.Models.Errors;
using ExcelExtensions;
using ExcelExtensions.FeatureFlags;
using Talvezo.DotNet.Infra.Services;
using Talvezo.DotNet.Utils.Models;
using Xunit;

namespace AddinLibrary.Tests
{
    /// <summary>AddinInterfaces dynamic ranges as the add-in creates, refreshes and zero-suppresses them, on a stand-in workbook.</summary>
    [Collection("ExcelFeatureFlags")]
    public class DynamicRangeDrawTests
    {
        private readonly DrawHost _host = new DrawHost();
        private readonly DynamicRangeDraw _draw;
        private readonly DynamicRangeSchema _schema = new DynamicRangeSchema { Id = 7, Name = "Sales" };

        public DynamicRangeDrawTests()
        {
            _draw = new DynamicRangeDraw(null, new ForecastModuleDesignHandler(new ForecastModuleFunctionParser(), _host.Ctrl), _host.Ctrl);
            // the user's sheet: a header, a one-row list band A2:B2 with a formula band C2 beside it, a total below
            var sheet = _host.Sheet;
            sheet.Range["A1:C1"].Value2 = new object[,] { { "Region", "Amount", "Double" } };
            sheet.Range["A2:B2"].Value2 = new object[,] { { "x", 0 } };
            sheet.Range["C2"].Formula = "=B2*2";
            sheet.Range["A4"].Value2 = "Total";
            Assert.True(_draw.CreateDynamicRange(_host.Context, _schema, new SelectedRange(sheet.Range["A2:B2"]), new SelectedRange(sheet.Range["C2"])));
        }

        private bool Redraw(params object[][] rows) => Redraw(false, rows);

        private bool Redraw(bool forecastMode, params object[][] rows)
        {
            _schema.Data = new DynamicRangeData();
            _schema.Data.AddRange(rows.Select(r => new DataObjectList(r)));
            return _draw.RedrawDynamicRange(_host.Context, _schema, forecastMode);
        }

        private string Formulas(string address) => string.Join(",", _host.Sheet.Range[address].Cells.Cast<Microsoft.Office.Interop.Excel.Range>().Select(c => (string)c.Formula));

        [Fact]
        public void CreatedRangeIsRedrawnToTheRowsSent()
        {
            Assert.Equal(("=Sheet1!$A$2:$B$2", "=Sheet1!$C$2"), (_host.RefersTo("DR_DYNT_LIST_7"), _host.RefersTo("DR_DYNT_RANGE_7")));
            Assert.True(_draw.IsDynamicRangeExists(_host.Context, 7));

            Assert.True(Redraw(new object[] { "North", 10 }, new object[] { "South", 20 }, new object[] { "A &amp; B", 30 }));

            Assert.Equal("North|10;South|20;A & B|30;|;Total|", _host.Text("A2:B6"));
            Assert.Equal("=B2*2,=B3*2,=B4*2,", Formulas("C2:C5"));
            Assert.Equal(("=Sheet1!$A$2:$B$4", "=Sheet1!$C$2:$C$4"), (_host.RefersTo("DR_DYNT_LIST_7"), _host.RefersTo("DR_DYNT_RANGE_7")));
            Assert.Equal("$A$2:$B$4", _schema.ListRange.Address);
            Assert.Equal(new object[] { "South", 20d }, _draw.GetExistingDynamicRangeData(_host.Context, 7)[1]);

            Assert.True(Redraw(new object[] { "West", 5 }));

            Assert.Equal("West|5;|;Total|", _host.Text("A2:B4"));
            Assert.Equal("=B2*2,,", Formulas("C2:C4"));
            Assert.Equal(("=Sheet1!$A$2:$B$2", "=Sheet1!$C$2"), (_host.RefersTo("DR_DYNT_LIST_7"), _host.RefersTo("DR_DYNT_RANGE_7")));
        }

        [Fact]
        public void ForecastModeKeepsEachRowsInputsWithItsRow()
        {
            // the formula band takes a second column, where the user types a forecast per region
            _draw.CreateDynamicRange(_host.Context, _schema, new SelectedRange(_host.Sheet.Range["A2:B2"]), new SelectedRange(_host.Sheet.Range["C2:D2"]));
            Redraw(new object[] { "North", 10 }, new object[] { "South", 20 });
            _host.Sheet.Range["D2:D3"].Value2 = new object[,] { { 100 }, { 200 } };

            // rows are told apart by their list values: a row keeps its inputs wherever it moves
            Assert.True(Redraw(true, new object[] { "South", 20 }, new object[] { "West", 5 }, new object[] { "North", 10 }));

            Assert.Equal("South|20||200;West|5||;North|10||100", _host.Text("A2:D4"));
            Assert.Equal("=B2*2,=B3*2,=B4*2", Formulas("C2:C4"));
        }

        [Fact]
        public void ZeroRowsAreSuppressed()
        {
            Redraw(new object[] { "North", 10 }, new object[] { "Empty", 0 }, new object[] { "South", 20 }, new object[] { "Nil", 0 });

            var drawn = new Dictionary<int, HashSet<int>> { [7] = new HashSet<int> { 2, 3, 4, 5 } };
            Assert.True(_draw.RemoveDynamicRangeAbsoluteRows(_host.Context, new DynamicRangesSchemas { _schema }, new Dictionary<int, HashSet<int>> { [7] = new HashSet<int> { 3, 5 } }, drawn));

            Assert.Equal("North|10;South|20;|;Total|", _host.Text("A2:B5"));
            Assert.Equal("=B2*2,=B3*2,", Formulas("C2:C4"));
            Assert.Equal(("=Sheet1!$A$2:$B$3", "=Sheet1!$C$2:$C$3"), (_host.RefersTo("DR_DYNT_LIST_7"), _host.RefersTo("DR_DYNT_RANGE_7")));
        }

        [Fact]
        public void ZeroRowsAreSuppressedInBatchesWithTheAnchorRowFlagsOn()
        {
            DynamicRangeFeatureFlags.Initialize(flag => flag.StartsWith("dynamic_range__"));
            try
            {
                Redraw(new object[] { "North", 10 }, new object[] { "Empty", 0 }, new object[] { "South", 20 }, new object[] { "Nil", 0 });
                Assert.Equal("North|10;Empty|0;South|20;Nil|0;|;Total|", _host.Text("A2:B7"));

                Assert.True(_draw.RemoveDynamicRangeAbsoluteRows(_host.Context, new DynamicRangesSchemas { _schema },
                    new Dictionary<int, HashSet<int>> { [7] = new HashSet<int> { 3, 5 } }, new Dictionary<int, HashSet<int>> { [7] = new HashSet<int> { 2, 3, 4, 5 } }));

                Assert.Equal("North|10;South|20;|;Total|", _host.Text("A2:B5"));
                Assert.Equal("=B2*2,=B3*2,", Formulas("C2:C4"));
                Assert.Equal(("=Sheet1!$A$2:$B$3", "=Sheet1!$C$2:$C$3"), (_host.RefersTo("DR_DYNT_LIST_7"), _host.RefersTo("DR_DYNT_RANGE_7")));
            }
            finally
            {
                DynamicRangeFeatureFlags.Initialize(null);
            }
        }

        [Fact]
        public void UnknownRangeOrChangedFieldsStopTheRedraw()
        {
            Assert.False(_draw.RedrawDynamicRange(_host.Context, new DynamicRangeSchema { Id = 8, Data = new DynamicRangeData { new DataObjectList(new object[] { 1 }) } }, false));
            Assert.False(Redraw(new object[] { "North", 10, "extra" }));
            Assert.Equal("x|0;|;Total|", _host.Text("A2:B4"));
        }

        [Fact]
        public void EmptyDataIsReportedAndClearedOnlyWithTheClearFlag()
        {
            Redraw(new object[] { "North", 10 }, new object[] { "South", 20 });

            Assert.False(Redraw());
            var error = _host.Errors.Values.Single();
            Assert.Equal((DataErrorType.emptyDynamicRange, "7"), (error.DataErrorType, error.Id));
            Assert.Equal("North|10;South|20", _host.Text("A2:B3"));

            _host.Flags.Add("dynamic_range_clear_data");
            Assert.True(Redraw());
            Assert.Equal("No data available|No data available;|;Total|", _host.Text("A2:B4"));
            Assert.Equal("=Sheet1!$A$2:$B$2", _host.RefersTo("DR_DYNT_LIST_7"));
        }
    }
}
