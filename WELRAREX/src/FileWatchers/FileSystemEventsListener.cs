/*
 * Keeps a set of tracked files in step with the disk and the server in three ways. First, one
 * FileSystemWatcher per accessible folder forwards its raw events to this class's events. Second,
 * a one-shot local timer compares each tracked file's last write time with the stored one and
 * raises FileChangedPolling for each change. Third, a one-shot server timer asks
 * InitFilesToWatchFromServer for added paths and raises FileChangedPolling for each. Each timer
 * handler disables its timer while it runs and rearms it in a finally block, so the next tick
 * comes a full interval after the handler ends. Neither timer ticks until Start enables it.
 * UpdateConnection, ApplyConfigChange and the pause and resume methods change the watcher list
 * afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Timers;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.WinUtils.IO;
using WELRAREX.MessageHandlers;

namespace WELRAREX.FileWatchers
{
    public abstract class FileSystemEventsListener : FileWatcherBase
    {
        private readonly List<FileSystemWatcher> _listFileSystemWatcher = new List<FileSystemWatcher>();
        private readonly System.Timers.Timer _serverFilesSyncTimer;
        private readonly Timer _localFilesPollingTimer;
        /// <summary>
        /// At 30000 ms, local files are rechecked about 30 s after the previous check finishes, not
        /// after it starts.
        /// </summary>
        private static readonly int DEFAULT_FILES_POLLING_INTERVAL_MILLI = 30000;
        protected static int DEFAULT_SERVER_POLLING_INTERVAL_MILLI = DateUtils.MillisecondsInMinute;
        protected static int FAST_SERVER_POLLING_INTERVAL_MILLI = 3000;

        public override event FileSystemEventHandler FileRenamed;
        public override event FileSystemEventHandler FileCreated;
        public override event FileSystemEventHandler FileChanged;
        public override event FileSystemEventHandler FileDeleted;
        public override event ErrorEventHandler FileWatchError;
        public override event EventHandler<FileState> FileChangedPolling;
        /// <summary>
        /// Reads and writes the server timer's Interval directly. A failed read returns 0. A value
        /// the timer rejects, such as zero or a negative number, is dropped and the old interval
        /// stays. Setting a new interval on a running System.Timers.Timer restarts its countdown.
        /// </summary>
        public override int ServerPollingIntervalMilli
        {
            get
            {
                try
                {
                    return (int) _serverFilesSyncTimer.Interval;
                }
                catch (Exception )
                {
                    return 0;
                }
            }
            set
            {
                try
                {
                    _serverFilesSyncTimer.Interval = value;
                }
                catch (Exception )
                {
                }
            }
        }

        /// <summary>
        /// Only creates the two timers and wires their handlers. Neither timer runs and no watcher
        /// exists until Start is called.
        /// </summary>
        protected FileSystemEventsListener()
        {
            _serverFilesSyncTimer = new System.Timers.Timer(DEFAULT_SERVER_POLLING_INTERVAL_MILLI);
            _localFilesPollingTimer = new Timer(DEFAULT_FILES_POLLING_INTERVAL_MILLI);
            _serverFilesSyncTimer.Elapsed += OnUpdateFilesFromServerTimer;
            _localFilesPollingTimer.Elapsed += OnFilesPollingEvent;
        }

        /// <summary>
        /// Start fileSystemWatcher on folders, server files sync and local files polling
        /// </summary>
        public override bool Start()
        {
            StartFileSystemWatcher();
            // do first check files sync
            OnUpdateFilesFromServerTimer(null,null);
            // The direct call above ran the first server check on the caller's thread, and its
            // finally block already started the timer. Setting AutoReset to false makes every
            // later tick one-shot, rearmed only by the handler's own finally block.
            _serverFilesSyncTimer.AutoReset = false;
            _serverFilesSyncTimer.Enabled = true;

            // The timer is enabled before the direct call below. That call restarts the 30 s
            // countdown when it finishes.
            _localFilesPollingTimer.AutoReset = false;
            _localFilesPollingTimer.Enabled = true;
            // do first check local files
            OnFilesPollingEvent(null, null);
            // Announces that listening has begun, using a fresh message id and pipe id -1.
            AppContext.NotifyAPI?.SendMessage(
                SyncInterfaces.Models.NotifyMessage.Create(Guid.NewGuid().ToString(), NotifyMessageType.ListenOnDir), -1);
            return true;
                 
        }

        public override bool End()
        {
            // After the base End, all watchers are disposed and the list is cleared. Both timers
            // are only stopped, not disposed, so Start can create the watchers again and re-enable
            // the timers.
            base.End();
            // stop fileSystemWatcher
            StopWatching();
            // stop server files sync
            _serverFilesSyncTimer?.Stop();
            // stop local files polling
            _localFilesPollingTimer?.Stop();
            return true;
        }

        /// <summary>
        /// Raises FileChangedPolling once per change, in list order, on the caller's thread.
        /// Returns at once when there are no subscribers.
        /// </summary>
        private void CallFileChangedCallbacks(List<FileState> changes)
        {
            if (FileChangedPolling == null)
            {
                return;
            }

            int index = 0;
            foreach (FileState change in changes)
            {
                index++;
                FileChangedPolling.Invoke(this, change);
            }
        }

        /// <summary>
        /// Returns the tracked files whose on-disk last write time differs from the stored
        /// FileModifiedUtc. It updates the stored value in place and adds each changed file's
        /// directory to the caller's uniqueDirectories set. For example, a stored 10:00 with 10:05
        /// on disk reports the file and stores 10:05, so the next poll sees equal times and skips
        /// it. Enumerating the ConcurrentDictionary does not throw if entries change meanwhile.
        /// </summary>
        protected List<FileState> GetFilesToSync(
            ConcurrentDictionary<string, FileState> files,
            HashSet<string> uniqueDirectories)
        {
            var filesToSync = new List<FileState>();
            foreach (var file in files)
            {
                try
                {
                    if (!IsValidFileForSync(file.Value.FilePath))
                    {
                        continue;
                    }

                    DateTime currLastModified = FilesUtils.GetFileLastWriteUtc(file.Value.FilePath);
                    // WinMinTimeUtc is treated as no usable time, so that file is skipped and its
                    // stored value is left as it was.
                    if (currLastModified == DateUtils.WinMinTimeUtc || file.Value.FileModifiedUtc == currLastModified)
                    {
                        // no change in detected
                        continue;
                    }
                    // A file rejected here keeps its old stored time, so it is checked again on
                    // the next poll.
                    if (!IsValidFileFromLocalDB(file.Value.FilePath, currLastModified))
                    {
                        continue;
                    }
                    // The stored time is advanced only after every check has passed, so the same
                    // change is not reported twice.
                    file.Value.FileModifiedUtc = currLastModified;
                    filesToSync.Add(file.Value);
                    uniqueDirectories.Add(Path.GetDirectoryName(file.Value.FilePath));
                }
                catch (Exception ex2)
                {
                    // A file that fails is logged and skipped, and the remaining files are still
                    // examined.
                    ExceptionUtils.LogExceptionError(ex2, "Error in SyncFile " + file.Key);
                }
            }

            if (filesToSync.Count > 0)
            {
                LogHelper.Info($"GetFilesToSync->Polling. Files Count={filesToSync.Count}, Unique Dirs Count={uniqueDirectories.Count}");

            }
            return filesToSync;
        }
        
        /// <summary>
        /// Default scan over _files. The set of directories it collects is thrown away.
        /// </summary>
        protected virtual List<FileState> GetFilesToSync()
        {
            return GetFilesToSync(_files, new HashSet<string>());
        }

        /// <summary>
        /// Creates a watcher for each folder that is not NotAccessible, is not already watched
        /// (path matched with CmpNoCase) and exists on disk. Repeated calls therefore only add
        /// watchers for new or reconnected folders. The whole loop runs while holding
        /// _checkingPermissionsMutex, which the finally block releases even if a watcher fails to
        /// start.
        /// </summary>
        private void StartFileSystemWatcher()
        {
            if (Folders == null)
            {
                return;
            }
            try
            {
                _checkingPermissionsMutex.WaitOne();

                foreach (FolderSettings folder in Folders)
                {
                    if (folder.Status == FolderSettings.FolderStatus.NotAccessible)
                    {
                        continue;
                    }

                    if (_listFileSystemWatcher.FirstOrDefault(
                            b => b.Path.CmpNoCase(folder.FolderPath)) == null &&
                        new DirectoryInfo(folder.FolderPath).Exists)
                    {
                        // 65536 bytes is the largest InternalBufferSize FileSystemWatcher accepts,
                        // which lowers the chance of overflow errors when many changes arrive at
                        // once.
                        var fileSystemWatcher = new FileSystemWatcher
                        {
                            Path = folder.FolderPath,
                            IncludeSubdirectories = folder.FolderIncludeSub,
                            InternalBufferSize = 65536,
                            NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite
                        };
                        // Forwarding handlers are attached only for events that have subscribers
                        // at this moment. A handler subscribed later is not forwarded by watchers
                        // that already exist.
                        if (FileCreated != null)
                        {
                            fileSystemWatcher.Created += (senderObj, fileSysArgs) => { FileCreated(senderObj, fileSysArgs);         };
                        }

                        if (FileChanged != null)
                        {
                            fileSystemWatcher.Changed += (senderObj, fileSysArgs) => { FileChanged(senderObj, fileSysArgs); };
                        }

                        if (FileRenamed != null)
                        {
                            fileSystemWatcher.Renamed += (senderObj, fileSysArgs) => { FileRenamed(senderObj, fileSysArgs); };
                        }

                        if (FileWatchError != null)
                        {
                            fileSystemWatcher.Error += (senderObj, errorEventArgs) =>
                            {
                                FileWatchError(senderObj, errorEventArgs);
                            };
                        }

                        if (FileDeleted != null)
                        {
                            fileSystemWatcher.Deleted += (senderObj, fileSysArgs) => { FileDeleted(senderObj, fileSysArgs); };
                        }

                        fileSystemWatcher.EnableRaisingEvents = true;
                        // Adding the watcher to the list is what makes later calls skip this
                        // folder.
                        _listFileSystemWatcher.Add(fileSystemWatcher);
                        LogHelper.Info(
                            $"Starting to monitor files with extension ({fileSystemWatcher.Filter}) in the folder ({fileSystemWatcher.Path})");
                    }
                }
            }
            finally
            {
                _checkingPermissionsMutex.ReleaseMutex();
            }
           
        }

        /// <summary>
        /// Turns off event raising before disposing the watcher. It logs failures instead of
        /// throwing, so the loop in StopWatching() goes on to the next watcher.
        /// </summary>
        private void StopWatching(FileSystemWatcher fsw)
        {
            if (null == fsw)
            {
                return;
            }
            try
            {
                fsw.EnableRaisingEvents = false;
                LogHelper.Info(
                    $"Stop monitoring files with extension ({fsw.Filter}) in the folder ({fsw.Path})");
                fsw.Dispose();
            }
            catch (Exception ex2)
            {
                ExceptionUtils.LogExceptionError(ex2, $"StopWatching ({fsw.Filter}) in the folder ({fsw.Path})");
            }
        }

        private void StopWatching()
        {
            if (null == _listFileSystemWatcher)
            {
                return;
            }
            foreach (FileSystemWatcher fileSystemWatcher in _listFileSystemWatcher)
            {
                StopWatching(fileSystemWatcher);
            }
            // Clearing the list lets StartFileSystemWatcher create fresh watchers for the same
            // folders later.
            _listFileSystemWatcher.Clear();
        }

        /// <summary>
        /// Does nothing while _enabledPolling is false or when no file changed. Otherwise it passes
        /// the changed files to the FileChangedPolling subscribers.
        /// </summary>
        private void TryPolling()
        {
            if (!_enabledPolling)
            {
                return;
            }
            var files = GetFilesToSync();
            if (files.Count <= 0 )
            {
                return;
            }
            LogHelper.Info($"TryPolling - Found {files.Count} files that changed/auto sync candidates.");
            CallFileChangedCallbacks(files);
        }

        /// <summary>
        /// Local files polling 
        ///  for all files
        ///  find changed files by their last write time
        ///  raise FileChangedPolling
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnFilesPollingEvent(Object source, ElapsedEventArgs e)
        {
            // The timer is off during the scan and is rearmed in the finally block. An exception
            // from TryPolling or from a subscriber therefore still leaves polling scheduled, with
            // the next scan 30000 ms after this one ends.
            try
            {
                // stop polling
                _localFilesPollingTimer.Enabled = false;
                TryPolling();
            }
            finally
            {
                // start polling
                _localFilesPollingTimer.Enabled = true;
                _localFilesPollingTimer.Start();
            }
        }

        /// <summary>
        /// Updating watched files from server
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void OnUpdateFilesFromServerTimer(Object source, ElapsedEventArgs e)
        {
            try
            {
                // Returning early still runs the finally block. While polling is disabled or the
                // user is not logged in, the timer keeps ticking and retries every interval.
                if (!_enabledPolling || !IsLoggedIn)
                {
                    return;
                }

                // stop polling
                _serverFilesSyncTimer.Enabled = false;
                // InitFilesToWatchFromServer fills this list. Each path it adds is then reported
                // as a FileState that carries only FilePath.
                var addedFiles = new List<string>();
                // check server 
                InitFilesToWatchFromServer(addedFiles);
                // add new files to try sync
                foreach (var fileToSync in addedFiles)
                {
                    LogHelper.Debug("Added file for change queue " + fileToSync);
                    FileChangedPolling?.Invoke(this, new FileState { FilePath = fileToSync });
                }
            }
            finally
            {
                // start polling
                _serverFilesSyncTimer.Enabled = true;
                _serverFilesSyncTimer.Start();
            }
        }

        /// <summary>
        /// Re-checks whether folders are available. Folders that were NotAccessible before the
        /// check but not after are re-registered with the server, local files are refreshed and
        /// watchers are started for them. For example, if A and B were offline and only B still is,
        /// onlineAgain holds A. StartFileSystemWatcher must come after the status update because it
        /// skips NotAccessible folders. Returns false only when Folders is null.
        /// </summary>
        public override bool UpdateConnection()
        {
            LogHelper.Debug("UpdateConnection");
            TryRestoreIniFiles();
            if (Folders == null)
            {
                return false;
            }

            // Taken before the check so that the list reflects the folders that were offline until
            // now.
            var wasOfflineBefore = Folders.Where(f => f.Status == FolderSettings.FolderStatus.NotAccessible).ToList();
            CheckPermissionsAndFolderOnline(false);
            UpdateFolders();
            StopWatchingOfflineFolders();
            // Except uses FolderSettings equality to drop the folders that are still
            // NotAccessible.
            var onlineAgain = wasOfflineBefore.Except(Folders.Where(f => f.Status == FolderSettings.FolderStatus.NotAccessible))
                                             .ToList();
            if (onlineAgain.Any())
            {
                LogHelper.Info($"{onlineAgain.Count} folder(s) are online again.");
                UpdateWatchFoldersInServer(new ConcurrentBag<FolderSettings>(onlineAgain));
                AddOrRemoveLocalFiles();
                StartFileSystemWatcher();
                AfterFoldersReconnect();
            }
            
            return true;
        }

        /// <summary>
        /// Creates a sync config for dir only when the directory exists and has no
        /// AppContext.DrIniFile yet. An existing file is never overwritten, and errors are logged
        /// rather than thrown.
        /// </summary>
        protected void VerifyIniFile(string dir)
        {
            var iniFile = "";
            try
            {
                iniFile = Path.Combine(dir, AppContext.DrIniFile);
                if (!Directory.Exists(dir) || File.Exists(iniFile))
                {
                    return;
                }
                SyncFileConfig.WriteConfigFileForSyncLocationOrCreateNew(dir, false,GetServerSynLocation(dir));
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "Error writing ini file " + iniFile);
            }
        }

        /// <summary>
        /// Disposes the watcher of each folder that is now NotAccessible and removes it from the
        /// list, so StartFileSystemWatcher can add it again when the folder returns.
        /// </summary>
        private void StopWatchingOfflineFolders()
        {
            LogHelper.Debug("StopWatchingOfflineFolders");
            foreach (var fld in Folders.Where(b => b.Status == FolderSettings.FolderStatus.NotAccessible))
            {
                var fsw = _listFileSystemWatcher.FirstOrDefault(b => b.Path == fld.FolderPath);
                if (fsw != null)
                {
                    LogHelper.Info("Folder is not online. Stop watching " + fsw.Path);
                    var fsw1 = _listFileSystemWatcher.FirstOrDefault(b => DirectoryUtils.IsSamePath(b.Path, fld.FolderPath));
                    StopWatching(fsw1);
                    _listFileSystemWatcher.Remove(fsw1);
                }
            }
        }

        /// <summary>
        /// Only adds watchers for folders that are not yet watched. Watchers of folders that were
        /// removed from the settings keep running.
        /// </summary>
        public override void ApplyConfigChange()
        {
            // start to watch on new folders
            StartFileSystemWatcher();
        }
        /// <summary>
        /// Turns off event raising on each watcher in the list without disposing it. A failure on
        /// one watcher is ignored, so the rest are still paused. Both timers keep running.
        /// </summary>
        public override void PauseWatching()
        {
            try
            {
                _listFileSystemWatcher?.ForEach((x) =>
                {
                    try
                    {
                        x.EnableRaisingEvents = false;
                    }
                    catch
                    {

                    }
                });
            }
            catch
            {
            }
        }
        /// <summary>
        /// Runs the server check on the caller's thread. Its finally block restarts the server
        /// timer, so the next scheduled check is a full interval later.
        /// </summary>
        public override void DoServerPollingNow()
        {
            LogHelper.Info("Force polling.");
            OnUpdateFilesFromServerTimer(null,null);
        }

        /// <summary>
        /// Mirror of PauseWatching. Only watchers still in the list are resumed.
        /// </summary>
        public override void ResumeWatching()
        {
            try
            {
                _listFileSystemWatcher?.ForEach((x) =>
                {
                    try
                    {
                        x.EnableRaisingEvents = true;
                    }
                    catch
                    {

                    }
                });
            }
            catch
            {
            }
        }
    }
}
