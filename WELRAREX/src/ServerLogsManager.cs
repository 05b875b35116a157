/*
 * Queues ServerLog entries in memory and posts them as JSON to the AddLogs URL in batches of 50,
 * tagged with the machine key, host name and device type. A one-shot ten-second timer triggers
 * each flush and is restarted afterwards. End stops the timer and flushes once more. Add can run
 * during a flush, because Flush sends a copy and then removes only the copied prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.RestSharp;
using RestSharp;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;

namespace WELRAREX
{
    public class ServerLogsManager : ILogManager
    {
        private IAppContext _appContext;
        private List<ServerLog> _logs;
        private Timer _flushTimer;
        private readonly object _flushLock = new object();

        #region implemented abstract members of LogManager

        public bool Init(IAppContext appContext)
        {
            _appContext = appContext;
            _logs = new List<ServerLog>();
            _flushTimer = new Timer(10000);
            _flushTimer.Elapsed += OnFlushLog;
            _flushTimer.Enabled = true;
            // With AutoReset false the timer fires once per Start, so the next flush comes ten
            // seconds after OnFlushLog restarts it.
            _flushTimer.AutoReset = false;
            _flushTimer.Start();
            return true;
        }

        public bool End()
        {
            try
            {
                _flushTimer.Stop();
                _flushTimer = null;
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionWarn(ex, "Error in end");
            }

            Flush();
            return true;
        }

        public void Add(ServerLog log)
        {
            lock (_logs)
            {
                _logs.Add(log);
            }
        }

        public bool Flush()
        {
            int iteration = 0;
            const int BATCH = 50;
            bool sent = false;

            LogHelper.Debug("Flush logs");
            try
            {
                lock (_flushLock)
                {
                    List<ServerLog> pending;
                    lock (_logs)
                    {
                        if (!_logs.Any())
                        {
                            return false;
                        }

                        // The copy is taken under the list lock, so Add waits only for the copy
                        // and not for the network calls.
                        pending = _logs.ToList();
                    }

                    var logsToSend = new ServerLogs {machine_id = _appContext.MachineKey, machine_host = _appContext.HostName, device_type = _appContext.DeviceType };
                    // Example: 120 pending logs give batches of 50, 50 and 20. Iteration 3 selects
                    // nothing and breaks with sent still true. A batch that fails sets sent to
                    // false and ends the loop.
                    do
                    {
                        logsToSend.logs = pending.Skip(iteration * BATCH).Take(BATCH).ToList();
                        if (!logsToSend.logs.Any())
                        {
                            break;
                        }

                        // iteration advances only inside a successful attempt, so a repeated
                        // attempt resends the same batch. The call uses DateUtils.Seconds1 and 5,
                        // and its result decides whether the loop continues.
                        sent = Retry.DoWithRetry(() =>
                        {
                            RestRequestSettings s = _appContext.RequestSettings.Clone();
                            s.AllowRestRequestCompression = false;
                            var request = new RestRequestEx(_appContext.Urls.AddLogs, Method.POST, s);
                            request.Timeout = DateUtils.MillisecondsIn5Minutes;
                            request.ReadWriteTimeout = DateUtils.MillisecondsIn5Minutes;
                            LogHelper.Debug($"Sending logs to server. Batch={iteration}");
                            request.AddParameter(GeneralUtils.APPLICATION_JSON, JsonUtils.Serialize(logsToSend), ParameterType.RequestBody);
                            var resp = _appContext.RestClient.Execute(request);
                            if (!RestSharpExtensions.IsSuccessful(resp))
                            {
                                LogHelper.Debug($"Error sending logs to server {resp.StatusCode}");
                                return false;
                            }

                            LogHelper.Debug("Logs sent ok.");
                            iteration++;
                            return true;
                        }, DateUtils.Seconds1, 5);
                    } while (sent);

                    // Logs are removed only when every batch went out; after a failure the whole
                    // snapshot, including batches already delivered, stays queued and is sent
                    // again. Removing by the snapshot count works because Add only appends, and
                    // only Flush removes, under _flushLock.
                    if (sent)
                    {
                        lock (_logs)
                        {
                            _logs.RemoveRange(0, pending.Count);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, $"Error in Flush logs iteration={iteration}");
            }

            return sent;
        }

        private void OnFlushLog(object source, ElapsedEventArgs e)
        {
            try
            {
                // A null timer means End has already run, so no flush is attempted.
                if (_flushTimer == null)
                {
                    return;
                }

                // Disabling first stops further elapsed events during a slow flush. The finally
                // re-enables and restarts the timer, so a failed flush does not end periodic
                // flushing.
                _flushTimer.Enabled = false;
                Flush();
            }
            finally
            {
                _flushTimer.Enabled = true;
                _flushTimer.Start();
            }
        }

        #endregion
    }
}
