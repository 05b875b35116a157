using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AddinInterfaces.AgentChannels;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Interfaces.NameRanges;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Errors;
using ExcelExtensions;
using Microsoft.Office.Interop.Excel;

namespace AddinExample
{
    /// <summary>
    /// One of the add-in host's interfaces: the members named here answer as given, every other
    /// member returns its type's default (the host's interfaces are large; a job calls a few members).
    /// </summary>
    public class Part<T> : DispatchProxy where T : class
    {
        private Dictionary<string, Func<object[], object>> _answers;

        public static T With(params (string member, Func<object[], object> answer)[] answers)
        {
            var proxy = Create<T, Part<T>>();
            ((Part<T>)(object)proxy)._answers = answers.ToDictionary(a => a.member, a => a.answer);
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args) =>
            _answers.TryGetValue(method.Name, out var answer) ? answer(args)
            : method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
    }

    /// <summary>The add-in host's part: the running workbook, its contexts, the name manager and the signed-in add-in.</summary>
    internal sealed class Host
    {
        public readonly Application App;
        public readonly Workbook Book;
        public readonly IRunningAppContextArgs Args;
        public readonly ICallContext Context;
        public readonly IUIContext UI = Part<IUIContext>.With();
        public readonly INameRangesManager Names;
        public readonly ControlObjects Ctrl;
        public readonly IAddinManager Addin;

        public Host(Application app, Workbook book)
        {
            App = app;
            Book = book;
            Args = Part<IRunningAppContextArgs>.With(("get_App", a => App), ("get_Document", a => Book), ("get_Sh", a => Book.ActiveSheet), ("get_File", a => Book.FullName));
            Context = Part<ICallContext>.With(("get_RunningApp", a => Args), ("get_Cts", a => new CancellationTokenSource()), ("get_UI", a => UI), ("get_FilePath", a => Book.FullName));
            // the host keeps the widgets' and ranges' names as workbook names
            Names = Part<INameRangesManager>.With(
                ("SetCellByNamedRange", a => Book.Names.Add(a[2], a[3]) != null),
                ("AddOrUpdateNamedValue", a => Book.Names.Add(a[1], "=\"" + a[2] + "\"") != null),
                ("TryDeleteName", a => { try { Book.Names.Item(a[1]).Delete(); return true; } catch { return false; } }));
            Ctrl = new ControlObjects
            {
                UI = UI,
                NameRangesManager = Names,
                CalculationModeSwitcher = new CalculationModeSwitcher(),
                DataStorage = Part<IDataStorage>.With(("IsEnableDynamicRangeRefresh", a => true)),
                PerformanceManager = Part<IPerformanceSummaryManager>.With(),
                DataErrorsAPI = Part<IDataErrorsAPI>.With(("Get", a => new DataErrors())),
                Functions = Part<ICustomFunctions>.With(),
            };
            var widgets = Part<IWidgetDataProvider>.With(("GetOrCreateServerData", a => new ManagedFileServerData(null)));
            Addin = Part<IAddinManager>.With(("IsLoggedIn", a => true), ("get_WidgetDataProvider", a => widgets), ("CurrentContext", a => Args));
        }
    }

    /// <summary>The host's workbook lookup for agent commands: its open workbooks by name, sheets by name, A1 addresses.</summary>
    internal sealed class WorkbookResolver : IWorkbookResolver
    {
        private readonly Application _app;
        public WorkbookResolver(Application app) => _app = app;

        public Workbook ResolveByFileName(string fileName) => _app.Workbooks.Cast<Workbook>().FirstOrDefault(b => b.Name == fileName);
        public void ActivateWorkbook(Workbook wb) { }
        public bool ActivateSheet(Workbook wb, string sheetName) => wb.Worksheets.Cast<Worksheet>().Any(s => s.Name == sheetName);
        public bool SelectRange(Workbook wb, string cellAddress) => System.Text.RegularExpressions.Regex.IsMatch(cellAddress, @"^\$?[A-Z]+\$?[0-9]+(:\$?[A-Z]+\$?[0-9]+)?$");
    }

    /// <summary>The handler the host registers for agent.read_range: the values of sheetName!cellAddress.</summary>
    internal sealed class ReadRangeHandler : IMenuHandler
    {
        public bool BeforeDo(ICallContext context) => true;

        public Task Do(ICallContext context)
        {
            var p = context.Agent.Params;
            var sheet = (Worksheet)context.RunningApp.Document.AsWorkbook().Worksheets[p["sheetName"]];
            var range = sheet.Range[p["cellAddress"]];
            context.Agent.Result = new { address = range.TryGetAddress(), values = range.Value2 };
            return Task.CompletedTask;
        }

        public void AfterDo(ICallContext context) { }

        public IAddinManager AddinManager { get; set; }
        public ControlObjects Ctrl { get; set; }
        public IRangeUserSelection RangeUserSelection { get; set; }
        public bool LockUI => false;
        public void Init() { }
        public void End() { }
        public Task OnCheckBoxDo(ICallContext context, bool val) => Task.CompletedTask;
        public bool GetCheckBoxPressed(ICallContext context) => false;
        public Bitmap GetBitmap(ICallContext context) => null;
        public string GetLabel(ICallContext context) => "Read range";
        public string GetToolTip(ICallContext context) => null;
        public bool IsEnabled(ICallContext context) => true;
        public bool IsVisible(ICallContext context) => true;
        public bool IsLoggedOutVisible(ICallContext context) => false;
    }

    /// <summary>Excel's UI thread, here the calling thread: posted work runs at once.</summary>
    internal sealed class InlineSta : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => d(state);
    }
}
