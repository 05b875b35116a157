/*
 * Runs a data query for one filebox on a schedule and uploads the result as zipped CSV files, as a
 * file watcher provider. Init starts a one-shot timer whose handler, ChangesTimer, builds a
 * CustomSyncObject and calls DoQuery under _queryMutex, then re-arms the timer; ForceRun takes the
 * same mutex, first deleting the stored record. DoQuery marks the run as Query in the local files
 * store, asks the server to render the SQL, and hands it to a driver: outbox drivers push rows and
 * upload a manifest, filebox drivers write through a FileboxSink. Output files go through
 * CompressAndNotify, which raises FileChanged so the upload side picks up the zip. Most other
 * interface members do no work and return fixed values.
 */
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Compression;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.RestSharp;
using Talvezo.DotNet.WinUtils;
using Talvezo.SyncToAll.Drivers;
using LormeVio.DB;
using RestSharp;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using SyncToAllServiceCommon.Models;
using System.Timers;

namespace SQLSyncBL
{
    public class SQLWatcher : IFileWatcherProvider
    {
        /// <summary>
        /// The integration this watcher serves; its DataQuery, connection settings, name and
        /// filebox id feed every run, start log and timer tick.
        /// </summary>
        protected FileboxIntegration _fileboxIntegration;

        /// <summary>
        /// Per-document state keyed by document id, filled by CommitFile.
        /// </summary>
        protected ConcurrentDictionary<int, FileState> _files = new ConcurrentDictionary<int, FileState>();

        /// <summary>
        /// Set by End (or through Ended); once true, the timer stops re-arming and every retry
        /// loop's continue check fails, so pending retries stop.
        /// </summary>
        protected bool _ended;

        /// <summary>
        /// Only the timer's starting interval; Init replaces it with 1000 ms before enabling the
        /// timer.
        /// </summary>
        private static readonly int DEFAULT_SYNC_MILLI = 3000;
        private System.Timers.Timer _syncTimer = new System.Timers.Timer(DEFAULT_SYNC_MILLI);
        /// <summary>
        /// Serialises ForceRun and ChangesTimer so two query runs for this filebox never overlap. A
        /// Mutex must be released on the thread that took it, which holds here because each method
        /// waits and releases within the same call.
        /// </summary>
        private readonly Mutex _queryMutex = new Mutex();

        // The set of SyncToAll drivers in use. Resolved from SyncToAllDrivers.Loader when not
        // injected; tests substitute an in-memory source. Tests may also override the
        // outbox-SAS minter (which otherwise calls the platform) and the cache directory.
        private IDriverSource _drivers;

        /// <summary>
        /// Null means use AppContext.CacheDir; set only through the CacheDir property.
        /// </summary>
        private string _cacheDir;

        /// <summary>
        /// Null means use MintOutboxSas; set only through the OutboxSasMinter property.
        /// </summary>
        private Func<int, string> _outboxSasMinter;

        /// <summary>
        /// Only stores the integration; AppContext and CommonOperations must be assigned before
        /// Init, since Init and every run use them.
        /// </summary>
        public SQLWatcher(FileboxIntegration fileboxIntegration)
        {
            _fileboxIntegration = fileboxIntegration;
        }

        /// <summary>
        /// Of these events, the code in this class raises only FileChanged, from
        /// TriggerFileChanges.
        /// </summary>
        public event FileSystemEventHandler FileRenamed;

        public event FileSystemEventHandler FileCreated;

        public event FileSystemEventHandler FileChanged;

        public event FileSystemEventHandler FileDeleted;

        public event EventHandler<FileState> FileChangedPolling;

        public event ErrorEventHandler FileWatchError;

        public event FileReportEventHandler FileDisconnectedFromServer;

        public event FileReportEventHandler FileConnectedFromServer;

        public event FileReportEventHandler FileConfigUpdatedFromServer;

        public bool EnableDynamicPolling { get; set; }

        public int ServerPollingIntervalMilli { get; set; }

        public List<FolderSettings> Folders { get; }

        public IList<FileState> Files { get; }

        public ConcurrentDictionary<string, SyncLocation> ManagedFiles { get; }

        public ConcurrentDictionary<string, SyncLocation> ServerDirectories { get; }

        public IAppContext AppContext { get; set; }

        public ICommonOperations CommonOperations { get; set; }

        /// <summary>
        /// The drivers in use - the SyncToAll drivers bundled in this module version, or a
        /// test double. Falls back to SyncToAllDrivers.Loader when not injected.
        /// </summary>
        internal IDriverSource Drivers
        {
            get => _drivers ?? SyncToAllDrivers.Loader;
            set => _drivers = value;
        }

        /// <summary>
        /// Mints the short-lived outbox write token for a run. May throw. Tests override it to
        /// avoid calling the platform.
        /// </summary>
        internal Func<int, string> OutboxSasMinter
        {
            get => _outboxSasMinter ?? MintOutboxSas;
            set => _outboxSasMinter = value;
        }

        /// <summary>
        /// The directory a filebox's CSV/zip payloads are written into before upload. Defaults
        /// to the app cache directory; tests override it to a temp folder.
        /// </summary>
        internal string CacheDir
        {
            // When not overridden this reads AppContext, so AppContext must be set before any
            // payload is written.
            get => _cacheDir ?? AppContext.CacheDir;
            set => _cacheDir = value;
        }

        /// <summary>
        /// Gives internal callers read and write access to the ended flag without going through
        /// End.
        /// </summary>
        internal bool Ended
        {
            get => _ended;
            set => _ended = value;
        }

        /// <summary>
        /// Runs the query at once under the query mutex. DoQuery returns at once unless the passed
        /// object's ForceRun flag is set, so with the flag clear only the stored record is deleted.
        /// Errors are logged, not rethrown, and the mutex is released in every case.
        /// </summary>
        public void ForceRun(CustomSyncObject customSyncObject)
        {
            try
            {
                _queryMutex.WaitOne();
                LogHelper.Info("ForceRun");
                string key = customSyncObject.FileBoxId.ToString();
                LogHelper.Info("Delete key=" + key);
                // Removing the local record first means the run starts from no stored state;
                // DoQuery then writes a fresh Query record.
                AppContext.FilesDao.Delete(key);
                DoQuery(customSyncObject);
            }
            catch (Exception errorException)
            {
                errorException.LogExceptionError("SQL Driver -> ForceRun.");
            }
            finally
            {
                _queryMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Starts common operations, logs in with int.MaxValue as the retry count, and arms the
        /// timer. With AutoReset false the timer fires once after 1000 ms; ChangesTimer re-arms it
        /// after each run, so runs are spaced by the run time plus one second and never overlap
        /// from the timer.
        /// </summary>
        public virtual bool Init()
        {
            CommonOperations?.StartOperations();
            DoLogin(int.MaxValue);

            // Replaces the 3000 ms starting interval; every later tick also uses 1000 ms.
            _syncTimer.Interval = 1000;
            _syncTimer.AutoReset = false;
            _syncTimer.Elapsed += ChangesTimer;
            _syncTimer.Enabled = true;
            return true;
        }

        /// <summary>
        /// Sets the ended flag before closing the timer so a tick already in progress sees it and
        /// does not re-arm. Errors are logged and the method still returns true.
        /// </summary>
        public virtual bool End()
        {
            try
            {
                if (_fileboxIntegration != null)
                {
                    LogHelper.Info("Ending " + _fileboxIntegration);
                }

                // Must come before SafeEndTimer: ChangesTimer's finally checks this flag to decide
                // whether to restart the timer.
                _ended = true;

                CommonOperations?.EndOperations();

                // Always ending the scanning timer.
                SafeEndTimer();
            }
            catch (Exception errorException)
            {
                errorException.LogExceptionError("End");
            }

            return true;
        }

        /// <summary>
        /// Only logs the integration, data query id and interval; it dereferences DataQuery, so
        /// that must be non-null here.
        /// </summary>
        public virtual bool Start()
        {
            LogHelper.Info($"Starting integration={_fileboxIntegration} data query id={_fileboxIntegration.DataQuery.DataQueryId}, interval={_fileboxIntegration.DataQuery.SyncInterval}");
            return true;
        }

        public virtual bool IsValidFileForSync(string filePath)
        {
            return true;
        }

        protected virtual string GetFolderUniqueId(string name)
        {
            return null;
        }

        /// <summary>
        /// Decides whether a watcher event for a path should be handled, using the stored record
        /// under that key. No record gives true; a Completed or CompletedAfterDelete record whose
        /// Modified time matches the given write time gives false; anything else gives true.
        /// </summary>
        public bool IsValidFileFromLocalDB(string filePath, DateTime filePathLastWriteDateTime)
        {
            IDBFile dbFile = AppContext.FilesDao.GetFileByKey(filePath);

            if (dbFile == null)
            {
                //Added new enter to DB
                return true;
            }

            //If File was updated (Because of server file and not local file
            if (dbFile.Status == SyncStatus.Completed ||
                dbFile.Status == SyncStatus.CompletedAfterDelete)
            {
                if (filePathLastWriteDateTime.AreEqualTimestamps(dbFile.Modified))
                {
                    //File is synced do nothing - Ignore Watcher event
                    return false;
                }
            }

            //File has changed, renew it -> continue
            return true;
        }

        /// <summary>
        /// Save the result into file and make sure that we compress and notify so we can pick up on the file.
        /// </summary>
        /// <param name="table"></param>
        /// <param name="customSyncObject"></param>
        internal void WriteTable(DataTable table, CustomSyncObject customSyncObject)
        {
            // A fresh GUID name keeps concurrent or repeated runs from overwriting each other's
            // CSV in the shared cache directory.
            string csvFile = Path.Combine(CacheDir, $"{Guid.NewGuid()}{ExcelUtils.CSV_EXT}");

            //Write Content to CSV
            table.WriteToCsvFile(csvFile);

            //Compress File and notify upload
            if (!CompressAndNotify(csvFile, customSyncObject))
            {
                LogHelper.Error("DoQuery - failed to CompressAndNotify");
            }
        }

        /// <summary>
        /// Compress the file and delete the original source.
        /// </summary>
        /// <param name="csvFile"></param>
        /// <returns></returns>
        private bool CompressAndNotify(string csvFile, CustomSyncObject customSyncObject)
        {
            try
            {
                LogHelper.Info(
                    $"CompressAndNotify - {csvFile} File size={FilesUtils.GetFormattedFileSize(csvFile)}");

                if (!File.Exists(csvFile))
                {
                    LogHelper.Error($"Can't CompressAndNotify - {csvFile} - does not exist.");
                    return false;
                }

                //Set filename as guid name
                string newFile = Path.Combine(CacheDir, $"{Guid.NewGuid()}.zip");

                LogHelper.Info($"Zipping to {newFile}");
                // The zip is a new file beside the CSV; it is not deleted here because the upload
                // side, notified through FileChanged, needs it.
                CompressUtils.ZipFiles(new[] { csvFile }, newFile);

                //Raise event for file upload
                TriggerFileChanges(newFile, customSyncObject);

                return true;
            }
            catch (Exception errorException)
            {
                errorException.LogExceptionError("CompressAndNotify");
            }
            finally
            {
                LogHelper.Info($"Deleting {csvFile}");
                csvFile.SafeDeleteFile();
            }
            return false;
        }


        /// <summary>
        /// Passed to driver contexts as BeforeRun; kills every running process with this fixed
        /// image name.
        /// </summary>
        private void KillQuickBooksProcess()
        {
            ProcessUtils.KillProcessesByName("QBW32.exe");
        }

        /// <summary>
        /// Asks the server to render the query for the data query id, sending whether the tags are
        /// empty and, if not, their serialized values. A success response with a body that
        /// deserializes fills RenderedQuery and clears LastError; a null body sets LastError and
        /// retries. A non-success response retries without touching LastError. The delay lambda
        /// gives 5 s plus 5 s times its argument, so 10 s for 1 and 15 s for 2; retries use a count
        /// of 5 and stop once _ended is set.
        /// </summary>
        private bool RenderQuery(CustomSyncObject customSyncObject)
        {
            int attempt = 1;


            return Retry.DoWithRetry(() =>
            {
                try
                {
                    LogHelper.Info($"RenderQuery attempt={attempt} try to open connection for filebox={customSyncObject.FileBoxId}");
                    // Incremented after the log line, so the exception message below carries the
                    // next number, not the one just logged.
                    attempt++;

                    var request =
                        new RestRequest(AppContext.Urls.RenderQuery(customSyncObject.DataQueryId), Method.POST);

                    request.AddParameter(GeneralUtils.APPLICATION_JSON,
                        new JavaScriptSerializer().Serialize(new
                        {
                            tagsEmpty = customSyncObject.Tags.IsNullOrEmpty(),
                            tagsValues = customSyncObject.Tags.IsNullOrEmpty() == false ? customSyncObject.Tags.Serialize() : null
                        }
                        ),
                        ParameterType.RequestBody);

                    var response = AppContext.RestClient.Execute(request);

                    if (response.IsSuccessful())
                    {
                        //Convert JSON to SQL object
                        var renderQuery = response.Content.Deserialize<RenderedQueryResponse>();

                        if (renderQuery == null)
                        {
                            customSyncObject.LastError = $"The query is empty {response.Content}";
                            return false;
                        }

                        //Clear error
                        customSyncObject.LastError = null;
                        customSyncObject.RenderedQuery = renderQuery.RenderedQuery;
                        return true;
                    }
                }
                catch (Exception errorException)
                {
                    customSyncObject.LastError =
                        errorException.LogExceptionError($"RenderQuery {attempt}");
                }
                return false;
            }, DateUtils.Seconds5, 5, idx => !_ended, a => DateUtils.Seconds5.Add(new TimeSpan(0, 0, a * 5)));
        }

        /// <summary>
        /// Tracks the run in the local files store under the filebox id: Query while it runs,
        /// NotStarted after a failure. On success the record is left as written here.
        /// </summary>
        private void DoQuery(CustomSyncObject customSyncObject)
        {
            if (!customSyncObject.ForceRun)
            {
                return;
            }
            string key = customSyncObject.FileBoxId.ToString();
            DateTime now = DateTime.UtcNow;
            // Marks the filebox as Query, with created and modified both now, before any network
            // call, so the store shows a run in progress.
            AppContext.FilesDao.AddOrUpdate(DBFile.Create(key, SyncStatus.Query, customSyncObject.FileBoxId, now, now));

            // The context is built before rendering so its ids can be logged; the rendered SQL is
            // filled in only when rendering succeeds.
            DriverRunContext context = CreateRunContext(customSyncObject);

            //Query is rendered - run it, retrying a run that produced no rows
            bool renderResult = RenderQuery(customSyncObject);
            // Past the early return ForceRun is true, so this is 1 and the driver is tried once.
            int retryCount = customSyncObject.ForceRun ? 1 : 5;
            if (renderResult)
            {
                LogHelper.Info($"Got rendered query for data_query_id={context.DataQueryId}");
                // The server's rendered SQL is HTML-decoded before the driver sees it, matching
                // the decoding of the connection string.
                context.RenderedQuery = customSyncObject.RenderedQuery.HtmlDecode();

                renderResult = RunDriver(customSyncObject, context, retryCount);
            }

            // Covers both a render failure and a driver failure: the error goes to the server with
            // LastError as the message, and the record goes back to NotStarted. On success the
            // Query record stays as it is.
            if (!renderResult)
            {
                LogHelper.Info($"Have error/Task stopped, return to NotStarted state for filebox={customSyncObject.FileBoxId} data_query_id={customSyncObject.DataQueryId}");

                ReportError(customSyncObject, "");
                now = DateTime.UtcNow;
                AppContext.FilesDao.AddOrUpdate(DBFile.Create(key, SyncStatus.NotStarted, customSyncObject.FileBoxId, now, now));
            }
        }

        /// <summary>
        /// Builds the context a driver runs against - the data query id and connection string
        /// the service handed over, the source-specific connection config (the raw JSON), plus
        /// the query name, the proxy, and the QuickBooks process cleanup.
        /// </summary>
        internal DriverRunContext CreateRunContext(CustomSyncObject customSyncObject)
        {
            ConnectionParams connection = _fileboxIntegration.DataQuery.Connection.ConnectionParams;
            return new DriverRunContext
            {
                DataQueryId = customSyncObject.DataQueryId,
                FileBoxId = customSyncObject.FileBoxId,
                DataQueryName = _fileboxIntegration.Name,
                ConnectionString = connection.ConnectionString.HtmlDecode(),
                ConnectionConfigJson = connection.RawJson,
                Proxy = DriverProxy(),
                BeforeRun = KillQuickBooksProcess
            };
        }

        /// <summary>
        /// The agent proxy settings, translated to SyncToAll.Drivers terms for a driver run.
        /// Null when the app context - and so the configured settings - is not available.
        /// </summary>
        private DriverProxySettings DriverProxy()
        {
            ConfigSettings settings = AppContext?.ConfigSettings;
            if (settings == null)
            {
                return null;
            }

            return new DriverProxySettings
            {
                UseProxy = settings.UseProxy,
                BypassProxy = settings.BypassProxy,
                Url = settings.ProxyUrl,
                BypassAddresses = settings.BypassAddressesArray,
                UserName = settings.ProxyUserName,
                Password = settings.ProxyPassword
            };
        }

        /// <summary>
        /// Runs the resolved source driver against the run context. Outbox drivers take the
        /// outbox path; filebox drivers are retried on failure and hand their output to the
        /// file upload sink.
        /// </summary>
        internal bool RunDriver(CustomSyncObject customSyncObject, DriverRunContext context, int retryCount)
        {
            IDriverSource drivers = Drivers;
            if (drivers == null)
            {
                customSyncObject.LastError = "SyncToAll drivers are not initialised";
                LogHelper.Error($"DoQuery data_query_id={context.DataQueryId}: SyncToAll drivers are not initialised");
                return false;
            }

            // The driver type is inferred from the registered connector's fields.
            string type = SyncToAllDrivers.ResolveDriverType(_fileboxIntegration.DataQuery.Connection, drivers);
            // On failure driverError holds the reason, which becomes LastError.
            IDataSourceDriver driver = drivers.Get(type, out string driverError);
            if (driver == null)
            {
                customSyncObject.LastError = driverError;
                return false;
            }

            if (driver is IOutboxDriver outboxDriver)
            {
                return RunOutboxDriver(customSyncObject, context, type, outboxDriver);
            }

            if (!(driver is IFileboxDriver fileboxDriver))
            {
                // Inbox, combined or unknown target - this agent build cannot run it.
                customSyncObject.LastError =
                    $"Driver '{type}' has a target ({driver.Target}) this SyncToAll version cannot run";
                LogHelper.Error($"DoQuery data_query_id={context.DataQueryId}: driver target is not supported by this version");
                return false;
            }

            int attempt = 0;
            return Retry.DoWithRetry(
                () =>
                {
                    attempt++;
                    try
                    {
                        LogHelper.Info($"DoQuery {attempt} data_query_id={context.DataQueryId} filebox={customSyncObject.FileBoxId} driver={fileboxDriver.Type}");
                        // Each attempt gets a new sink bound to this watcher and the same custom
                        // object; a run counts as done when Run returns without throwing.
                        fileboxDriver.Run(context, new FileboxSink(this, customSyncObject), CancellationToken.None);
                        customSyncObject.LastError = null;
                        return true;
                    }
                    catch (Exception errorException)
                    {
                        customSyncObject.LastError = errorException.LogExceptionError($"DoQuery {attempt}");
                    }
                    return false;
                },
                DateUtils.Seconds5,
                retryCount,
                idx => !_ended,
                a => DateUtils.Seconds5.Add(new TimeSpan(0, 0, a * 10)));
        }

        /// <summary>
        /// Runs an outbox (push) driver: the driver extracts and pushes rows to the platform's
        /// outbox, and its manifest output is zipped and uploaded. A failed run just surfaces
        /// the error - the next scheduled run retries from scratch.
        /// </summary>
        private bool RunOutboxDriver(CustomSyncObject customSyncObject, DriverRunContext context, string type, IOutboxDriver driver)
        {
            context.Diagnostics = new ServerLogDiagnostics(AppContext?.LogsManager, context.DataQueryId);

            // The outbox write token rides the source connection config.
            try
            {
                // Writes the token into the context's config JSON itself, so the driver reads it
                // from there; the minter is resolved through the property so a test override takes
                // effect.
                context.ConnectionConfigJson = context.ConnectionConfigJson.WithOutboxSas(
                    type, context.DataQueryId, OutboxSasMinter);
            }
            catch (Exception errorException)
            {
                // The platform does not know this source type yet - or is unreachable. Surface
                // it as a run error and leave the run out: an outbox run cannot proceed without its SAS.
                customSyncObject.LastError = errorException is PlatformOutboxException
                    ? $"No outbox for this run: {errorException.Message}"
                    : $"No outbox for this run: the outbox SAS could not be obtained ({errorException.GetType().Name})";
                LogHelper.Error($"DoQuery data_query_id={context.DataQueryId} driver={type}: no outbox SAS ({errorException.GetType().Name})");
                return false;
            }

            OutboxOutcome outcome;
            try
            {
                LogHelper.Info($"DoQuery data_query_id={context.DataQueryId} filebox={customSyncObject.FileBoxId} driver={type}");
                // Drivers implementing IOutboxRunner run themselves; the rest go through OutboxRun.
                Action<string> uploadManifest = csv => UploadManifest(csv, customSyncObject);
                outcome = driver is IOutboxRunner runner
                    ? runner.RunOutbox(context, uploadManifest)
                    : OutboxRun.Execute(driver, context, uploadManifest, CancellationToken.None);
            }
            catch (Exception errorException)
            {
                // A throwing run is turned into an outcome carrying only the message, type and
                // stack trace, so it goes through the same failure path below as a run that ended
                // incomplete.
                outcome = new OutboxOutcome { Message = errorException.Message, ExceptionType = errorException.GetType().Name, StackTrace = errorException.StackTrace };
            }

            if (outcome.Completed)
            {
                customSyncObject.LastError = null;
                LogHelper.Info($"DoQuery data_query_id={context.DataQueryId} driver={type}: outbox run complete");
                return true;
            }

            // A missing message falls back to a generic text naming the driver type, so LastError
            // is never null on failure.
            customSyncObject.LastError = outcome.Message ?? $"Driver '{type}' ended without completing its outbox run";
            // The stack trace is logged only when an exception type was recorded, which is the
            // thrown-exception case above.
            if (outcome.ExceptionType != null)
            {
                LogHelper.Error($"DoQuery data_query_id={context.DataQueryId} driver={type} failed: {outcome.ExceptionType}{Environment.NewLine}{outcome.StackTrace}");
            }
            LogHelper.Error($"DoQuery data_query_id={context.DataQueryId} driver={type}: {customSyncObject.LastError}");
            return false;
        }

        /// <summary>
        /// Mints the outbox write token for a run. Throws PlatformOutboxException when the
        /// platform cannot be reached or the reply is refused.
        /// </summary>
        private string MintOutboxSas(int dataQueryId)
        {
            var request = new RestRequest(AppContext.Urls.SyncServiceOutboxSas, Method.POST);
            request.AddParameter(
                GeneralUtils.APPLICATION_JSON,
                new JavaScriptSerializer().Serialize(new
                {
                    data_query_id = dataQueryId
                }),
                ParameterType.RequestBody);

            var response = AppContext.RestClient.Execute(request);
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                throw new PlatformOutboxException(
                    $"the platform could not be reached for the outbox SAS ({response.ResponseStatus})");
            }

            return PlatformOutbox.ReadReply((int)response.StatusCode, response.Content);
        }

        /// <summary>
        /// Writes a rendered outbox zip manifest into the agent cache and queues it for upload
        /// like a regular run's output.
        /// </summary>
        private void UploadManifest(string csv, CustomSyncObject customSyncObject)
        {
            string csvFile = Path.Combine(CacheDir, $"{Guid.NewGuid()}{ExcelUtils.CSV_EXT}");

            //Write Content to CSV - a UTF-8 file without BOM
            File.WriteAllText(csvFile, csv, new UTF8Encoding(false));

            //Compress File and notify upload
            if (!CompressAndNotify(csvFile, customSyncObject))
            {
                // Thrown rather than logged so the outbox run sees the manifest was not queued and
                // does not complete.
                throw new IOException("the extract manifest could not be queued for upload");
            }
        }

        /// <summary>
        /// Posts a failure text for the filebox to the server. Nothing is sent for a null object or
        /// a filebox id of 0 or less. The text joins LastError and errorStr; with the empty string
        /// DoQuery passes, it ends in a trailing space. The response status is only logged, and
        /// errors are logged, not thrown.
        /// </summary>
        public void ReportError(CustomSyncObject customSyncObject, string errorStr)
        {
            string res = "";
            try
            {
                if (customSyncObject == null || customSyncObject.FileBoxId <= 0)
                {
                    return;
                }

                res = $"Failed to export filebox={customSyncObject.FileBoxId} error={customSyncObject.LastError} {errorStr}";

                LogHelper.Info($"Try to report for filebox={customSyncObject.FileBoxId}");

                var request = new RestRequest(AppContext.Urls.DataQueryError(customSyncObject.FileBoxId), Method.POST);
                request.AddParameter(GeneralUtils.APPLICATION_JSON,
                    new JavaScriptSerializer().Serialize(new
                    {
                        error = res,
                    }),
                    ParameterType.RequestBody);

                IRestResponse response = AppContext.RestClient.Execute(request);

                LogHelper.Info($"response={response.StatusCode}");
            }
            catch (Exception errorException)
            {
                errorException.LogExceptionError("ReportError " + res);
            }
        }

        /// <summary>
        /// Runs the driver test first, then always reports its result to the server keyed by the
        /// cache key. Status is "success" or the failure text. The return value tells whether the
        /// report was accepted, not whether the connection worked; reporting is retried with a
        /// count of 3 on exceptions or non-success replies.
        /// </summary>
        public bool TestConnection(TestConnectionData testConnectionData, IAppContext appContext)
        {
            LogHelper.Info("SqlWatcher -> TestConnection " + testConnectionData);

            MultiParamResult queryResult = RunTestConnection(testConnectionData);

            int attempt = 0;
            LogHelper.Info($"After trying to open connection {testConnectionData}, result={queryResult.Success} msg={queryResult.Data}");

            //Now try to call Server anyway
            return Retry.DoWithRetry(() =>
            {
                attempt++;
                try
                {
                    var details = new TestConnectionDataResponseDetails
                    {
                        Status = queryResult.Success == true ? "success" : queryResult.Data
                    };

                    IRestRequest request = new RestRequest(appContext.Urls.SyncServiceTestReply, Method.POST);
                    request.AddParameter(GeneralUtils.APPLICATION_JSON,
                        new JavaScriptSerializer().Serialize(new
                        {
                            cacheKey = testConnectionData.CacheKey,
                            results = details.Serialize()
                        }),
                        ParameterType.RequestBody);

                    //Report to server about the result
                    var response = appContext.RestClient.Execute(request);
                    return response.IsSuccessful();
                }
                catch (Exception errorException)
                {
                    errorException.LogExceptionError("TestConnection Reply");
                }

                return false;
            }, DateUtils.Seconds5, 3, idx => !_ended, a => DateUtils.Seconds5.Add(new TimeSpan(0, 0, a * 5)));
        }

        /// <summary>
        /// Runs the source driver's test connection with retry.
        /// </summary>
        internal MultiParamResult RunTestConnection(TestConnectionData testConnectionData)
        {
            MultiParamResult queryResult = MultiParamResult.Create(true, null);
            IDriverSource drivers = Drivers;
            // Resolves the type from the query's Type, unlike RunDriver, which resolves from the
            // integration's connection.
            string type = SyncToAllDrivers.ResolveDriverType(testConnectionData.DataQuery.Type, drivers);
            string driverError = null;
            IDataSourceDriver driver = drivers?.Get(type, out driverError);
            if (driver == null)
            {
                queryResult.Success = false;
                queryResult.Data = driverError ?? "SyncToAll drivers are not initialised";
                LogHelper.Error($"TestConnection data_query_id={testConnectionData.DataQuery.DataQueryId}: no driver available");
                return queryResult;
            }

            int attempt = 0;
            Retry.DoWithRetry(() =>
            {
                attempt++;
                try
                {
                    DataQueryContent dataQueryContent = testConnectionData.DataQuery.DataQueryContent;
                    // Built from the test data rather than the integration; a null data query id
                    // becomes 0, and the diagnostics get no data query id.
                    var context = new DriverRunContext
                    {
                        DataQueryId = testConnectionData.DataQuery.DataQueryId ?? 0,
                        ConnectionString = dataQueryContent.Url.HtmlDecode(),
                        ConnectionConfigJson = dataQueryContent.RawJson,
                        Proxy = DriverProxy(),
                        BeforeRun = KillQuickBooksProcess,
                        Diagnostics = new ServerLogDiagnostics(AppContext?.LogsManager, null)
                    };

                    TestConnectionResult result = driver.TestConnection(context, CancellationToken.None);
                    if (result.Success)
                    {
                        queryResult.Success = true;
                        queryResult.Data = null;
                        return true;
                    }

                    queryResult.Success = false;
                    queryResult.Data = result.Error;
                }
                catch (Exception errorException)
                {
                    errorException.LogExceptionError($"TestConnection {attempt}");
                    queryResult.Success = false;
                    queryResult.Data = errorException.LogExceptionError("TestConnection");
                }

                return false;
            }, DateUtils.Seconds5, 3, idx => !_ended, a => DateUtils.Seconds5.Add(new TimeSpan(0, 0, a * 5)));

            return queryResult;
        }

        /// <summary>
        /// Trigger that file has changed and we need to update server.
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="customSyncObject"></param>
        protected void TriggerFileChanges(string fileName, CustomSyncObject customSyncObject)
        {
            LogHelper.Info("TriggerFileChanges " + fileName);
            FileChanged?.Invoke(this, new DataChangeArgs(WatcherChangeTypes.Changed, Path.GetDirectoryName(fileName), Path.GetFileName(fileName))
            { FileboxIntegration = _fileboxIntegration, CustomSyncObject = customSyncObject });
        }

        /// <summary>
        /// Handles each one-shot tick under the query mutex. If ended, it closes the timer and
        /// returns; otherwise it disables the timer, builds a CustomSyncObject from the
        /// integration, and runs DoQuery. The finally block re-arms the timer only while not ended
        /// and the timer still exists, then releases the mutex.
        /// </summary>
        private void ChangesTimer(object sender, ElapsedEventArgs args)
        {
            try
            {
                _queryMutex.WaitOne();
                if (_ended)
                {
                    LogHelper.Info("ChangesTimer - already ended. " + _fileboxIntegration);
                    SafeEndTimer();
                    return;
                }
                // Disabled for the whole run so the next tick cannot start until the finally block
                // re-enables it.
                _syncTimer.Enabled = false;
                CustomSyncObject customSyncObject = new CustomSyncObject
                {
                    Query = _fileboxIntegration.DecodedQuery(),
                    DataQueryId = _fileboxIntegration.DataQuery.DataQueryId.ToIntOrZero(),
                    FileBoxId = _fileboxIntegration.FileBoxId
                };

                DoQuery(customSyncObject);
            }
            catch (Exception errorException)
            {
                errorException.LogExceptionError("SQL Driver -> ChangesTimer.");
            }
            finally
            {
                // The null check matters because SafeEndTimer sets the field to null, possibly
                // from the ended branch just above.
                if (!_ended && _syncTimer != null)
                {
                    _syncTimer.Enabled = true;
                    _syncTimer.Start();
                }
                _queryMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Safe end timer.
        /// </summary>
        private void SafeEndTimer()
        {
            if (_fileboxIntegration != null)
            {
                LogHelper.Info("SafeEndTimer " + _fileboxIntegration);
            }
            // Will Close the timer if not null!
            _syncTimer.SafeClose();
            _syncTimer = null;
        }

        /// <summary>
        /// Creates the document's FileState on first use, then records both modified times and the
        /// id. It returns true both when the update succeeds and after a logged exception.
        /// </summary>
        public bool CommitFile(string file, DateTime modified, int docId, DateTime recordModifiedUtc)
        {
            try
            {
                if (!_files.ContainsKey(docId))
                {
                    _files[docId] = new FileState();
                }
                _files[docId].FileModifiedUtc = modified;
                _files[docId].RecordModifiedUtc = recordModifiedUtc;
                _files[docId].DocumentId = docId;

                return true;
            }
            catch (Exception errorException)
            {
                errorException.LogExceptionError("Error commiting file " + file);
            }
            return true;
        }

        /// <summary>
        /// This member and the rest up to UpdatePhysicalFilesPermissions meet the interface with
        /// fixed results and do no work; a null return here means nothing was computed.
        /// </summary>
        public bool UpdateConnection()
        {
            return true;
        }

        public bool IsFileRenamed(string fullPath, string oldPath)
        {
            return false;
        }

        public bool IsFileChanged(string fullPath, string oldPath)
        {
            return false;
        }

        public bool ReplaceConfigFilesPathsRecursive(string dir)
        {
            return true;
        }

        public bool TryAddLocalDirectory(string dir)
        {
            return true;
        }

        public bool RenameFileBox(string oldname, string newname)
        {
            return true;
        }

        public bool RenameFolder(string oldname, string newname)
        {
            return true;
        }

        public bool AddToMovedDeleted(string file)
        {
            return true;
        }

        public bool TryAddDeletedFile(string file)
        {
            return true;
        }

        public void ApplyConfigChange()
        {
        }

        public bool AddToDeletedConfigFiles(string file)
        {
            return true;
        }

        public IList<FolderSettings> CheckPermissionsAndFolderOnline(bool force)
        {
            return null;
        }

        public IList<string> GetFilesUnderDirectory(string dir)
        {
            return null;
        }

        public void DoServerPollingNow()
        {
        }

        public void PauseWatching()
        {
        }

        public void ResumeWatching()
        {
        }

        public void PausePolling()
        {
        }

        public void ResumePolling()
        {
        }

        public void CancelRunningTests()
        {
        }

        public MultiParamResult DoTestDownloadUpload(int retries)
        {
            return null;
        }

        public string GetPhysicalLocationPassword(string fileName)
        {
            return null;
        }

        public Dictionary<string, MultiParamResult> GetFoldersRecursiveErrors(IList<FolderSettings> listFolders)
        {
            return null;
        }

        public FolderSettings GetFolderRootSettings(string dir)
        {
            return null;
        }

        public bool UpdatePhysicalFilesPermissions(bool force)
        {
            return true;
        }

        /// <summary>
        /// Passes the call to CommonOperations with no null check, so CommonOperations must be set
        /// before Init, which calls this.
        /// </summary>
        public MultiParamResult DoLogin(int retries)
        {
            return CommonOperations.DoLogin(retries);
        }

        /// <summary>
        /// Matches the render endpoint's JSON reply: the rendered SQL arrives under the
        /// rendered_query key and is HTML-decoded by DoQuery before use.
        /// </summary>
        [DataContract]
        public class RenderedQueryResponse
        {
            [DataMember(Name = "rendered_query")]
            public string RenderedQuery { get; set; }
        }
    }
}
