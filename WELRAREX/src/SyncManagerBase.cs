/*
 * Watches local folders and server notifications and turns them into queued sync requests that a
 * single background thread processes one at a time. Init wires the watcher provider's events,
 * starts the provider, launches the sync thread and a config timer; Stop reverses this. Watcher
 * and server events may arrive on other threads, and most handlers hand their work to the thread
 * pool, which calls AddOrUpdateTask to place deduplicated requests on the shared _syncRequests
 * queue. The sync thread dequeues due items, runs each sync on a task with a time limit, commits
 * or reschedules the result, and records it in the local DB, the report history and the
 * notifications. A 10-second timer repeatedly cleans old cache files and refreshes the provider's
 * server connection.
 */
using WELRAREX.Syncers;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Timers;
using Talvezo.DotNet.Utils;
using LormeVio.DB;
using LormeVio;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.WinUtils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.WinUtils.IO;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using System.Threading.Tasks;

namespace WELRAREX
{
    /// <summary>
    /// Derived managers can override the watcher handlers, the retry delay, PreSyncValidations and
    /// SyncFile; Init must run before any queued work is processed, and Stop ends it.
    /// </summary>
    public abstract class SyncManagerBase : ISyncReports, IServiceComponent
    {
        /// <summary>
        /// Seconds added to the retry delay for each failed attempt; GetNextUpdateTimeForFile
        /// multiplies it by the failure count.
        /// </summary>
        public virtual int FileRetryBaseDelaySeconds { get; protected set; } = 10;

        public IAppContext AppContext { get; set; }
        public List<FileReport> SyncedFilesReport { get; set; }
        public IFileWatcherProvider FileWatcherProvider { get; set; }

        /// <summary>
        /// Shared between the event handlers, which enqueue, and the sync thread, which dequeues
        /// and re-enqueues; it is the only hand-off between them.
        /// </summary>
        protected readonly SearchableQueue<SyncItemRequest> _syncRequests = new SearchableQueue<SyncItemRequest>();

        Thread _syncThread;
        /// <summary>
        /// Polled by the sync loop on each pass; Stop sets it and then waits on the thread.
        /// </summary>
        bool _isSyncThreadStopped;
        /// <summary>
        /// Makes concurrent created-file handlers, each running on its own pool task, initialise a
        /// folder's config file one at a time.
        /// </summary>
        private readonly Mutex _rewriteIniMutex = new Mutex();
        /// <summary>
        /// Built with AutoReset false, so each run is restarted by OnTimedEvent itself; Stop
        /// disposes it and sets it to null.
        /// </summary>
        System.Timers.Timer _configTimer = null;

        /// <summary>
        /// Returns when a failed item may be tried again, or null to drop it; the sync loop
        /// re-queues only when a value comes back.
        /// </summary>
        protected virtual DateTime? GetNextUpdateTimeForFile(SyncItemRequest item)
        {
            // A file locked by the server is not retried at all, whatever its failure count.
            if (item.Result == SyncResult.FileLockedByServer) return null;
            // The delay grows linearly and is capped at twice DateUtils.SecondsInHour; with the
            // 10-second base, 3 failures give 30 seconds from now.
            return DateTime.UtcNow.AddSeconds(Math.Min(item.FailedAttempts * FileRetryBaseDelaySeconds, DateUtils.SecondsInHour * 2));
        }

        /// <summary>
        /// Set by Stop; Init and OnTimedEvent check it so a shutdown that starts during
        /// initialisation stops further setup.
        /// </summary>
        bool _ended = false;

        /// <summary>
        /// Returns false when Stop has been called while the provider was initialising or starting,
        /// and true after the thread, the timer and the message hook are running.
        /// </summary>
        public virtual bool Init()
        {
            _ended = false;
            LogHelper.Info("Initializing under user " + Environment.UserName);
            SyncedFilesReport = new List<FileReport>();

            // The new GUID gives this start-up notification a fresh identifier each time Init
            // runs.
            NotifyStatus(NotifyMessage.Create(Guid.NewGuid().ToString(), NotifyMessageType.NEW_FILES_PROCESS, null));
            // The 10-second interval sets how often OnTimedEvent cleans the cache and refreshes
            // the server connection.
            _configTimer = new System.Timers.Timer(10 * 1000);
            _configTimer.Elapsed += OnTimedEvent;
            
            // Handlers are attached before the provider is initialised and started, so events it
            // raises during Init or Start are not lost.
            FileWatcherProvider.FileChanged += fileSWatch_Changed;
            FileWatcherProvider.FileCreated += fileSWatch_Created;
            FileWatcherProvider.FileRenamed += fileSWatch_Renamed;
            FileWatcherProvider.FileWatchError += fileSWatch_Error;
            FileWatcherProvider.FileDeleted += fileSWatch_Deleted;
            FileWatcherProvider.FileChangedPolling += fileSWatch_ChangedPolling;
            FileWatcherProvider.FileDisconnectedFromServer += fileDisconnectedFromServer;
            FileWatcherProvider.FileConnectedFromServer += fileConnectedFromServer;
            FileWatcherProvider.FileConfigUpdatedFromServer += fileConfigUpdatedFromServer;

            LogHelper.Info("Initializing FileSystem Events Listener");
            FileWatcherProvider.Init();

            // Stop may run on another thread while the provider initialises; checking here
            // prevents starting the listener after shutdown began.
            if (_ended) return false;

            LogHelper.Info("Starting FileSystem Events Listener");
            FileWatcherProvider.Start();

            if (_ended) return false;

            LogHelper.Info("Starting the sync thread");

            // The flag is cleared before the thread starts so the loop does not exit on its first
            // check after a previous Stop.
            _isSyncThreadStopped = false;
            _syncThread = new Thread(SyncThreadMethod);
            _syncThread.Start(this);
            _syncThread.IsBackground = true;

            _configTimer.Enabled = true;
            // With AutoReset false the timer fires once; OnTimedEvent restarts it in its finally
            // block, so a run never overlaps the next.
            _configTimer.AutoReset = false;
            _configTimer.Start();
            // Runs the cleanup and connection refresh at once instead of waiting the first 10
            // seconds.
            OnTimedEvent(null, null); // cause the first time to load the config

            // Without a message handler, settings messages cannot force an early poll; the rest of
            // Init still works.
            if (AppContext.MessageHandler != null)
            {
                AppContext.MessageHandler.AfterMessageHandler += MessageHandler_AfterMessageHandler;
            }

            return true;
        }

        /// <summary>
        /// Settings, folder settings and update-flow messages make the provider poll the server at
        /// once instead of waiting for its own schedule.
        /// </summary>
        private void MessageHandler_AfterMessageHandler(NotifyMessage msg)
        {
            if (FileWatcherProvider == null) return;
            if (msg.MessageType == NotifyMessageType.SETTINGS_CHANGED ||
                msg.MessageType == NotifyMessageType.FOLDER_SETTING_CHANGED ||
                msg.MessageType == NotifyMessageType.UPDATE_V2_FLOW)
            {
                LogHelper.Info($"Got {msg.MessageType}, Force polling request");
                FileWatcherProvider.DoServerPollingNow();
            }
        }

        /// <summary>
        /// Deletes cache files of a kind the provider would sync once they are old enough; a
        /// failure on one file is logged and the loop moves to the next.
        /// </summary>
        private void CleanOldFiles()
        {
            try
            {
                // The files come from the helper in its own order, and the loop below depends on
                // that order because it stops early.
                var files = WinDirectoryUtils.GetFilesByLastModifiedFile(AppContext.CacheDir, DirectoryUtils.WILDCARD);
                var now = DateTime.UtcNow;
                foreach (var file in files)
                {
                    try
                    {
                        // Files the provider would not sync are skipped without ending the loop.
                        if (FileWatcherProvider.IsValidFileForSync(file.FullName))
                        {
                            // TimeSpan.Days counts whole days, so a file written 47 hours ago
                            // gives 1 and is kept, while one written 48 hours ago gives 2 and is
                            // deleted.
                            if ((now - file.LastWriteTimeUtc).Days > 1)
                            {
                                FilesUtils.SafeDeleteFile(file.FullName, 1);
                            }
                            else break;
                        }
                    } catch (Exception ex)
                    {
                        ex.LogExceptionError($"Error in deleting old file {file.FullName}");
                    }
                }
            } catch (Exception ex)
            {
                ex.LogExceptionError($"Error in CleanOldFiles");
            }
        }

        /// <summary>
        /// Static thread entry that receives the manager as its parameter and loops until
        /// _isSyncThreadStopped is set, then clears whatever is still queued.
        /// </summary>
        static void SyncThreadMethod(Object param)
        {
            LogHelper.Info("Start thread for syncing files");
            var syncManagerBase = (SyncManagerBase)param;

            SyncItemRequest requestItem = null;
            SyncItemRequest resultItem = null;

            while (!syncManagerBase._isSyncThreadStopped)
            {
                // Default pause between passes is 10 ms; an empty queue raises it to 1500 ms and a
                // skipped item lowers it to 0. Each continue still runs the finally block, which
                // applies this pause.
                var sleepTime = 10;
                try
                {
                    // When the queue is empty, requestItem stays null, so FinalizeTask in the
                    // finally block returns at once.
                    if (syncManagerBase._syncRequests.IsEmpty())
                    {
                        sleepTime = 1500; // there is not files
                        continue;
                    }
                    // Dequeue can return null, which is logged and treated as a pass with nothing
                    // to do.
                    requestItem = syncManagerBase._syncRequests.Dequeue();
                    if (requestItem == null)
                    {
                        LogHelper.Warn("Failed to get queue item");
                        continue;
                    }
                    // An item not yet due goes to the back of the queue, so the loop keeps cycling
                    // through waiting items with 10 ms pauses until one is due.
                    if (!requestItem.IsTimeForItem())
                    {
                        syncManagerBase._syncRequests.Enqueue(requestItem);
                        LogHelper.Debug($"Not a time for the item {requestItem.FilePath}. next={requestItem.NextSyncTime}");
                        continue;
                    }

                    // Counted after the dequeue; the message appears only at exact multiples of
                    // 1000, such as 1000 or 2000 items left, not at every pass.
                    var size = syncManagerBase._syncRequests.Count();
                    if ((size % 1000) == 0 && size >= 1000)
                    {
                        LogHelper.Info($"Items in queue {size}");
                    }

                    // get the file date from disk. The bad thing about this is that maybe the file is locked by excel.exe
                    requestItem.InitFileLastWrite();

                    // Check if the file is already synced from DB (either file was already synced or that the file was added directly to queue from server)
                    if (requestItem.UseCachedDates &&
                        !syncManagerBase.FileWatcherProvider.IsValidFileFromLocalDB(requestItem.GetKey(), requestItem.FileModifiedTime))
                    {
                        // A skip is cheap, so the next item is taken without any pause.
                        sleepTime = 0;
                        LogHelper.Debug("Skip. File " + requestItem.FilePath + " already synced with same date.");
                        continue;
                    }

                    // Runs only for items that passed the due-time and cached-date checks above.
                    requestItem.Init();

                    LogHelper.Info($"Queue Count={size} Task starting {requestItem.FilePath} changed date {requestItem.FileModifiedTime}");

                    // StartSyncTask returns the same request object it was given, so resultItem
                    // and requestItem point to one instance updated by the sync.
                    resultItem = syncManagerBase.StartSyncTask(requestItem);

                    // A completed or not-relevant result commits the file's disk time, document id
                    // and record time through the provider, so later cached-date checks can skip
                    // this version.
                    if (resultItem.IsCompletedOrNotRelevant)
                    {
                        LogHelper.Info($"Task succeeded res={resultItem.Result} {requestItem.FilePath}");
                        // need to commit the file only to db!
                        syncManagerBase.FileWatcherProvider.CommitFile(requestItem.FilePath, requestItem.FileModifiedTime,
                            requestItem.ResultDocumentId, resultItem.RecordModifiedTime);
                    }
                    else
                    {
                        // The failure count is raised before computing the next time, so the first
                        // failure already waits one base delay.
                        requestItem.FailedAttempts++;
                        // A null time, as for a server-locked file, leaves the item out of the
                        // queue until a new event adds it again.
                        requestItem.NextSyncTime = syncManagerBase.GetNextUpdateTimeForFile(requestItem);
                        if (requestItem.NextSyncTime.HasValue)
                        {
                            // add again for later checks if not a time for the item
                            syncManagerBase._syncRequests.Enqueue(requestItem);
                        }
                    }
                    continue;
                }
                catch (Exception ex)
                {
                    // requestItem can still be null when the failure happened before or during the
                    // dequeue.
                    var filePath = requestItem != null ? requestItem.FilePath : "";
                    ex.LogExceptionError("Error in sync items loop file=" + filePath);
                    continue;
                }
                finally
                {
                    // Runs on every pass, including skips and exceptions; FinalizeTask ignores
                    // passes where either item is null. Both are reset so the next pass does not
                    // reuse them.
                    syncManagerBase.FinalizeTask(requestItem, resultItem);
                    requestItem = null;
                    resultItem = null;
                    if (sleepTime > 0)
                    {
                        Thread.Sleep(sleepTime);
                    }
                }
            }

            // Requests left in the queue at shutdown are discarded rather than processed.
            try
            {
                LogHelper.Info("Start clear the queue.");
                syncManagerBase._syncRequests.Clear();
                LogHelper.Info("End clear the queue");
            } catch (Exception ex)
            {
                ex.LogExceptionError("Error clearing queue");
            }

            LogHelper.Info("End thread");
        }
        /// <summary>
        /// Stores the outcome in the local DB, adds it to the report history, raises notifications
        /// and, once the queue is empty, reports that syncing is done.
        /// </summary>
        private void FinalizeTask(SyncItemRequest item, SyncItemRequest result)
        {
            // Null on passes that ended before a sync ran, such as an empty queue, a not-yet-due
            // item or a cached-date skip.
            if (item == null || result == null) return;

            // The DB record is written for every finished sync, including results marked NotValid.
            AppContext.FilesDao.AddOrUpdate(DBFile.Create(item, result));

            // NotValid results are stored but do not appear in the history, history notifications
            // or error log.
            if (result.Result != SyncResult.NotValid)
            {
                lock (SyncedFilesReport)
                {
                    // The oldest entry is removed before adding once the count is over 2000, so
                    // the list settles at 2001 entries.
                    if (SyncedFilesReport.Count > 2000)
                    {
                        SyncedFilesReport.RemoveAt(0);
                    }
                    var rep = new FileReport()
                    {
                        DocumentId = item.ResultDocumentId,
                        FilePath = item.FilePath,
                        Result = result.Result,
                        UTCTime = DateTime.UtcNow,
                        UTCTimeStamp = DateUtils.UnixTimestampLong(DateTime.UtcNow),
                        ErrorInfo = result.LastError,
                        FolderId = item.SyncFileConfig?.FolderID
                    };
                    SyncedFilesReport.Add(rep);
                }

                // The whole history list is serialized into each notification, not just the new
                // entry.
                NotifyStatus(new NotifyMessage()
                {
                    MessageType = NotifyMessageType.HISTORY_CHANGED,
                    Data = SyncedFilesReport.Serialize(),
                    Success = result.IsSuccess
                });

                // Only failed results go on to build a server log entry.
                TrySendLogReport(item, result);
            }

            // Sent after any finished sync that leaves the queue empty, even if this sync failed.
            if (_syncRequests.IsEmpty())
            {
                NotifyStatus(new NotifyMessage()
                {
                    MessageType = NotifyMessageType.SYNC_DONE,
                    Success = true
                });
            }
        }
        /// <summary>
        /// Builds an error log entry for a failed sync and hands it to the logs manager; any
        /// exception here is logged and not passed on.
        /// </summary>
        private void TrySendLogReport(SyncItemRequest item, SyncItemRequest result)
        {
            // Successful results produce no log entry.
            if (result.IsSuccess) return;
            var text = result.ToHelpString();
            // When the request's last error parses as a server error with a message, that message
            // is appended to the help text.
            var serverError = ServerError.TryLoadFromJson(item.LastError);
            if (serverError != null && !string.IsNullOrWhiteSpace(serverError.Message))
            {
                text += serverError.Message;
            }
            try
            {
                ServerLog log = new ServerLog()
                {
                    action = ServerLogs.ERROR_LOG,
                    file_name = Path.GetFileName(item.FilePath),
                    location = item.SyncFileConfig?.FolderID,
                    text = text
                };
                // Only requests carrying a custom sync object with a positive query id get the
                // query id on the log and a direct error report through the provider.
                if (item.CustomSyncObject != null && item.CustomSyncObject.DataQueryId > 0)
                {
                    LogHelper.Debug($"TrySendLogReport: add data_query_id={item.CustomSyncObject.DataQueryId}");
                    log.query_id = item.CustomSyncObject.DataQueryId;

                    FileWatcherProvider.ReportError(item.CustomSyncObject, text);
                }
                LogHelper.Debug($"TrySendLogReport text={log.text} file_name={log.file_name} location={log.location}");

                // The entry is handed to the logs manager rather than sent here.
                AppContext.LogsManager.Add(log);
            } catch (Exception ex)
            {
                ex.LogExceptionError("TrySendLogReport " + item.FilePath);
            }
        }

        /// <summary>
        /// Stops the timer, ends the provider and detaches handlers, signals the sync thread and
        /// waits for it, then ends the logs manager; each stage logs its own errors and the method
        /// returns true.
        /// </summary>
        public virtual bool Stop()
        {
            LogHelper.Info("SyncManager, start stopping");
            // Set first so a running Init or OnTimedEvent sees the shutdown.
            _ended = true;
            try
            {
                // Nulling the field after disposal lets OnTimedEvent's finally block see the timer
                // is gone and skip restarting it.
                if (_configTimer != null)
                {
                    _configTimer.Stop();
                    _configTimer.Dispose();
                    _configTimer = null;
                }
            } catch (Exception ex)
            {
                ex.LogExceptionError("ConfigTimer end error");
            }

            try
            {
                // detach the event handlers
                if (FileWatcherProvider != null)
                {
                    // The provider is ended before its handlers are detached.
                    FileWatcherProvider.End();
                    FileWatcherProvider.FileChanged -= fileSWatch_Changed;
                    FileWatcherProvider.FileCreated -= fileSWatch_Created;
                    FileWatcherProvider.FileRenamed -= fileSWatch_Renamed;
                    FileWatcherProvider.FileWatchError -= fileSWatch_Error;
                    FileWatcherProvider.FileDeleted -= fileSWatch_Deleted;
                    FileWatcherProvider.FileDisconnectedFromServer -= fileDisconnectedFromServer;
                    FileWatcherProvider.FileConnectedFromServer -= fileConnectedFromServer;
                }
                // Set only after the watcher is ended, so the loop may still take items that were
                // queued until then.
                _isSyncThreadStopped = true;
                if (_syncThread != null)
                {
                    LogHelper.Info("Waiting for sync thread to exit");
                    // Waits up to 100 seconds; one sync may run up to 15 minutes in StartSyncTask,
                    // so the wait can end first.
                    var joinSuccessful = _syncThread.Join(1000 * 100);
                    if (!joinSuccessful)
                    {
                        try
                        {
                            LogHelper.Warn("Failed to wait for sync thread. Abort thread.");
                            // Used only when the join times out; exceptions from Abort are logged
                            // and shutdown continues.
                            _syncThread.Abort();
                        }
                        catch (Exception e)
                        {
                            e.LogExceptionError("Exception in abort thread stop");
                        }
                    }
                    LogHelper.Info($"Done Waiting for thread -> thread state {_syncThread.ThreadState}");
                }
                // The logs manager is ended and cleared, so TrySendLogReport calls made after Stop
                // find it null.
                AppContext.LogsManager?.End();
                AppContext.LogsManager = null;
            }
            catch (Exception e)
            {
                e.LogExceptionError("Exception in stop");
            }

            return true;
        }

        /// <summary>
        /// To do before sync file
        /// </summary>
        /// <returns>true if should continue sync request, otherwise false and the request will be ignored</returns>
        protected virtual bool PreSyncValidations(SyncItemRequest r)
        {
            // Default check asks the provider whether the path belongs to a synced location;
            // overrides can add further rules.
            return FileWatcherProvider.IsValidFileForSync(r.FilePath);
        }

        /// <summary>
        /// Start sync file
        /// </summary>
        protected virtual bool SyncFile(SyncItemRequest r)
        {
            // Without a folder config there is nothing to sync against, so the request fails
            // before any validation.
            if (r.SyncFileConfig == null)
            {
                LogHelper.Warn("Sync file " + r.FilePath + " is missing config file.");
                return false;
            }

            // A false result here leaves the request's result unfilled, because DoSync never runs.
            if (!PreSyncValidations(r))
            {
                return false;
            }

            // Each file gets a new syncer with its own Excel helper, so no syncer state carries
            // between files.
            IFileSync fileSync = new FileSyncer()
            {
                AppContext = this.AppContext,
                FileSyncRequest = r,
                ExcelPhysicalSupply = new ExcelInfo() { AppContext = AppContext }
            };
            // DoSync fills the request's result fields, which the sync loop reads afterwards.
            return DoSync(fileSync);
        }

        /// <summary>
        /// Runs the syncer's stages in order: InitSync, IsSyncable, a syncing notification, then
        /// Sync; the result is written back to the request and the syncer finalised on every path.
        /// </summary>
        protected bool DoSync(IFileSync fileSync)
        {
            try
            {
                bool syncable = false;
                // A failed InitSync returns false, but the finally block still copies the syncer's
                // state into the request.
                if (!fileSync.InitSync())
                {
                    return false;
                }
                syncable = fileSync.IsSyncable();
                // An auto-sync folder whose file is missing on the server is still synced, so the
                // sync can create the server file box.
                if (!syncable && fileSync.FileSyncRequest.SyncFileConfig.AutoSync && fileSync.Result == SyncResult.ServerFileNotFound)
                {
                    syncable = true;
                    LogHelper.Info("Got ServerFileNotFound, but file is autoSync. Need to create file box.");
                }
                if (!syncable)
                {
                    return false;
                }
                // Sent only when a sync is about to start, so the UI can show the file as in
                // progress.
                NotifyStatus(new NotifyMessage
                {
                    MessageType = NotifyMessageType.SYNCING_FILE,
                    Data = new FileReport()
                    {
                        FilePath = fileSync.FileSyncRequest.FilePath,
                        FolderId = fileSync.FileSyncRequest.SyncFileConfig != null ? fileSync.FileSyncRequest.SyncFileConfig.FolderID : "",
                        Result = SyncResult.SyncStart,
                        UTCTimeStamp = DateUtils.UnixTimestampLong(DateTime.UtcNow)
                    }.Serialize(),
                    Success = true
                });
                // Exceptions thrown here or above are logged in the catch and the method falls
                // through to return false.
                return fileSync.Sync();
            }
            catch (Exception ex)
            {
                ex.LogExceptionError($"Error syncing file {fileSync.FileSyncRequest.FilePath}, status {fileSync.Status}, result {fileSync.Result}");
            }
            finally
            {
                // FillResult runs before FinalizeSync, so the result is copied before the syncer
                // finalises.
                fileSync.FileSyncRequest.FillResult(fileSync);
                fileSync.FinalizeSync();
            }
            // Reached only after an exception was caught.
            return false;
        }

        /// <summary>
        /// Runs SyncFile on a pool task and waits up to 15 minutes; the request is passed as the
        /// task state, so AsyncState returns the same object whose fields SyncFile filled.
        /// </summary>
        private SyncItemRequest StartSyncTask(SyncItemRequest r)
        {
            var t = Task.Factory.StartNew((obj) => {
                SyncFile(r);
            }, r);
            // If the wait times out, the method returns anyway with whatever result fields the
            // request holds at that moment.
            t.Wait(1000 * 60 * 15);
            var result = t.AsyncState as SyncItemRequest;

            LogHelper.Info($"File={result.FilePath} task result={result.Result} document={result.ResultDocumentId} attempts={result.FailedAttempts}");
            return result;
        }
        /// <summary>
        /// Queues a request for a path unless one for the same path is already queued; autoSync
        /// skips the provider's validity check.
        /// </summary>
        private void AddOrUpdateTask(string filePath, bool autoSync, bool useCachedDates = true)
        {
            // For auto-sync callers the path is queued even when the provider would not list it as
            // valid.
            if (!autoSync && !FileWatcherProvider.IsValidFileForSync(filePath)) return;
            try
            {
                // A path already waiting keeps its existing request, including its failure count
                // and next sync time.
                if (_syncRequests.Exists(filePath))
                {
                    return;
                }
                // NextSyncTime is now, so the sync loop treats the new request as due on its first
                // pass; Created marks it as not yet processed.
                _syncRequests.Enqueue(new SyncItemRequest()
                {
                    FilePath = filePath,
                    NextSyncTime = DateTime.UtcNow,
                    Status = SyncStatus.Created,
                    UseCachedDates = useCachedDates
                });
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("AddOrUpdateTask->Exception " + filePath);
            }
        }
        /// <summary>
        /// Handles a deleted path on a pool task: a deleted config file is handed to the provider,
        /// while a deleted valid Excel file has its DB record removed and a new request queued.
        /// </summary>
        protected virtual void fileSWatch_Deleted(object sender, FileSystemEventArgs arg2)
        {
            string fullPath = null;
            string fileName = null;
            try
            {
                fullPath = arg2.FullPath;
                fileName = arg2.Name;
                LogHelper.Debug("Deleted " + fullPath + " " + fileName);

                // Work leaves the watcher's event thread at once; exceptions inside the task are
                // handled there, not by the outer catch.
                Task.Run(() =>
                {
                    // For non-Excel paths only a file named like AppContext.DrIniFile matters; any
                    // other non-Excel deletion is ignored.
                    if (!ExcelUtils.IsExcelFile(fullPath))
                    {
                        try
                        {
                            // Compared by file name without case, so the ini file is recognised in
                            // any directory.
                            if (Path.GetFileName(fileName).CmpNoCase(AppContext.DrIniFile))
                            {
                                // the dr.ini file deleted. need to do something with the directory!!!!
                                FileWatcherProvider.AddToDeletedConfigFiles(fullPath);
                            }
                        }
                        catch (Exception ex)
                        {
                            ex.LogExceptionError("Exception in fileSWatch_Deleted " + fullPath);
                        }
                        return;
                    }

                    // Excel files outside synced locations are logged and left alone.
                    if (!FileWatcherProvider.IsValidFileForSync(fullPath))
                    {
                        LogHelper.Info("File deleted, but not relevant " + fullPath);
                        return;
                    }
                    LogHelper.Info("File deleted " + fullPath);

                    try
                    {
                        // The record is removed before queueing; a DB failure is logged and the
                        // request is still queued.
                        AppContext.FilesDao.Delete(fullPath);
                    } catch (Exception ex)
                    {
                        ex.LogExceptionError("Error UpdatingDB in fileSWatch_Deleted");
                    }

                    // The deleted path is queued with cached dates on, so the sync loop processes
                    // the missing file like any other request.
                    AddOrUpdateTask(fullPath, false);
                });
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("fileSWatch_Deleted"); 
            }
        }

        /// <summary>
        /// Removes DB records for files the server disconnected, matched by path and folder, then
        /// tells listeners which files were removed.
        /// </summary>
        protected virtual void fileDisconnectedFromServer(List<FileReport> filesList)
        {
            try
            {
                // A failure on any file stops the remaining deletions, but the removal message
                // below is still sent.
                foreach (var f in filesList)
                {
                    AppContext.FilesDao.DeleteByLocationAndFile(f.FilePath, f.FolderId); 
                }
            } catch (Exception ex)
            {
                ex.LogExceptionError("Error UpdatingDB in fileSWatch_Deleted");
            }

            // Skipped when there is no message handler.
            AppContext.MessageHandler?.SendMessage(new NotifyMessage()
            {
                Success = true,
                MessageType = NotifyMessageType.FILES_REMOVED,
                Data = filesList.Serialize()
            });
        }
        /// <summary>
        /// Queues every file from a server config update; a failure on one file is logged as a
        /// warning and the loop goes on.
        /// </summary>
        private void fileConfigUpdatedFromServer(List<FileReport> files)
        {
            try
            {
                int size = files.Count;
                int counter = 0;
                foreach (var file in files)
                {
                    try
                    {
                        counter++;
                        LogHelper.Debug("Force adding file for sync " + file.FilePath);
                        AddOrUpdateTask(file.FilePath, false);
                        // With 1200 files, progress is logged at 500, 1000 and 1200, since the
                        // last file also meets counter >= size.
                        if (counter % 500 == 0 || counter >= size)
                        {
                            LogHelper.Info($"Added {counter} of {size} files to queue.");
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.LogExceptionWarn("fileConfigUpdatedFromServer -> loop error " + file.FilePath);
                    }
                }
            } catch (Exception ex)
            {
                ex.LogExceptionError("fileConfigUpdatedFromServer");
            }
        }
        /// <summary>
        /// Only forwards the list of files the server connected as a FILES_ADDED message; nothing
        /// is queued here.
        /// </summary>
        private void fileConnectedFromServer(List<FileReport> filesList)
        {
            AppContext.MessageHandler?.SendMessage(new NotifyMessage()
            {
                Success = true,
                MessageType = NotifyMessageType.FILES_ADDED,
                Data = filesList.Serialize()
            });
        }

        /// <summary>
        /// Handles created paths on a pool task: directories are ignored, a new config file may
        /// register its folder, and a new Excel file gets a folder config found or written before
        /// it is queued.
        /// </summary>
        protected virtual void fileSWatch_Created(object sender, FileSystemEventArgs arg)
        {
            string fullPath;
            try
            {
                fullPath = arg.FullPath;
                LogHelper.Debug("Created " + fullPath);

                // Exceptions inside the task are logged by its own catch; the outer catch only
                // covers reading the event arguments.
                Task.Run(() =>
                {
                    try
                    {
                        // Watched directories also raise created events; they are logged and
                        // ignored.
                        if (Directory.Exists(fullPath))
                        {
                            LogHelper.Info("Directory Created " + fullPath + ", do nothing");
                            return;
                        }

                        // A new file named like AppContext.DrIniFile is handled here and never
                        // queued as a sync request.
                        if (Path.GetFileName(fullPath).CmpNoCase(AppContext.DrIniFile))
                        {
                            // the dr.ini file created. need to do something with the directory!!!!
                            // initiate the directory in 30 seconds
                            var location = Path.GetDirectoryName(fullPath);
                            // Reads the config from the folder that now holds the ini file.
                            var config = SyncFileConfig.GetConfig(location);
                            // Only folders whose config is not auto-sync are handed to the
                            // provider as local directories; either way the method returns.
                            if (config != null && !config.AutoSync)
                            {
                                // can happen directory that was created without ini, and then created.
                                LogHelper.Info("Dr ini file is created " + fullPath + " -> need to update the directory in 30 seconds.");
                                FileWatcherProvider.TryAddLocalDirectory(location);
                            }
                            return;
                        }

                        // Created files that are not Excel files fall through and are ignored.
                        if (ExcelUtils.IsExcelFile(fullPath))
                        {
                            LogHelper.Info("File created " + fullPath);
                            // need to create task for this file sync.
                            var location = Path.GetDirectoryName(fullPath);
                            SyncFileConfig config = null;
                            try
                            {
                                // Acquired inside the try, so the finally block releases it even
                                // if TryInitConfigFile throws.
                                this._rewriteIniMutex.WaitOne();
                                config = SyncFileConfig.TryInitConfigFile(location);
                            } finally
                            {
                                _rewriteIniMutex.ReleaseMutex();
                            }
                            // With no config in the folder, the provider's root folder settings
                            // decide whether one should be written.
                            if (config == null)
                            {
                                // A null result means no managed root covers this folder, and the
                                // file is not queued.
                                var folderSettings = FileWatcherProvider.GetFolderRootSettings(location);
                                if (folderSettings == null) LogHelper.Info("Folder " + location + " is not managed.");
                                else if (folderSettings.AutoSync && folderSettings.FolderIncludeSub)
                                {
                                    // maybe the file is missing from the directory.. (he has autoSync at sub folder setting)
                                    config = SyncFileConfig.WriteIniFromSyncLocation(location, folderSettings.AutoSync, null);
                                } else
                                {
                                    LogHelper.Info($"Folder {location} is not managed -> AutoSync={folderSettings.AutoSync} FolderIncludeSub={folderSettings.FolderIncludeSub}");
                                }
                            }
                            // Any config found or written queues the file with cached dates off,
                            // so the date check in the sync loop does not skip it.
                            if (config != null)
                            {
                                FileChangedImpl(fullPath, config.AutoSync, false);
                            }
                        }
                    } catch (Exception ex)
                    {
                        ex.LogExceptionError("Error in file/directory created event " + fullPath);
                    }    
                });
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("fileSWatch_Created");
            }
        }

        /// <summary>
        /// Handles renames on a pool task, trying four cases in order: a file change reported as a
        /// rename, a file rename, a renamed config file, and a renamed folder.
        /// </summary>
        protected virtual void fileSWatch_Renamed(object sender, FileSystemEventArgs arg)
        {
            string fullPath;
            string oldFullPath;
            try
            {
                // The cast gives null for non-rename arguments, leaving both paths null.
                var rearg = arg as RenamedEventArgs;
                fullPath = rearg?.FullPath;
                oldFullPath = rearg?.OldFullPath;
                LogHelper.Debug("Renamed " + fullPath + ", " + oldFullPath);

                Task.Run(() =>
                {
                    // Checked first: when the provider sees a content change, the new path is
                    // queued and no rename handling runs.
                    if (FileWatcherProvider.IsFileChanged(fullPath, oldFullPath))
                    {
                        LogHelper.Info("File changed in rename event new=" + fullPath + " old=" + oldFullPath);
                        // probably got a changed event, but no state updated
                        AddOrUpdateTask(fullPath, false);
                        return;
                    }

                    // For a renamed file the provider renames the server file box; DB records for
                    // both names are removed only when that rename succeeds.
                    if (FileWatcherProvider.IsFileRenamed(fullPath, oldFullPath))
                    {
                        LogHelper.Info($"File Renamed from {oldFullPath} to {fullPath}, add the old file to polling");
                        // If the server-side rename fails, the local records are left as they are.
                        if (FileWatcherProvider.RenameFileBox(oldFullPath, fullPath))
                        {
                            LogHelper.Info($"Ok rename file, from {oldFullPath} to {fullPath}.");
                            try
                            {
                                // Both records are removed so neither the old nor the new name
                                // keeps a stale sync record.
                                AppContext.FilesDao.Delete(oldFullPath);
                                AppContext.FilesDao.Delete(fullPath);
                            } catch (Exception ex)
                            {
                                ex.LogExceptionError("Error UpdatingDB in fileSWatch_Renamed");
                            }
                        }
                        return;
                    }

                    // A config file renamed away is treated like a deleted one, using its old
                    // path.
                    if (Path.GetFileName(oldFullPath).CmpNoCase(AppContext.DrIniFile))
                    {
                        // the dr.ini file renamed. need to do something with the directory!!!!
                        LogHelper.Info($"Dr ini file renamed new={fullPath} old={oldFullPath}");
                        FileWatcherProvider.AddToDeletedConfigFiles(oldFullPath);
                        return;
                    }

                    // probably a folder has been renamed
                    if (Directory.Exists(fullPath))
                    {
                        // Runs only when the new path is an existing directory and the provider
                        // accepts the folder rename.
                        if (FileWatcherProvider.RenameFolder(oldFullPath, fullPath))
                        {
                            try
                            {
                                // Records under the old folder path are removed; a DB failure is
                                // logged and the files are still queued below.
                                AppContext.FilesDao.DeleteByDirectory(oldFullPath);
                            }
                            catch (Exception ex)
                            {
                                ex.LogExceptionError("Error UpdatingDB for directory in fileSWatch_Renamed");
                            }
                            LogHelper.Info($"Folder Renamed from {oldFullPath} to {fullPath}, add the old files to polling");
                            // Files are listed under the new path, so each one is queued under its
                            // current location.
                            var files = FileWatcherProvider.GetFilesUnderDirectory(fullPath);
                            foreach (var f in files)
                            {
                                AddOrUpdateTask(f, false);
                            }
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("fileSWatch_Renamed");
            }
        }

        /// <summary>
        /// Only logs the watcher error with the watcher's path when the sender is a
        /// FileSystemWatcher; any exception while logging is swallowed.
        /// </summary>
        protected virtual void fileSWatch_Error(object sender, ErrorEventArgs arg)
        {
            try
            {
                var fs = sender as FileSystemWatcher;
                LogHelper.Warn($"File watch error {arg.GetException()} {fs?.Path}");
            } catch {
            }
        }

        /// <summary>
        /// Polling reports go through the shared change path with cached dates on, so a file whose
        /// date matches its DB record is skipped by the sync loop.
        /// </summary>
        protected virtual void fileSWatch_ChangedPolling(object sender, FileState arg)
        {
            try
            {
                LogHelper.Debug($"Changed Polling {arg.FilePath} autoSync={arg.AutoSyncFolder}");
                // AutoSyncFolder from the polled state lets auto-sync folders bypass the validity
                // check.
                FileChangedImpl(arg.FilePath, arg.AutoSyncFolder, true);
            } catch (Exception ex)
            {
                ex.LogExceptionError("fileSWatch_ChangedPolling");
            }
        }

        /// <summary>
        /// Watcher change events are queued on a pool task with autoSync and cached dates off, so
        /// only valid files are queued and the sync loop does not skip them by date.
        /// </summary>
        protected virtual void fileSWatch_Changed(object sender, FileSystemEventArgs arg)
        {
            string fullPath;
            try
            {
                fullPath = arg.FullPath;

                LogHelper.Debug("Changed " + fullPath);
                Task.Run(() =>
                {
                    FileChangedImpl(fullPath, false, false);
                });
            } catch (Exception ex)
            {
                ex.LogExceptionError("fileSWatch_Changed");
            }
        }

        /// <summary>
        /// Common entry for created, changed and polled files; it applies the same validity rule as
        /// AddOrUpdateTask and then queues the path.
        /// </summary>
        private void FileChangedImpl(string fullPath, bool autoSync, bool useCachedDates)
        {
            // AddOrUpdateTask repeats this check; returning here only avoids the debug log for
            // files that are not queued.
            if (!autoSync && !FileWatcherProvider.IsValidFileForSync(fullPath))
            {
                return;
            }
            LogHelper.Debug($"File Changed {fullPath} autoSync={autoSync}");
            AddOrUpdateTask(fullPath, autoSync, useCachedDates);
        }

        /// <summary>
        /// Timer callback, also called once directly from Init; it cleans the cache and refreshes
        /// the provider's connection, then restarts the timer.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            try
            {
                // After Stop nothing is done, though the finally block still restarts the timer if
                // it has not been cleared yet.
                if (_ended)
                {
                    LogHelper.Debug("ConfigTimer->the component ended.");
                    return;
                }
                // Covers the window where Stop has already disposed and cleared the timer.
                if (_configTimer == null) return;

                // Disabled while the work runs, so a slow cleanup or connection update does not
                // overlap the next run.
                _configTimer.Enabled = false;
                CleanOldFiles();
                FileWatcherProvider.UpdateConnection();
            }
            finally
            {
                // Read into a local once so a Stop that clears the field during this block does
                // not cause a null access.
                var timer = _configTimer;
                if (timer != null)
                {
                    timer.Enabled = true;
                    timer.Start();
                }
            }

        }

        /// <summary>
        /// Nothing to start here; Init already started the listener, the sync thread and the timer.
        /// </summary>
        public virtual bool Start()
        {
            return true;
        }

        /// <summary>
        /// Sends a status message through the notify API if one is set; any exception is swallowed
        /// so notifications never interrupt the sync loop or the handlers.
        /// </summary>
        private void NotifyStatus(NotifyMessage msg)
        {
            try
            {
                AppContext.NotifyAPI?.SendMessage(msg, -1);
            }
            catch { }
        }
    }
}
