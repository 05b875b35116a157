/*
 * Specialises the listener so that most hooks are fixed results or no-ops. Every folder counts as
 * recursive, folder updates to the server and reconnect hooks do nothing, and initialising
 * existing sync locations returns false without work. Its real work has three parts. It turns
 * directories in _allDirectories into folder entries. It merges server sync locations into
 * _allManagedFiles and raises connected or disconnected notifications for what changed. It maps a
 * config's FolderID to the directory that holds its AppContext.DrIniFile.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Models;
using System.IO;
using Talvezo.DotNet.Utils.Extensions;

namespace WELRAREX.FileWatchers
{
    /// <summary>
    /// Represents Unified FileSystem events for on premise solution
    /// </summary>
    public class FileSystemEventsListenerApp : FileSystemEventsListener
    {
        protected override bool IsFolderWithRecursiveSettings(string directory)
        {
            return true;
        }

        public override void UpdateWatchFoldersInServer(ConcurrentBag<FolderSettings> folders)
        {
            ;
        }

        protected override bool ShouldCheckPermissions(FolderSettings folder)
        {
            // A folder is permission-checked only while its LastPermissionCheck is null.
            return folder.LastPermissionCheck == null;
        }
        /// <summary>
        /// Adds an enabled, Online, non-recursive folder entry for each key in _allDirectories that
        /// is not already listed, compared with CmpNoCase. The drive list is read once and reused
        /// for every network check. Each new entry is added before the next key is tested, so two
        /// keys that CmpNoCase treats as equal produce a single entry.
        /// </summary>
        public override bool PostInitSyncFilesFromServer()
        {
            var drives = DriveInfo.GetDrives();
            foreach (var item in _allDirectories.Keys)
            {
                if (!_listFolders.Any(a => a.FolderPath.CmpNoCase(item)))
                {
                    var directoryIsNetwork = NetUtils.IsNetworkFolder(drives, item);
                    _listFolders.Add(new FolderSettings
                    {
                        Status = FolderSettings.FolderStatus.Online,
                        FolderEnabled = true,
                        FolderIncludeSub = false,
                        FolderPath = item,
                        IsNetworkFolder = directoryIsNetwork
                    });
                }
            }

            return true;
        }

        /// <summary>
        /// Accepts every directory without recording it.
        /// </summary>
        public override bool TryAddLocalDirectory(string dir)
        {
            return true;
        }

        public override bool Init()
        {
            _ended = false;
            InitExistingSyncLocationsFromServer();
            // The locations initialiser returns false here; both results are ignored.
            InitFilesToWatchFromServer();
            return true;
        }

        protected override bool InitExistingSyncLocationsFromServer()
        {
            return false;
        }

        /// <summary>
        /// Passes addedFiles, which is null by default, unchanged to the base.
        /// </summary>
        protected override bool InitFilesToWatchFromServer(List<string> addedFiles = null)
        {
            return base.InitFilesToWatchFromServer(addedFiles);
        }

        protected override void UpdateFolders()
        {
            //NA
        }

        /// <summary>
        /// A directory is relevant if it matches or contains the path of one of the watched folders
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        protected override bool IsRelevantDir(string dir)
        {
            // The containment test finds the folder path anywhere in dir, ignoring case. For a
            // folder C:\Data, the directory C:\Data\Sub is relevant.
            return Folders.Any(b => b.FolderPath.CmpNoCase(dir) || dir.IndexOf(b.FolderPath, System.StringComparison.InvariantCultureIgnoreCase) > -1);
        }
        /// <summary>
        /// Merges server sync locations into _allManagedFiles while holding a lock on it. An
        /// archived location is removed. Any other location is stored when it is new or when its
        /// auto_sync differs from the stored entry's. An entry with the same auto_sync is left as
        /// it is, even if other fields differ. For example, a stored auto_sync of false and an
        /// incoming true replaces the entry and reports it as added. Returns true.
        /// </summary>
        protected override bool InitFilesForShellExtension(ConcurrentBag<SyncLocation> syncLocations)
        {
            var removedFile = new List<SyncLocation>();
            var addedFile = new List<SyncLocation>();
            lock (_allManagedFiles)
            {
                var iniFilesBefore = _allManagedFiles.Count;
                foreach (var location in syncLocations)
                {
                    try
                    {
                        if (location.is_archive) // remove
                        {
                            LogHelper.Info("Removing file=" + location.filename + " path=" + location.path + " from shell.");
                            _allManagedFiles.TryRemove(location.Key, out var removed);
                            if (removed != null)
                            {
                                removedFile.Add(removed);
                            }
                        }
                        else
                        {
                            LogHelper.Debug("Add file=" + location.filename + " path=" + location.path + " to shell.");
                            var addLocation = true;
                            if ( _allManagedFiles.TryGetValue(location.Key, out var current))
                            {
                                addLocation = current.auto_sync != location.auto_sync;
                                if (addLocation)
                                {
                                    LogHelper.Info($"{location.filename} auto_sync flag changed from {current.auto_sync} to {location.auto_sync}");
                                }
                            }

                            if (addLocation)
                            {
                                // add or update if changed
                                _allManagedFiles.AddOrUpdate(location.Key, location, (key, oldValue) => location);
                                addedFile.Add(location);
                            }
                        }
                    }
                    catch (System.Exception ex2)
                    {
                        // A location that fails is logged as a warning, and the rest are still
                        // merged.
                        ExceptionUtils.LogExceptionWarn(ex2, "InitFilesForShellExtension->syncLocations loop");
                    }
                }

                if (removedFile.Count > 0 || addedFile.Count > 0)
                {
                    LogHelper.Info($"InitFilesForShellExtension: Files before {iniFilesBefore}, files after {_allManagedFiles.Count}");
                }
            }

            // notify to servives about added files
            if (addedFile.Count > 0)
            {
                // Notifications are raised after the lock is released, with connected files before
                // disconnected ones.
                RaiseFileConnected(addedFile);
            }

            if (removedFile.Count > 0)
            {
                RaiseFileDisconnected(removedFile);
            }

            return true;
        }


        protected override void AfterFoldersReconnect()
        {
            // NA
        }

        protected override string PollingRecognizer
        {
            get
            {
                return "app";
            }
        }

        /// <summary>
        /// Returns true at the first path that holds AppContext.DrIniFile and stops there. When
        /// that config can be read, its FolderID is recorded against the path. A path whose check
        /// throws is logged and skipped.
        /// </summary>
        private bool HasDrIni(HashSet<string> physicalPaths)
        {
            foreach (var path in physicalPaths)
            {
                try
                {
                    if (!File.Exists(Path.Combine(path, AppContext.DrIniFile)))
                        continue;
                    var cfg = SyncFileConfig.GetConfig(path);
                    if (cfg != null)
                        _locationToPath[cfg.FolderID] = path;
                    return true;
                }
                catch (System.Exception ex) { LogHelper.Warn("HasDrIni error: path=" + path + ", err=" + ex.Message); }
            }
            return false;
        }

        /// <summary>
        /// Keys are FolderIDs compared without regard to case.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> _locationToPath = new ConcurrentDictionary<string, string>(System.StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Returns null for a location that has no recorded path.
        /// </summary>
        protected override string GetLocationPath(string location)
        {
            if (!_locationToPath.ContainsKey(location))
            {
                return null;
            }
            return _locationToPath[location];
        }
    }
}
