using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Interfaces.NameRanges;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Errors;
using Microsoft.Office.Interop.Excel;

namespace AddinLibrary.Tests
{
    /// <summary>
    /// The add-in host's part for the drawing jobs: a stand-in workbook, the running-app and call
    /// contexts over it, and the host's name manager (workbook names, as the jobs look them up).
    /// </summary>
    internal sealed class DrawHost
    {
        static DrawHost() => ExcelStandIn.Init();

        public readonly Application App = new Application();
        public readonly Workbook Book;
        public readonly IRunningAppContextArgs Args;
        public readonly ICallContext Context;
        public readonly INameRangesManager Names;
        public readonly IUIContext UI = HandedIn<IUIContext>.With();
        public readonly CancellationTokenSource Cts = new CancellationTokenSource();
        public readonly ControlObjects Ctrl;
        public readonly HashSet<string> Flags = new HashSet<string>();
        public readonly DataErrors Errors = new DataErrors();

        public DrawHost()
        {
            Book = App.Workbooks.Add();
            Args = HandedIn<IRunningAppContextArgs>.With(("get_App", a => App), ("get_Document", a => Book), ("get_Sh", a => Sheet), ("get_File", a => Book.FullName));
            Context = HandedIn<ICallContext>.With(("get_RunningApp", a => Args), ("get_Cts", a => Cts), ("get_UI", a => UI), ("get_FilePath", a => Book.FullName));
            Names = HandedIn<INameRangesManager>.With(
                ("SetCellByNamedRange", a => Book.Names.Add(a[2], a[3]) != null),
                ("AddOrUpdateNamedValue", a => Book.Names.Add(a[1], "=\"" + a[2] + "\"") != null),
                ("AddOrUpdateNamedRefersTo", a => Book.Names.Add(a[1], a[2]) != null),
                ("TryDeleteName", a => Delete((string)a[1])),
                ("DeleteNameRanges", a => ((HashSet<string>)a[1]).Select(Delete).ToList()),
                ("TryDeleteNames", a => AllNames().Where(n => n.StartsWith(((_Worksheet)a[1]).Name + "!" + a[2])).Select(Delete).ToList()),
                ("GetNameValuesByPredicate", a => AllNames().Where((Func<string, bool>)a[1]).ToList()));
            Ctrl = new ControlObjects
            {
                UI = UI,
                NameRangesManager = Names,
                CalculationModeSwitcher = new CalculationModeSwitcher(),
                DataStorage = HandedIn<IDataStorage>.With(("IsEnableDynamicRangeRefresh", a => true)),
                PerformanceManager = HandedIn<IPerformanceSummaryManager>.With(),
                AddinManager = HandedIn<IAddinManager>.With(("HasFeatureFlag", a => Flags.Contains((string)a[0]))),
                DataErrorsAPI = HandedIn<IDataErrorsAPI>.With(("Get", a => Errors), ("Add", a => { Errors[Errors.Count.ToString()] = (DataError)a[0]; return null; })),
                DataErrorsTester = HandedIn<IDataErrorsTester>.With(),
                Functions = HandedIn<ICustomFunctions>.With(),
            };
        }

        public Worksheet Sheet => (Worksheet)Book.Worksheets[1];

        public List<string> AllNames() => Book.Names.Cast<Name>().Select(n => n.Name).ToList();

        public string RefersTo(string name) => (string)Book.Names.Item(name).RefersTo;

        /// <summary>The cells' values, a row per ';' and a cell per '|' (empty cells read "").</summary>
        public string Text(string address, Worksheet sheet = null)
        {
            var values = (object[,])(sheet ?? Sheet).Range[address].Value2;
            return string.Join(";", Enumerable.Range(1, values.GetLength(0)).Select(r =>
                string.Join("|", Enumerable.Range(1, values.GetLength(1)).Select(c => Convert.ToString(values[r, c], System.Globalization.CultureInfo.InvariantCulture)))));
        }

        private bool Delete(string name)
        {
            try { Book.Names.Item(name).Delete(); return true; }
            catch (Exception) { return false; }
        }
    }
}
