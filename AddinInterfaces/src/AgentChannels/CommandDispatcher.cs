/*
 * Runs agent commands against Excel workbooks and reports usage analytics once each one ends.
 * Execute starts the pipeline and wraps it so analytics are sent after the terminal response
 * exists. Validation, the sign-in check and the handler lookup run on the caller's thread and
 * return already-completed tasks. Real work is posted to the STA synchronization context, where
 * ExecuteOnSta resolves and activates the workbook, runs BeforeDo, Do and AfterDo, and completes a
 * TaskCompletionSource. A sequence counter is shared between progress posts and the terminal
 * response, so the terminal response always numbers after the last progress.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Talvezo.DotNet.Utils.Logging;
using AddinInterfaces.AgentChannels.Models;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models;
using Newtonsoft.Json.Linq;
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.AgentChannels
{
    /// <summary>
    /// Transport-agnostic command pipeline. Each transport calls into
    /// <see cref="ICommandDispatcher.Execute"/>; it owns its own framing and delegates
    /// execution here.
    ///
    /// Execution contract:
    /// <list type="bullet">
    /// <item>Total function; every exit produces a terminal <see cref="AgentCommandResponse"/>
    ///   (Done/Failed/Cancelled). Exceptions never escape.</item>
    /// <item>Cooperative cancellation: pre-cancelled tokens short-circuit before any Excel work,
    ///   and '.do' implementations receive a linked CancellationTokenSource via
    ///   <c>CallContext.Cts</c>.</item>
    /// </list>
    /// </summary>
    public class CommandDispatcher : ICommandDispatcher
    {
        private readonly IMenuManager _menuManager;
        private readonly IAddinManager _addinManager;
        private readonly IWorkbookResolver _resolver;
        /// <summary>
        /// Every Excel and handler call is marshalled onto this context through Post; only the
        /// pre-checks in ExecuteCore run on the caller's thread.
        /// </summary>
        private readonly SynchronizationContext _staSyncContext;

        public CommandDispatcher(
            IMenuManager menuManager,
            IAddinManager addinManager,
            IWorkbookResolver resolver,
            SynchronizationContext staSyncContext)
        {
            _menuManager = menuManager ?? throw new ArgumentNullException(nameof(menuManager));
            _addinManager = addinManager ?? throw new ArgumentNullException(nameof(addinManager));
            _resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
            _staSyncContext = staSyncContext ?? throw new ArgumentNullException(nameof(staSyncContext));
        }

        public Task<AgentCommandResponse> Execute(AgentCommandRequest request, CommandOrigin origin, Action<AgentCommandResponse> progressCallback, CancellationToken ct)
        {
            var work = ExecuteCore(request, origin, progressCallback, ct);
            // ExecuteCore returns either a completed failure task or the STA-backed task; both go
            // through ReportWhenDone, so every outcome is reported.
            return ReportWhenDone(request, work);
        }

        private async Task<AgentCommandResponse> ReportWhenDone(AgentCommandRequest request, Task<AgentCommandResponse> task)
        {
            // The continuation does not return to the captured context, so analytics work does not
            // have to run on the STA thread.
            var response = await task.ConfigureAwait(false);
            ReportUsage(request, response);
            return response;
        }

        private void ReportUsage(AgentCommandRequest request, AgentCommandResponse response)
        {
            // Analytics can never change or fault the response: a null Build result or a null API
            // sends nothing, any exception is swallowed, and even a failed warning log is ignored.
            try
            {
                var data = AgentUsageAnalytics.Build(request, response);
                if (data == null)
                {
                    return;
                }

                _addinManager.API?.SendTrackAnalytics(data, CancellationToken.None);
            }
            catch (Exception e)
            {
                try { LogHelper.Warn("CommandDispatcher: agent usage analytics failed: " + e.Message); } catch { }
            }
        }

        private Task<AgentCommandResponse> ExecuteCore(AgentCommandRequest request, CommandOrigin origin, Action<AgentCommandResponse> progressCallback, CancellationToken ct)
        {
            // Each of these early exits fails with sequence 0 before anything is posted to the STA
            // context.
            var bad = Validate(request);
            if (bad != null)
            {
                return Task.FromResult(bad);
            }

            if (!_addinManager.IsLoggedIn())
            {
                return Task.FromResult(Fail(request,
                    AgentErrorCode.Unauthorized, "Ledgerline user is not signed in"));
            }

            var handler = _menuManager.TryGetHandler(request.CommandId);
            if (handler == null)
            {
                // A command the default descriptor knows about, but with no registered handler, is
                // reported as unavailable in this build. The error carries the required version
                // and the command list so a caller can tell an older addin from a mistyped id.
                if (CapabilityDescriptor.Default.IsKnown(request.CommandId))
                {
                    var minVersion = CapabilityDescriptor.Default.MinAddinVersionFor(request.CommandId);
                    var message = $"Command '{request.CommandId}' is not available in this addin build " +
                                  $"(have {CapabilityDescriptor.Default.AddinVersion}, requires {minVersion})";

                    return Task.FromResult(AgentCommandResponse.Failed(
                        requestId: request.RequestId,
                        commandId: request.CommandId,
                        fileName: request.FileName,
                        sequence: 0,
                        code: AgentErrorCode.CapabilityNotAvailable,
                        message: message,
                        data: new
                        {
                            addinVersion = CapabilityDescriptor.Default.AddinVersion,
                            requiredAddinVersion = minVersion,
                            availableCommands = CapabilityDescriptor.Default.Commands
                        }));
                }

                return Task.FromResult(Fail(request,
                    AgentErrorCode.UnknownCommand, $"Unknown command: {request.CommandId}"));
            }

            // Continuations are forced off the thread that calls TrySetResult, so awaiting code
            // does not run inline on the STA thread in the middle of ExecuteOnSta.
            var tcs = new TaskCompletionSource<AgentCommandResponse>(TaskCreationOptions.RunContinuationsAsynchronously);

            // The async lambda is fire-and-forget, so the catch here is the last place an
            // exception can be turned into a response. TrySetResult does nothing if ExecuteOnSta
            // already set a result.
            _staSyncContext.Post(async _ =>
            {
                try
                {
                    await ExecuteOnSta(request, origin, handler, progressCallback, ct, tcs).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"CommandDispatcher: unhandled exception in STA post: {ex.Message}");
                    tcs.TrySetResult(Fail(request, AgentErrorCode.HandlerFailed, $"Command failed: {ex.Message}"));
                }
            }, null);

            return tcs.Task;
        }

        /// <summary>
        /// Returns null when the request is acceptable. A null request yields a Failed response
        /// whose ids are null.
        /// </summary>
        private static AgentCommandResponse Validate(AgentCommandRequest request)
        {
            if (request == null)
            {
                return Fail(null, AgentErrorCode.BadRequest, "Request is null");
            }

            if (string.IsNullOrWhiteSpace(request.RequestId))
            {
                return Fail(request, AgentErrorCode.BadRequest, "Missing required field: requestId");
            }

            if (string.IsNullOrWhiteSpace(request.CommandId))
            {
                return Fail(request, AgentErrorCode.BadRequest, "Missing required field: commandId");
            }

            return null;
        }

        private async Task ExecuteOnSta(AgentCommandRequest request, CommandOrigin origin, IMenuHandler handler, Action<AgentCommandResponse> progressCallback, CancellationToken ct, TaskCompletionSource<AgentCommandResponse> tcs)
        {
            // The progress sink closure increments this counter. For example, two progress posts
            // get 1 and 2, and the Done, Cancelled or Failed response that follows gets 3.
            var sequence = 0;
            Workbook workbook = null;
            try
            {
                // A token already cancelled stops the command before any workbook lookup or
                // activation. The response uses request.FileName because no workbook is resolved
                // yet.
                if (ct.IsCancellationRequested)
                {
                    tcs.TrySetResult(AgentCommandResponse.Cancelled(request.RequestId, request.CommandId, request.FileName, sequence + 1));
                    return;
                }

                // Prefer a workbook the transport already resolved; the resolver lookup
                // is the fallback.
                workbook = origin?.PreResolvedWorkbook ?? _resolver.ResolveByFileName(request.FileName);
                if (workbook == null)
                {
                    tcs.TrySetResult(Fail(request, AgentErrorCode.WorkbookNotFound, $"Workbook not found: {request.FileName}"));
                    return;
                }

                _resolver.ActivateWorkbook(workbook);

                // Params may be null, and blank values count as absent. A sheet or cell address
                // that cannot be applied stops the command with its own error code before the
                // handler runs.
                if (request.Params != null && request.Params.TryGetValue("sheetName", out var sheetName) && !string.IsNullOrWhiteSpace(sheetName))
                {
                    var ok = _resolver.ActivateSheet(workbook, sheetName);
                    if (!ok)
                    {
                        tcs.TrySetResult(Fail(request, AgentErrorCode.SheetNotFound, $"Sheet not found: {sheetName}"));
                        return;
                    }
                }

                if (request.Params != null && request.Params.TryGetValue("cellAddress", out var cellAddress) && !string.IsNullOrWhiteSpace(cellAddress))
                {
                    var ok = _resolver.SelectRange(workbook, cellAddress);
                    if (!ok)
                    {
                        tcs.TrySetResult(Fail(request, AgentErrorCode.InvalidCellAddress, $"Invalid cell address: {cellAddress}"));
                        return;
                    }
                }

                // Progress responses carry the resolved workbook's Name rather than the requested
                // file name. The callback runs synchronously on whichever thread the handler posts
                // from.
                var sink = new CallbackProgressSink(payload =>
                {
                    var next = ++sequence;
                    var response = AgentCommandResponse.Progress(request.RequestId, request.CommandId, workbook.Name, next, payload);
                    progressCallback?.Invoke(response);
                });

                // The principal falls back from the transport's principal to the configured user
                // name, then to the literal "unknown".
                var principal = origin?.Principal ?? SafeUserName() ?? "unknown";
                var agentContext = new AgentInvocationContext(
                    request.RequestId,
                    origin?.Transport,
                    principal,
                    request.Params ?? new System.Collections.Generic.Dictionary<string, string>(),
                    sink);

                // The linked source lets the handler see cancellation from the caller's token, or
                // request its own through Cts. Server data is keyed by the workbook's FullName.
                var context = new CallContext(_addinManager.WidgetDataProvider.GetOrCreateServerData(workbook.FullName),_addinManager.WidgetDataProvider.UiContext)
                {
                    RunningApp = _addinManager.CurrentContext(workbook, workbook.FullName),
                    RibbonControl = null,
                    Cts = CancellationTokenSource.CreateLinkedTokenSource(ct),
                    UITriggered = false,
                    Agent = agentContext
                };

                var lateCancel = false;
                // Disposing the linked source releases its registration on ct. lateCancel is read
                // inside the block, before disposal.
                using (context.Cts)
                {
                    // When BeforeDo refuses, neither Do nor AfterDo is called.
                    if (!handler.BeforeDo(context))
                    {
                        tcs.TrySetResult(Fail(request, AgentErrorCode.HandlerFailed, "BeforeDo returned false", workbook.Name));
                        return;
                    }

                    try
                    {
                        // This resumes on the captured context, which is the STA context the work
                        // was posted to, so AfterDo runs there as well. AfterDo is skipped if Do
                        // throws.
                        await handler.Do(context).ConfigureAwait(true);
                        handler.AfterDo(context);
                    }
                    catch (OperationCanceledException) when (context.Cts.IsCancellationRequested)
                    {
                        tcs.TrySetResult(AgentCommandResponse.Cancelled(request.RequestId, request.CommandId, workbook.Name, sequence + 1));
                        return;
                    }

                    // Cancellation that arrives after Do and AfterDo have completed normally does
                    // not discard the result; the result is tagged instead.
                    lateCancel = context.Cts.IsCancellationRequested;
                }

                var finalResult = lateCancel
                    ? AttachLateCancel(agentContext.Result)
                    : (object)agentContext.Result;

                tcs.TrySetResult(AgentCommandResponse.Done(request.RequestId, request.CommandId, workbook.Name, sequence + 1, finalResult));
            }
            catch (AgentRequiredParamException ex)
            {
                LogHelper.Warn($"CommandDispatcher: {request?.CommandId} bad_request: {ex.Message}");
                tcs.TrySetResult(Fail(request, AgentErrorCode.BadRequest, ex.Message, workbook?.Name, sequence + 1));
            }
            catch (Exception ex)
            {
                LogHelper.Error($"CommandDispatcher: {request?.CommandId} failed: {ex.Message}");
                tcs.TrySetResult(Fail(request, AgentErrorCode.HandlerFailed, $"Command failed: {ex.Message}", workbook?.Name, sequence + 1));
            }
        }

        /// <summary>
        /// Cancellation arrived after a command had already finished cleanly: the result
        /// is delivered tagged as a late cancel instead of being thrown away.
        /// </summary>
        private static object AttachLateCancel(object result)
        {
            try
            {
                // A result such as new { rows = 5 } becomes {"rows":5,"lateCancel":true}.
                // JObject.FromObject throws when the result does not serialize to a JSON object,
                // for example a string or an array, so the catch returns only the flag and the
                // original result is lost.
                var json = result == null ? new JObject() : JObject.FromObject(result);
                json["lateCancel"] = true;
                return json;
            }
            catch
            {
                return new JObject { ["lateCancel"] = true };
            }
        }

        /// <summary>
        /// Uses the request's file name unless one is given. The sequence defaults to 0 for
        /// failures before any progress was posted.
        /// </summary>
        private static AgentCommandResponse Fail(AgentCommandRequest request, AgentErrorCode code, string message, string fileName = null, int sequence = 0)
        {
            return AgentCommandResponse.Failed(
                request?.RequestId,
                request?.CommandId,
                fileName ?? request?.FileName,
                sequence,
                code,
                message);
        }

        /// <summary>
        /// Any exception while reading configuration yields null, so the principal chain falls
        /// through to "unknown".
        /// </summary>
        private string SafeUserName()
        {
            try
            {
                return _addinManager?.AppContext?.ConfigSettings?.UserName;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Adapts IProgressSink to a delegate; with a null delegate, Post does nothing.
        /// </summary>
        private sealed class CallbackProgressSink : IProgressSink
        {
            private readonly Action<object> _onPost;
            public CallbackProgressSink(Action<object> onPost) { _onPost = onPost; }
            public void Post(object payload) { _onPost?.Invoke(payload); }
        }
    }
}
