/*
 * Runs as a service that polls a remote endpoint for filebox data-query integrations and keeps one
 * SQLSyncManager running for each. DoStart loads drivers, resets stored query state, builds the
 * command listener and runs the first timer tick right away. Each tick lets the listener process
 * commands, then holds _integrationsSyncMutex while it polls and reconciles the manager list: new
 * or changed integrations get a fresh manager started on a background task, and removed or changed
 * ones are stopped. SyncNow, reached through a command, takes the same mutex and polls again if no
 * manager matches the filebox. OnStop tears down each part in its own try block, so one failure
 * does not skip the rest.
 */
using WELRAREX;
using WELRAREX.CommandsLogic;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.RestSharp;
using Talvezo.SyncToAll.Drivers;
using VelnoFen;
using log4net;
using Microsoft.Extensions.Logging;
using RestSharp;
using SQLSyncBL;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using SyncToAll.Commands;
using SyncToAllServiceCommon;
using SyncToAllServiceCommon.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace SyncToAll
{
    public interface IServiceController
    {
        void SyncNow(CustomSyncObject customSyncObject);

        void TestConnection(TestConnectionData testConnectionData);
    }

    public class MidaLorToAllService : DRBaseService, IServiceController
    {
        /// <summary>
        /// The interval is a fifth of a minute. DoStart turns AutoReset off, so each tick fires
        /// once and is re-armed only after its work finishes, and ticks never overlap.
        /// </summary>
        private readonly System.Timers.Timer _syncTimer = new System.Timers.Timer(DateUtils.MillisecondsInMinute / 5);
        private SyncToAllCommands _syncToAllCommands;
        /// <summary>
        /// One manager per DataQueryId. Additions and removals happen while _integrationsSyncMutex
        /// is held, either by the current thread or by the SyncNow thread that is waiting on the
        /// poll task.
        /// </summary>
        private readonly List<SQLSyncManager> _spProviders = new List<SQLSyncManager>();
        /// <summary>
        /// At most one tester is kept; it is replaced by each new test and ended in OnStop.
        /// </summary>
        private SQLWatcher _connectionTester = null;

        public MidaLorToAllService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The timer is closed first so no new tick starts while the listener, managers, tester and
        /// drivers are being shut down.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                _syncTimer.SafeClose();
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn("OnStop, syncTimer error");
            }

            try
            {
                _syncToAllCommands?.Stop();
            }
            catch (Exception ex)
            {
                ex.LogExceptionWarn("OnStop, syncToAllCommands");
            }

            try
            {
                if (_spProviders != null)
                {
                    // Each provider is stopped in its own try, so a throwing provider does not
                    // prevent the others from stopping.
                    foreach (var provider in _spProviders)
                    {
                        try
                        {
                            provider?.Stop();
                        }
                        catch (Exception ex)
                        {
                            ex.LogExceptionError("OnStop, error in specific provider");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("OnStop, provider stop error");
            }

            try
            {
                if (_connectionTester != null)
                {
                    _connectionTester.End();
                    _connectionTester = null;
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("ConnectionTester");
            }

            try
            {
                SyncToAllDrivers.Shutdown();
            }
            catch (Exception exDrv)
            {
                exDrv.LogExceptionError("OnStop, drivers shutdown");
            }

            base.OnStop();
        }

        /// <summary>
        /// Every setup step logs its own failure and start-up continues, so the service runs even
        /// if drivers or the reset fail.
        /// </summary>
        public override bool DoStart(ConfigSettings configSettings)
        {
            CleanCache();

            // Load external driver assemblies before the service loop starts.
            try
            {
                string driversDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Drivers");
                // Driver assemblies come from a Drivers folder next to the executable and receive
                // the app.config settings.
                SyncToAllDrivers.Initialize(driversDir, ConfigurationManager.AppSettings);
            }
            catch (Exception exDrv)
            {
                exDrv.LogExceptionError("DoStart->Drivers");
            }

            try
            {
                AppContext.FilesDao.ResetAllQueryDB();
            }
            catch (Exception e)
            {
                e.LogExceptionError("DoStart->ResetAllQueryDB");
            }

            // One-shot mode: SyncTimerElapsed re-enables the timer in its finally block after each
            // run.
            _syncTimer.AutoReset = false;
            _syncTimer.Elapsed += SyncTimerElapsed;
            _syncTimer.Enabled = true;

            // The listener is given this service as its controller, so sync-now and test commands
            // land in SyncNow and TestConnection. It is created after the timer is enabled, and
            // the null-conditional Tick covers a tick that fires before this assignment.
            _syncToAllCommands = new SyncToAllCommands(this)
                {AppContext = AppContext};

            // The first tick runs synchronously on the starting thread, so start-up waits for the
            // first poll and reconcile.
            SyncTimerElapsed(null, null);
            return false;
        }

        public override bool UpdateConfig(ConfigSettings configSettings)
        {
            return false;
        }

        /// <summary>
        /// A Mutex belongs to the thread that acquired it: that thread can take it again, and only
        /// that thread may release it.
        /// </summary>
        private readonly Mutex _integrationsSyncMutex = new Mutex(); // sync now and init integrations should not occur at the same time

        private void SyncTimerElapsed(object sender, ElapsedEventArgs args)
        {
            try
            {
                // The timer is disabled while the work runs, so a slow poll cannot overlap the
                // next tick.
                _syncTimer.Enabled = false;
                _syncToAllCommands?.Tick();

                try
                {
                    // Holding the mutex keeps this reconcile from interleaving with SyncNow or
                    // with a failed-start cleanup that edits _spProviders.
                    _integrationsSyncMutex.WaitOne();
                    InitDataIntegrations();
                }
                finally
                {
                    _integrationsSyncMutex.ReleaseMutex();
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("MidaLorToAllService->SyncTimerElapsed");
            }
            finally
            {
                // The timer is re-armed even when the tick threw, so polling continues after
                // errors.
                if (_syncTimer != null)
                {
                    _syncTimer.Enabled = true;
                    _syncTimer.Start();
                }
            }
        }

        /// <summary>
        /// Reconciles running managers against the polled list. Example: managers exist for queries
        /// 1, 2 and 3, and the poll returns 2 (changed) and 4. Query 4 is new and 2 is changed, so
        /// both are to be created; 2 is to be deleted, and 1 and 3 are missing from the poll, so
        /// the delete list becomes 2, 1, 3. Deletions run before creations, so the old manager for
        /// 2 is stopped before its replacement starts.
        /// </summary>
        private bool CreateOrDeleteConnections(FileboxIntegrations integrations)
        {
            var newIntegrations = new FileboxIntegrations();
            var queryIdsToDelete = new List<int>();
            foreach (var integration in integrations)
            {
                // DataQueryId is read with .Value, so an integration without an id throws here;
                // that abandons the whole reconcile, and InitDataIntegrations catches the
                // exception.
                var syncManager = GetSyncerByDataQueryId(integration.DataQuery.DataQueryId.Value);
                if (syncManager == null)
                {
                    LogHelper.Info($"New Query {integration.DataQuery.DataQueryId} to create");
                    newIntegrations.Add(integration);
                }
                else
                {
                    // An unchanged integration that already has a manager is left running
                    // untouched.
                    if (FileboxIntegrationHelpers.IsChanged(syncManager.DataContext, integration))
                    {
                        LogHelper.Info($"Integration {syncManager.DataContext.DataQuery.DataQueryId} updated");
                        newIntegrations.Add(integration);
                        queryIdsToDelete.Add(syncManager.DataContext.DataQuery.DataQueryId.Value);
                    }
                }
            }

            // The query is deferred and is evaluated by AddRange, before any removal, so it sees
            // the list exactly as it was when the poll arrived.
            var deletedQueriesIds = _spProviders
                .Where(b => !integrations.Any(k => b.DataContext.DataQuery.DataQueryId.Value == k.DataQuery.DataQueryId.Value))
                .Select(m => m.DataContext.DataQuery.DataQueryId.Value);
            queryIdsToDelete.AddRange(deletedQueriesIds);

            foreach (var id in queryIdsToDelete)
            {
                LogHelper.Info($"Deleting integration {id}");
                try
                {
                    // The manager is looked up again by id, then removed before Stop, so a
                    // throwing Stop still leaves it out of the list.
                    var curProvider = GetSyncerByDataQueryId(id);
                    if (curProvider != null)
                    {
                        _spProviders.Remove(curProvider);
                        curProvider.Stop();
                    }
                }
                catch (Exception ex)
                {
                    ex.LogExceptionError($"Failed to delete integration {id}");
                }
            }

            foreach (var integration in newIntegrations)
            {
                try
                {
                    LogHelper.Info($"Creating provider and context from integration.");
                    // Each manager gets the integration as its DataContext and its own SQLWatcher
                    // built from the same integration.
                    var newMgr = new SQLSyncManager
                    {
                        DataContext = integration
                    };
                    newMgr.AppContext = AppContext;

                    newMgr.FileWatcherProvider = new SQLWatcher(integration)
                    {
                        AppContext = AppContext,
                        CommonOperations = new CommonOperations
                        {
                            AppContext = AppContext
                        }
                    };

                    var mgr = newMgr;
                    // The manager is added before it starts, so the next poll finds it and does
                    // not create a duplicate while Init and Start are still running.
                    _spProviders.Add(mgr);

                    // Init and Start run on the thread pool, so neither the tick nor a SyncNow
                    // waiting on the poll blocks on start-up.
                    Task.Run(() =>
                   {
                       try
                       {
                           mgr.Init();
                           mgr.Start();
                       }
                       catch (Exception exStart)
                       {
                           exStart.LogExceptionError($"Failed to start integration {integration.DataQuery.DataQueryId}");
                           try
                           {
                               mgr.Stop();
                           }
                           catch (Exception exStop)
                           {
                               exStop.LogExceptionWarn("Failed to stop integration after start failure");
                           }

                           // This runs on a pool thread, so it must take the mutex itself.
                           // Removing the manager makes the next poll treat the integration as new
                           // and try to start it again.
                           _integrationsSyncMutex.WaitOne();
                           try
                           {
                               _spProviders.Remove(mgr);
                           }
                           finally
                           {
                               _integrationsSyncMutex.ReleaseMutex();
                           }
                       }
                   });
                }
                catch (Exception ex)
                {
                    ex.LogExceptionError($"Failed to create integration {integration.DataQuery.DataQueryId}");
                }
            }

            // Always true once reached; failures of single integrations are only logged.
            return true;
        }

        /// <summary>
        /// Polls the endpoint with a POST whose body comes from the machine key and the driver
        /// loader. It returns false when the HTTP call fails or an exception is caught, and true
        /// otherwise. Only a DataQueriesResponseCode of 200 changes the managers.
        /// </summary>
        private bool InitDataIntegrations()
        {
            FileboxIntegrations integrations = null;
            try
            {
                var request = new RestRequest(AppContext.Urls.SyncServicePolling, Method.POST);
                request.AddParameter(GeneralUtils.APPLICATION_JSON,
                    SyncToAllDrivers.PollingBody(AppContext.MachineKey, SyncToAllDrivers.Loader),
                    ParameterType.RequestBody);

                var response = AppContext.RestClient.Execute(request);
                // A failed or empty response leaves every current manager running as it is.
                if (!response.HttpIsNonEmptySuccess())
                {
                    LogHelper.Warn("Can't get InitDataIntegrations " + response.GetFullError());
                    return false;
                }

                var result = JsonUtils.Deserialize<SqlSyncServicePollingResponse>(response.Content);

                if (result.DataQueriesResponseCode == 200)
                {
                    integrations = result.FileboxIntegrations;
                    // must have connection that is for sync service
                    integrations = new FileboxIntegrations(integrations.Where(b =>
                        b.DataQuery != null && b.DataQuery.Connection != null &&
                        b.DataQuery.Connection.IsSyncService && b.DataQuery.DataQueryContent != null &&
                        !b.DataQuery.DataQueryContent.Query.IsNullOrWhiteSpace()));

                    // Integrations dropped by the filter above count as missing in the reconcile,
                    // so their running managers are stopped.
                    return CreateOrDeleteConnections(integrations);
                }

                // A non-200 code inside a successful response leaves every manager in place.
                return true;
            }
            catch (Exception e)
            {
                e.LogExceptionWarn("InitDataIntegrations");
            }

            return false;
        }

        private SQLSyncManager GetSyncerByDataQueryId(int id)
        {
            // Returns the first match; a null DataQueryId never equals an int, so such managers
            // are never found here.
            return _spProviders.FirstOrDefault(s => s.DataContext.DataQuery.DataQueryId == id);
        }

        /// <summary>
        /// sync now command from Dataserver
        /// </summary>
        public void SyncNow(CustomSyncObject customSyncObject)
        {
            try
            {
                // The mutex is held for the whole call, so a manual sync never interleaves with a
                // tick's reconcile.
                _integrationsSyncMutex.WaitOne();
                LogHelper.Info($"SyncNow {customSyncObject.FileBoxId}");
                // Matches on FileBoxId and takes the first manager if several integrations share a
                // filebox.
                var provider = _spProviders.FirstOrDefault(a => a.DataContext.FileBoxId == customSyncObject.FileBoxId);
                if (provider == null)
                {
                    LogHelper.Warn($"SyncNow no provider for filebox={customSyncObject.FileBoxId}, trying to get it by InitDataIntegrations.");
                    var task = Task.Run(() => InitDataIntegrations());
                    // Waits until the poll finishes, so the mutex is not released while the
                    // reconciliation is still running.
                    task.Wait();
                    LogHelper.Info($"Filebox={customSyncObject.FileBoxId}, after InitDataIntegrations sync.");
                    // A manager created by that poll is already in the list while its Init and
                    // Start still run on another task, so it can receive SyncNow before it has
                    // started.
                    provider = _spProviders.FirstOrDefault(a => a.DataContext.FileBoxId == customSyncObject.FileBoxId);
                }

                if (provider == null)
                    LogHelper.Error($"SyncNow no provider for filebox={customSyncObject.FileBoxId}.");
                else
                    provider.SyncNow(customSyncObject);
            }
            catch (Exception e)
            {
                e.LogExceptionError("SyncNow");
            }
            finally
            {
                // Released in finally, on the same thread that called WaitOne, as the mutex
                // requires.
                _integrationsSyncMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// test connection from ClientTools
        /// </summary>
        public void TestConnection(TestConnectionData testConnectionData)
        {
            // Logs the payload object through its string conversion.
            LogHelper.Info("TestConnection cache=" + testConnectionData);
            // The previous tester is ended before a new one is made, so only one stays alive; a
            // failure while ending it is logged and the new test still runs.
            if (_connectionTester != null)
            {
                try
                {
                    LogHelper.Info("Ending old TestConnection");
                    _connectionTester.End();
                    _connectionTester = null;
                }
                catch (Exception ee)
                {
                    ee.LogExceptionError("TestConnection -> end old");
                }
            }
            try
            {
                // Built with no integration, because it is used only for this test; it stays in
                // the field after the test until the next test or OnStop ends it.
                _connectionTester = new SQLWatcher(null) { AppContext = AppContext };
                // The result is only logged and is not returned to the caller.
                bool success = _connectionTester.TestConnection(testConnectionData, AppContext);
                LogHelper.Info($"Connection test result is {success}");
            }
            catch (Exception e)
            {
                e.LogExceptionError("_connectionTester->TestConnection");
            }
        }

        /// <summary>
        /// Disposes the component container along with the service.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private IContainer components = null;

        /// <summary>
        /// Sets the service name that the base service class registers under.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ServiceName = "MidaLorToAllService";
        }
    }
}
