using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AddinInterfaces.AgentChannels;
using AddinInterfaces.AgentChannels.Models;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AddinLibrary.Tests
{
    /// <summary>AddinInterfaces CommandDispatcher.Execute as a transport calls it, with the host's parts handed in.</summary>
    public class CommandDispatcherTests
    {
        static CommandDispatcherTests() => ExcelStandIn.Init();

        private readonly Workbook _book = new Application().Workbooks.Add();
        private readonly TestHandler _handler = new TestHandler();
        private readonly List<AgentCommandResponse> _progress = new List<AgentCommandResponse>();
        private bool _loggedIn = true;

        private AgentCommandResponse Run(string commandId, CancellationToken ct = default, Dictionary<string, string> args = null, string requestId = "r1", string fileName = null)
        {
            var provider = HandedIn<IWidgetDataProvider>.With(("GetOrCreateServerData", a => new ManagedFileServerData(null)));
            var addin = HandedIn<IAddinManager>.With(("IsLoggedIn", a => _loggedIn), ("get_WidgetDataProvider", a => provider));
            var menus = HandedIn<IMenuManager>.With(("TryGetHandler", a => (string)a[0] == "test.run" ? _handler : null));
            var dispatcher = new CommandDispatcher(menus, addin, new TestResolver(_book), new InlineSta());
            var request = new AgentCommandRequest { RequestId = requestId, CommandId = commandId, FileName = fileName ?? _book.Name, Params = args };
            return dispatcher.Execute(request, new CommandOrigin { Transport = "sheet" }, _progress.Add, ct).Result;
        }

        [Fact]
        public void HandlerRunsWithProgressAndEndsDone()
        {
            _handler.OnDo = ctx =>
            {
                ctx.Agent.Progress.Post("half");
                ctx.Agent.Progress.Post("most");
                ctx.Agent.Result = new { rows = 3, sheet = ctx.Agent.Params["sheetName"] };
            };
            var done = Run("test.run", args: new Dictionary<string, string> { ["sheetName"] = "Sheet1", ["cellAddress"] = "B2" });

            Assert.Equal(new[] { ("half", 1), ("most", 2) }, _progress.Select(p => ((string)p.Data, p.Sequence)));
            Assert.All(_progress, p => Assert.Equal((AgentCommandStatus.Progress, false, "Book1"), (p.Status, p.Final, p.FileName)));
            Assert.Equal((AgentCommandStatus.Done, 3, true), (done.Status, done.Sequence, done.Final));
            Assert.Equal("{\"rows\":3,\"sheet\":\"Sheet1\"}", JObject.FromObject(done.Data).ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(new[] { "before", "do", "after" }, _handler.Calls);
        }

        [Fact]
        public void HandlerFailureAndRefusalEndFailed()
        {
            _handler.OnDo = ctx => { ctx.Agent.Progress.Post(1); throw new InvalidOperationException("boom"); };
            var failed = Run("test.run");
            Assert.Equal((AgentCommandStatus.Failed, (AgentErrorCode?)AgentErrorCode.HandlerFailed, "Command failed: boom", 2), (failed.Status, failed.ErrorCode, failed.ErrorMessage, failed.Sequence));

            _handler.Before = false;
            failed = Run("test.run");
            Assert.Equal((AgentErrorCode?)AgentErrorCode.HandlerFailed, failed.ErrorCode);
            Assert.Equal("BeforeDo returned false", failed.ErrorMessage);
        }

        [Fact]
        public void CancellationEndsCancelledOrTagsALateCancel()
        {
            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();
            var response = Run("test.run", cancelled.Token);
            Assert.Equal((AgentCommandStatus.Cancelled, 1, true), (response.Status, response.Sequence, response.Final));
            Assert.Empty(_handler.Calls);

            _handler.OnDo = ctx => { ctx.Cts.Cancel(); ctx.Cts.Token.ThrowIfCancellationRequested(); };
            response = Run("test.run");
            Assert.Equal((AgentCommandStatus.Cancelled, 1), (response.Status, response.Sequence));

            _handler.OnDo = ctx => { ctx.Agent.Result = new { ok = true }; ctx.Cts.Cancel(); };
            response = Run("test.run");
            Assert.Equal(AgentCommandStatus.Done, response.Status);
            Assert.Equal("{\"ok\":true,\"lateCancel\":true}", ((JObject)response.Data).ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public void UnknownCommandsAndMissingHandlersAreRefused()
        {
            var unknown = Run("no.such_command");
            Assert.Equal((AgentCommandStatus.Failed, (AgentErrorCode?)AgentErrorCode.UnknownCommand, "Unknown command: no.such_command"), (unknown.Status, unknown.ErrorCode, unknown.ErrorMessage));

            var notInBuild = Run("agent.ping");
            Assert.Equal((AgentErrorCode?)AgentErrorCode.CapabilityNotAvailable, notInBuild.ErrorCode);
            Assert.StartsWith("Command 'agent.ping' is not available in this addin build", notInBuild.ErrorMessage);
            var data = JObject.FromObject(notInBuild.Data);
            Assert.Equal("2026.5.0", (string)data["requiredAddinVersion"]);
            Assert.Equal(CapabilityDescriptor.Default.Commands.Count, ((JArray)data["availableCommands"]).Count);
        }

        [Fact]
        public void SignedOutUserBadRequestAndMissingTargetsAreRefused()
        {
            _loggedIn = false;
            Assert.Equal((AgentErrorCode?)AgentErrorCode.Unauthorized, Run("test.run").ErrorCode);
            _loggedIn = true;

            Assert.Equal("Missing required field: requestId", Run("test.run", requestId: " ").ErrorMessage);
            Assert.Equal((AgentErrorCode?)AgentErrorCode.SheetNotFound, Run("test.run", args: new Dictionary<string, string> { ["sheetName"] = "Nope" }).ErrorCode);
            Assert.Equal((AgentErrorCode?)AgentErrorCode.InvalidCellAddress, Run("test.run", args: new Dictionary<string, string> { ["cellAddress"] = "??" }).ErrorCode);
            Assert.Equal((AgentErrorCode?)AgentErrorCode.WorkbookNotFound, Run("test.run", fileName: "Other.xlsx").ErrorCode);
            Assert.Empty(_handler.Calls);
        }

        /// <summary>The add-in's handler of one command.</summary>
        private class TestHandler : IMenuHandler
        {
            public Action<ICallContext> OnDo = ctx => { };
            public bool Before = true;
            public List<string> Calls = new List<string>();

            public bool BeforeDo(ICallContext context) { Calls.Add("before"); return Before; }
            public Task Do(ICallContext context) { Calls.Add("do"); OnDo(context); return Task.CompletedTask; }
            public void AfterDo(ICallContext context) => Calls.Add("after");

            public IAddinManager AddinManager { get; set; }
            public ControlObjects Ctrl { get; set; }
            public IRangeUserSelection RangeUserSelection { get; set; }
            public bool LockUI => false;
            public void Init() { }
            public void End() { }
            public Task OnCheckBoxDo(ICallContext context, bool val) => Task.CompletedTask;
            public bool GetCheckBoxPressed(ICallContext context) => false;
            public Bitmap GetBitmap(ICallContext context) => null;
            public string GetLabel(ICallContext context) => null;
            public string GetToolTip(ICallContext context) => null;
            public bool IsEnabled(ICallContext context) => true;
            public bool IsVisible(ICallContext context) => true;
            public bool IsLoggedOutVisible(ICallContext context) => false;
        }

        /// <summary>The add-in's workbook lookup: one open workbook, its sheets and A1 addresses.</summary>
        private class TestResolver : IWorkbookResolver
        {
            private readonly Workbook _book;
            public TestResolver(Workbook book) => _book = book;

            public Workbook ResolveByFileName(string fileName) => fileName == _book.Name ? _book : null;
            public void ActivateWorkbook(Workbook wb) { }
            public bool ActivateSheet(Workbook wb, string sheetName) => wb.Worksheets.Cast<Worksheet>().Any(s => s.Name == sheetName);
            public bool SelectRange(Workbook wb, string cellAddress) => System.Text.RegularExpressions.Regex.IsMatch(cellAddress, "^[A-Z]+[0-9]+$");
        }
    }
}
