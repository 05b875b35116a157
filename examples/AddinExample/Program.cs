using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using AddinInterfaces.AgentChannels;
using AddinInterfaces.AgentChannels.Models;
using AddinInterfaces.Draw;
using AddinInterfaces.ForecastModule;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models;
using AddinInterfaces.Models.DynamicRanges;
using AddinInterfaces.Models.Widgets;
using ExcelExtensions;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using Talvezo.DotNet.Infra.Services;
using Talvezo.DotNet.ServerModels;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.Models;

namespace AddinExample
{
    /// <summary>
    /// What the Excel add-in does with the library, on the Office stand-in: open a workbook, draw a
    /// table widget and a dynamic range from data it holds, answer one agent command, print the result.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            LogHelper.InitLogger("AddinExample", Path.GetTempPath());
            var app = new Application();
            var book = app.Workbooks.Add();
            var sheet = (Worksheet)book.Worksheets[1];
            var host = new Host(app, book);

            // a table widget: sales by region (rows) and month (pivot columns), as the add-in holds it after a fetch
            var widget = SalesWidget(11, new[] { "North", "South", "West" }, new[] { "Jan", "Feb" }, new[,] { { 120, 135 }, { 80, 95 }, { 60, 70 } });
            var tableDraw = WidgetDraw.Create(host.UI, host.Ctrl.Functions, host.Args, null, host.Ctrl.DataStorage, host.Names, true, true, TableVersion.newImpl);
            tableDraw.Widget = widget;
            tableDraw.Cts = new CancellationTokenSource();
            bool tableDrawn = tableDraw.Draw();

            // a dynamic range: the user's list band F2:G2 with a formula band H2 beside it, filled with the rows held
            sheet.Range["F1:H1"].Value2 = new object[,] { { "Region", "Target", "Stretch" } };
            sheet.Range["F2:G2"].Value2 = new object[,] { { "?", 0 } };
            sheet.Range["H2"].Formula = "=G2*1.1";
            var schema = new DynamicRangeSchema { Id = 7, Name = "Targets", Data = new DynamicRangeData() };
            schema.Data.AddRange(new[] { new object[] { "North", 130 }, new object[] { "South", 90 }, new object[] { "East", 40 }, new object[] { "West", 65 } }.Select(r => new DataObjectList(r)));
            var rangeDraw = new DynamicRangeDraw(null, new ForecastModuleDesignHandler(new ForecastModuleFunctionParser(), host.Ctrl), host.Ctrl);
            bool rangeDrawn = rangeDraw.CreateDynamicRange(host.Context, schema, new SelectedRange(sheet.Range["F2:G2"]), new SelectedRange(sheet.Range["H2"]))
                && rangeDraw.RedrawDynamicRange(host.Context, schema, false);

            // one agent command, dispatched to the handler the host registered for it
            var handler = new ReadRangeHandler();
            var menus = Part<IMenuManager>.With(("TryGetHandler", a => (string)a[0] == "agent.read_range" ? handler : null));
            var dispatcher = new CommandDispatcher(menus, host.Addin, new WorkbookResolver(app), new InlineSta());
            var request = new AgentCommandRequest
            {
                RequestId = "req-1", CommandId = "agent.read_range", FileName = book.Name,
                Params = new Dictionary<string, string> { ["sheetName"] = "Sheet1", ["cellAddress"] = "F1:H5" },
            };
            var response = dispatcher.Execute(request, new CommandOrigin { Transport = "sheet" }, p => { }, CancellationToken.None).Result;

            Console.WriteLine($"Table widget drawn: {tableDrawn}; dynamic range drawn: {rangeDrawn}");
            Console.WriteLine($"{sheet.Name} ({sheet.UsedRange.Address}):");
            PrintCells(sheet.UsedRange);
            foreach (ListObject table in sheet.ListObjects)
                Console.WriteLine($"Table {table.Name} at {table.Range.Address}");
            Console.WriteLine("Names:");
            foreach (Name name in book.Names)
                Console.WriteLine($"  {name.Name} {name.RefersTo}");
            Console.WriteLine($"Agent response: {response.Status} (seq {response.Sequence}, final {response.Final})");
            Console.WriteLine("  data: " + JsonConvert.SerializeObject(response.Data));
            return tableDrawn && rangeDrawn && response.Status == AgentCommandStatus.Done ? 0 : 1;
        }

        private static Widget SalesWidget(int id, string[] regions, string[] months, int[,] amounts)
        {
            var widget = new Widget(id + ".xlsx", id, 1, WidgetKind.Table) { Config = new WidgetConfig { NewTable = true }, Schema = new WidgetSchema() };
            var data = widget.WidgetDataForTable;
            data.Fields.Add(new WidgetTableField { ExTableId = id, Field = 1, Value = "Region", SchemaAxis = new Axis { Id = 1 } });
            data.Fields.AddRange(months.Select(m => new WidgetTableField { ExTableId = id, Field = 2, Value = m, IsPivot = true, SchemaAxis = new Axis { Id = 2 } }));
            data.OrderedFields.AddRange(data.Fields);
            data.OrderedFields.SetColIndexes();
            data.Data = new DataRowsList();
            for (int r = 0; r < regions.Length; r++)
                data.Data.Add(new DataObjectList(new object[] { regions[r] }.Concat(Enumerable.Range(0, months.Length).Select(m => (object)amounts[r, m]))));
            return widget;
        }

        private static void PrintCells(Range range)
        {
            var values = (object[,])range.Value2;
            for (int r = 1; r <= values.GetLength(0); r++)
            {
                var row = Enumerable.Range(1, values.GetLength(1)).Select(c =>
                {
                    var cell = (Range)range.Cells[r, c];
                    string text = (bool)cell.HasFormula ? (string)cell.Formula : Convert.ToString(values[r, c], CultureInfo.InvariantCulture);
                    return (text ?? "").PadRight(9);
                });
                Console.WriteLine($"  {r + range.Row - 1,2} | {string.Join(" ", row)}");
            }
        }
    }
}
