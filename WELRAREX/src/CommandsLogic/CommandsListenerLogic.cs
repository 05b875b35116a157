using System;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using System.Net;
using System.Threading;
using Newtonsoft.Json;
using StringUtils = Talvezo.DotNet.Utils.Extensions.StringUtils;
using System.Linq;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.RestSharp;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Remoting.Services;
using System.Web.Script.Serialization;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Json;
using RestSharp;

namespace WELRAREX.CommandsLogic
{
    /// <summary>
    /// Polls the backend for queued commands, runs each through its handlers and reports each
    /// result back.
    /// </summary>
    public abstract class CommandsListenerLogic
    {
        protected readonly ConcurrentQueue<CommandToRun> _commandsQueue = new ConcurrentQueue<CommandToRun>();
        /// <summary>
        /// Serializes ticks; a Mutex is re-entrant for its owning thread, so DoTick can acquire it
        /// again inside Tick.
        /// </summary>
        private readonly System.Threading.Mutex _queueProcessSync = new System.Threading.Mutex(false);
        private bool _ended;
        private PollingResponse _pollingResponse;
        public IAppContext AppContext { get; set; }
        protected abstract List<IUpdateCommand> GetCommand(CommandData item);

        private void FillQueue()
        {
            if (_pollingResponse?.commands_data != null)
            {
                foreach (var item in _pollingResponse.commands_data)
                {
                    // if the item is not in the queue, add it
                    if (!_commandsQueue.Any(cmd => cmd.ServerCommand.action == item.action))
                    {
                        _commandsQueue.Enqueue(new CommandToRun()
                        {
                            ServerCommand = item,
                        });
                    }
                }
            }
        }

        public void Stop()
        {
            try
            {
                // Only stops the retry loops from retrying; a tick already in progress still
                // finishes.
                _ended = true;
            }
            catch (Exception err)
            {
                ExceptionUtils.LogExceptionError(err, nameof(Stop));
            }
        }

        /// <summary>
        /// Order matters: polling replaces the response before the queue is filled from it, and
        /// only then is the queue drained.
        /// </summary>
        public void Tick()
        {
            try
            {
                _queueProcessSync.WaitOne();
                DoTick();
                FillQueue();
                ProcessQueue();
            }
            finally
            {
                _queueProcessSync.ReleaseMutex();
            }
        }

        private bool DoTick()
        {
            var operationResult = false;
            try
            {
                _queueProcessSync.WaitOne();

                operationResult = Retry.DoWithRetry(() =>
                    {
                        try
                        {
                            // With no URLs configured the attempt fails and is retried like any
                            // other failure.
                            if (AppContext.Urls == null) return false;
                            var request = new RestRequestEx(AppContext.Urls.CommandsPolling, Method.POST, AppContext.RequestSettings);
                            request.AddParameter(GeneralUtils.APPLICATION_JSON,
                                new JavaScriptSerializer().Serialize(new
                                {
                                    client_code = AppContext.MachineKey,
                                    commands_cache_id = _pollingResponse != null ? _pollingResponse.commands_cache_id : "",
                                }), ParameterType.RequestBody);

                            var response = AppContext.RestClient.Execute(request);
                            if (!response.HttpIsNonEmptySuccess())
                            {
                                LogHelper.Warn($"Commands polling failed: {response.StatusCode}, msg={response.ErrorMessage}");
                                return false;
                            }

                            // Replaced only after a successful response, so a failed poll leaves
                            // the earlier commands in place for FillQueue.
                            _pollingResponse = JsonUtils.Deserialize<PollingResponse>(response.Content);
                            return true;
                        }
                        catch (Exception ex)
                        {
                            ExceptionUtils.LogExceptionWarn(ex, "TryAgain: Commands polling->UpdaterLogic->Tick");
                        }
                        return false;
                    },
                    sleepPeriod: DateUtils.Seconds5,
                    tryCount: 5,
                    retryCallback: (idx) => !_ended);

                if (!operationResult)
                {
                    LogHelper.Error("TryAgain:Commands polling->UpdaterLogic -> function failed.");
                }
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionWarn(ex, "TryAgain: UpdaterLogic");
            }
            finally
            {
                _queueProcessSync.ReleaseMutex();
            }

            return operationResult;
        }

        protected bool UpdateCommandStatus(int cmdId, MultiParamResult res)
        {
            var result = false;
            try
            {
                result = Retry.DoWithRetry(() =>
                    {
                        try
                        {
                            LogHelper.Info($"Trying to update command id={cmdId}");

                            var request = new RestRequestEx(AppContext.Urls.UpdateCommand(cmdId), Method.PUT, AppContext.RequestSettings);
                            request.AddParameter(GeneralUtils.APPLICATION_JSON,
                                new JavaScriptSerializer().Serialize(new
                                {
                                    status = res.Success ? "SUCCESS" : "ERROR",
                                    result = res.Data,
                                }), ParameterType.RequestBody);

                            var response = AppContext.RestClient.Execute(request);
                            var ok = response.HttpIsNonEmptySuccess();
                            // A 404 counts as done so a command the backend no longer knows is not
                            // retried forever.
                            if (ok || response.StatusCode == HttpStatusCode.NotFound)
                            {
                                LogHelper.Info($"Update command result {response.StatusCode}");
                                ok = true;
                            }
                            else
                            {
                                LogHelper.Error($"Error update command result {response.StatusCode}, error={response.ErrorMessage}");
                            }

                            return ok;
                        }
                        catch (Exception ex)
                        {
                            ExceptionUtils.LogExceptionWarn(ex, $"UpdateCommand id={cmdId}, result={res.Success} ,error={res.Data}");
                        }
                        return false;
                    },
                    sleepPeriod: DateUtils.Seconds5,
                    tryCount: 5,
                    retryCallback: (idx) => !_ended);

                if (!result)
                {
                    LogHelper.Error("UpdateCommand: UpdaterLogic -> function failed.");
                }
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionWarn(ex, "UpdateCommand: UpdaterLogic");
            }

            return result;
        }

        private void ProcessQueue()
        {
            try
            {
                while (!_commandsQueue.IsEmpty)
                {
                    if (!_commandsQueue.TryDequeue(out var queueItem))
                    {
                        LogHelper.Warn("Failed to get queue item");
                        continue;
                    }

                    // One command can map to several handlers; each runs and reports its status
                    // separately, in order.
                    var handlers = GetCommand(queueItem.ServerCommand);

                    if (handlers.Count == 0)
                    {
                        LogHelper.Warn("Unknown command detected " + queueItem.ServerCommand.action);
                    }
                    else
                    {
                        foreach (var cmd in handlers)
                        {
                            var name = cmd.GetType().ToString();
                            cmd.AppContext = GetCommandContext(cmd);
                            LogHelper.Info($"Starting command {name}, details {cmd.CommandData?.DetailsDecoded}. Total queue commands={_commandsQueue.Count}");

                            var res = cmd.Start(cmd.CommandData?.details);

                            if (!res.Success)
                            {
                                LogHelper.Error("Command result error. " + name + ", params=" + cmd.CommandData?.DetailsDecoded + ", err=" + res.Data);
                            }
                            else
                            {
                                LogHelper.Info("Command result OK. " + name + ", details " + cmd.CommandData?.DetailsDecoded);
                            }

                            // Handlers without CommandData run but report nothing back to the
                            // backend.
                            if (cmd.CommandData != null)
                            {
                                UpdateCommandStatus(cmd.CommandData.id, res);
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                ExceptionUtils.LogExceptionError(err, nameof(ProcessQueue));
            }
        }

        /// <summary>
        /// Override to give a handler its own context; by default every handler shares the
        /// listener's context.
        /// </summary>
        protected virtual IAppContext GetCommandContext(IUpdateCommand updateCommand)
        {
            return AppContext;
        }
    }
}
