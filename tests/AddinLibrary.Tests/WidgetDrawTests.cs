using System;
using System.Linq;
using System.Threading;
using AddinInterfaces.Draw;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Filters;
using AddinInterfaces.Models.Widgets;
using Microsoft.Office.Interop.Excel;
using Talvezo.DotNet.ServerModels;
using Talvezo.DotNet.Utils.Models;
using Xunit;

namespace AddinLibrary.Tests
{
    /// <summary>AddinInterfaces table widgets as the add-in draws and clears them, on a stand-in workbook.</summary>
    [Collection("ExcelFeatureFlags")]
    public class WidgetDrawTests
    {
        private readonly DrawHost _host = new DrawHost();

        internal static Widget Table(int id, string[] months, params object[][] rows)
        {
            var widget = new Widget("Book1.xlsx", id, 1, WidgetKind.Table) { Config = new WidgetConfig { NewTable = true }, Schema = new WidgetSchema { Filters = new FilterList() } };
            WidgetTableField Field(int field, object value, bool pivot) =>
                new WidgetTableField { ExTableId = id, Field = field, Value = value, IsPivot = pivot, SchemaAxis = new Axis { Id = field } };
            var data = widget.WidgetDataForTable;
            data.Fields.Add(Field(1, "Region", false));
            data.Fields.AddRange(new[] { "Jan", "Feb" }.Select(m => Field(2, m, true)));
            data.OrderedFields.Add(data.Fields[0]);
            data.OrderedFields.AddRange(months.Select(m => data.Fields.First(f => Equals(f.Value, m))));
            data.OrderedFields.SetColIndexes();
            data.Data = new DataRowsList();
            data.Data.AddRange(rows.Select(r => new DataObjectList(r)));
            return widget;
        }

        private bool Draw(Widget widget)
        {
            var csf = HandedIn<ICustomFunctions>.With();
            var draw = WidgetDraw.Create(_host.UI, csf, _host.Args, HandedIn<IAddinTasks>.With(), HandedIn<IDataStorage>.With(), _host.Names, true, true, TableVersion.newImpl);
            draw.Widget = widget;
            draw.Cts = new CancellationTokenSource();
            return draw.Draw();
        }

        [Fact]
        public void TableIsDrawnThenRedrawnWithReorderedShorterData()
        {
            Assert.True(Draw(Table(42, new[] { "Jan", "Feb" }, new object[] { "North", 1, 2 }, new object[] { "South", 3, 4 }, new object[] { "West", 5, 6 })));

            var table = _host.Sheet.ListObjects["dr_tbl_42_1"];
            Assert.Equal("$A$1:$C$4", table.Range.Address);
            Assert.Equal("Region|Jan|Feb;North|1|2;South|3|4;West|5|6", _host.Text("A1:C4"));
            Assert.True((bool)_host.Sheet.Range["B1"].Font.Bold);
            Assert.Equal("=Sheet1!$A$1", _host.RefersTo("dr_tbl_col_42_1"));
            Assert.Equal("=Sheet1!$A$1", _host.RefersTo(StartName(42)));
            Assert.Equal("=Sheet1!$C$4", _host.RefersTo(EndName(42)));
            Assert.Contains("dr_control_table_42_1", _host.AllNames());

            // the server now sorts Feb before Jan and sends two rows: columns move (the user's fill on Feb with it), the third row goes
            _host.Sheet.Range["C1"].Interior.Color = 255;
            Assert.True(Draw(Table(42, new[] { "Feb", "Jan" }, new object[] { "East", 7, 8 }, new object[] { "North", 9, 10 })));

            Assert.Equal("$A$1:$C$3", table.Range.Address);
            Assert.Equal("Region|Feb|Jan;East|8|7;North|10|9;||", _host.Text("A1:C4"));
            Assert.Single(_host.AllNames(), n => n.StartsWith("dr_tbl_pvt_42_2_") && _host.RefersTo(n) == "=Sheet1!$B$1");
            Assert.Equal(255, (int)_host.Sheet.Range["B1"].Interior.Color);
            Assert.Equal("=Sheet1!$C$3", _host.RefersTo(EndName(42)));
        }

        [Fact]
        public void EmptyDataLeavesOneRowSayingSo()
        {
            Assert.True(Draw(Table(43, new[] { "Jan", "Feb" }, new object[] { "North", 1, 2 }, new object[] { "South", 3, 4 })));
            Assert.True(Draw(Table(43, new[] { "Jan", "Feb" })));

            Assert.Equal("$A$1:$C$2", _host.Sheet.ListObjects["dr_tbl_43_1"].Range.Address);
            Assert.Equal("Region|Jan|Feb;No data available|No data available|No data available;||", _host.Text("A1:C3"));
        }

        [Fact]
        public void ClearRemovesCellsAndTable()
        {
            var widget = Table(44, new[] { "Jan", "Feb" }, new object[] { "North", 1, 2 });
            Draw(widget);
            _host.Sheet.Range["E1"].Value2 = "kept";

            var clear = new WidgetClear { Widget = widget, App = _host.App, Workbook = _host.Book };
            Assert.True(clear.Init());
            clear.Clear(doClearTables: true, clearFilters: true);

            Assert.Equal(0, _host.Sheet.ListObjects.Count);
            Assert.Equal("||||kept;||||", _host.Text("A1:E2"));
        }

        [Fact]
        public void ClearFindsNothingWithoutTheWidgetsNamesOrTable()
        {
            var clear = new WidgetClear { Widget = Table(45, new string[0]), App = _host.App, Workbook = _host.Book };
            Assert.False(clear.Init());
        }

        [Fact]
        public void OnlyTheNewTableImplementationDraws()
        {
            Assert.Throws<Exception>(() => WidgetDraw.Create(_host.UI, HandedIn<ICustomFunctions>.With(), _host.Args, null, null, _host.Names, true, false, TableVersion.newImpl));
            Assert.False(WidgetDraw.IsValidForWidgetDraw(_host.Sheet.Range["A4"]));
            Assert.True(WidgetDraw.IsValidForWidgetDraw(_host.Sheet.Range["A5"]));
        }

        private static string StartName(int id) => new Widget("Book1.xlsx", id, 1, WidgetKind.Table).StartWidgetNamedRange;
        private static string EndName(int id) => new Widget("Book1.xlsx", id, 1, WidgetKind.Table).EndWidgetNamedRange;
    }
}
