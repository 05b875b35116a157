/*
 * Turns change events for a filebox integration into queued SQL sync requests and uploads each
 * request through an SQLSyncer. A changed event runs FileChangedImpl on a thread-pool task. Only
 * events that arrive as DataChangeArgs for a valid path reach AddOrUpdateTask, which adds an
 * SqlItem to the shared _syncRequests queue. SyncFile turns a SyncItemRequest into an SQLSyncer
 * and hands it to DoSync. SyncNow skips the watcher and passes its object to
 * FileWatcherProvider.ForceRun. The created, renamed, deleted and server-report handlers do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using WELRAREX;
using LormeVio;
using SyncToAllServiceCommon.Models;
using SyncInterfaces.Models;
using SyncInterfaces.Interfaces;

namespace SQLSyncBL
{
    

    public class SQLSyncManager : SyncManagerBase
    {
        /// <summary>
        /// Read only by the SyncNow log line in this class.
        /// </summary>
        public FileboxIntegration DataContext { get; set; }

        public void SyncNow(CustomSyncObject customSyncObject)
        {
            LogHelper.Info($"SQLSyncManager->SyncNow {DataContext}, query={customSyncObject.Query}");
            // Tags are serialized for the log only when present, so an untagged run logs just the
            // query.
            if (!customSyncObject.Tags.IsNullOrEmpty())
            {
                LogHelper.Info("SQLSyncManager->SyncNow tags="+customSyncObject.Tags.Serialize());
            }
            FileWatcherProvider.ForceRun(customSyncObject);
        }

        /// <summary>
        /// The server log queue belongs to the whole service and every integration shares it, so
        /// stopping one integration starts the queue again after the base stop has ended it.
        /// </summary>
        public override bool Stop()
        {
            // The reference is taken before base.Stop so it is still held afterwards. It goes back
            // onto AppContext only if Init with the current context succeeds.
            var logs = AppContext?.LogsManager;
            bool result = base.Stop();
            if (logs != null && logs.Init(AppContext))
            {
                AppContext.LogsManager = logs;
            }
            // The result is the base result whether or not the logs manager was restarted.
            return result;
        }

        protected override bool SyncFile(SyncItemRequest r)
        {
            // An invalid path ends the attempt with false before any syncer is built.
            if (!FileWatcherProvider.IsValidFileForSync(r.FilePath))
            {
                return false;
            }
            // DocumentId comes from UploadToFileBoxId, which AddOrUpdateTask fills from the
            // integration's FileBoxId. The ExcelInfo is told not to copy the file for upload.
            IFileSync sync = new SQLSyncer
            {
                AppContext = AppContext
                ,
                FileSyncRequest = r
                ,
                ExcelPhysicalSupply = new ExcelInfo()
                {
                    AppContext = AppContext
                    ,
                    CopyFileForUpload = false
                }
                ,
                DocumentId = r.UploadToFileBoxId
                ,
                ForceSyncServiceUpload = true
            };
            return DoSync(sync);
        }

        protected override void fileSWatch_Error(object sender, ErrorEventArgs arg)
        {
            // A failure while logging is swallowed so it does not leave the watcher's error
            // handler.
            try
            {
                LogHelper.Warn(
                    $"File watch error {arg.GetException()}");
            }
            catch (Exception)
            {
            }
        }

        protected override void fileSWatch_ChangedPolling(object sender, FileState e)
        {
            LogHelper.Debug("Changed Polling " + e.FilePath + " version=" + e.Version);
        }

        protected override void fileSWatch_Changed(object sender, FileSystemEventArgs e)
        {
            FileSystemEventArgs args = e;
            var fileName = args.FullPath;
            LogHelper.Debug( "Changed " + fileName);
            // The work runs on a task so the watcher's handler returns without waiting for the
            // queue step.
            Task.Run((Action) (() =>
            {
                FileChangedImpl(args);
            }));
        }

        protected override void fileSWatch_Created(object sender, FileSystemEventArgs e)
        {
            // For manager, do nothing
        }

      
        protected override void fileSWatch_Renamed(object sender, FileSystemEventArgs e)
        {
            // For manager, do nothing
        }

        private void FileChangedImpl(FileSystemEventArgs args)
        {
            if (!FileWatcherProvider.IsValidFileForSync(args.FullPath))
            {
                return;
            }
            // Plain FileSystemEventArgs carry no integration or custom object, so they are dropped
            // here.
            if (args is DataChangeArgs dataChangeArgs)
            {
                AddOrUpdateTask(args.FullPath,dataChangeArgs.FileboxIntegration, dataChangeArgs.CustomSyncObject);
            }
        }

        protected override void fileSWatch_Deleted(object sender, FileSystemEventArgs e)
        {
        }

        protected override void fileDisconnectedFromServer(List<FileReport> filesList)
        {
           
        }

        protected virtual void fileConfigUpdatedFromServer(List<FileReport> files)
        {
            
        }

        protected virtual void fileConnectedFromServer(List<FileReport> filesList)
        {
        }

        private void AddOrUpdateTask(string file, FileboxIntegration connection, CustomSyncObject customSyncObject)
        {
            // Any non-null Tags list, even an empty one, forces the request. It skips both the
            // path check and the duplicate check, so a tagged request for filebox 7 is queued even
            // while another for 7 waits.
            bool forceEvenIfIsSynced = customSyncObject?.Tags != null;
            if (!forceEvenIfIsSynced && !FileWatcherProvider.IsValidFileForSync(file))
            {
                return;
            }
            try
            {
                // The duplicate key is the FileBoxId, not the path, so two paths for one filebox
                // give a single item. A null connection throws here and ends in the catch below.
                if (!forceEvenIfIsSynced && _syncRequests.Exists(connection.FileBoxId.ToString()))
                {
                    return;
                }
                // The item is due at once. Its name is the integration name plus the file's
                // extension, so "Sales" with "C:\x\out.xlsx" gives "Sales.xlsx".
                _syncRequests.Enqueue(new SqlItem()
                {
                    FilePath = file,
                    NextSyncTime = DateTime.UtcNow,
                    Status = SyncStatus.New,
                    UseCachedDates = false,
                    UploadToFileBoxId = connection.FileBoxId,
                    CustomFileName = connection.Name + Path.GetExtension(file),
                    CustomSyncObject = customSyncObject
                });
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller's task ends normally.
                ex.LogExceptionError($"AddOrUpdateTask->Exception {file}");
            }
        }
    }
}
