/*
 * Keeps the set of watched files for local folders in step with a sync server, using concurrent
 * maps that several threads share. A polling request sends two stamps and receives sync-list
 * changes, which are added to or removed from _allSyncFiles; new entries then become FileState
 * records in _files and are raised through events. Folder renames rewrite each config file's
 * stored directory, post the new directories to the server in pages and then clear the lists and
 * stamps, so the next poll sends zero stamps. Deleted config files are restored after a delay,
 * folders get writability checks, and a download/upload test verifies connectivity. Once End sets
 * _ended, the retry loops and directory loops here stop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceProcess;
using System.Threading;
using System.Web.Script.Serialization;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.RestSharp;
using Talvezo.DotNet.WinUtils;
using Talvezo.DotNet.WinUtils.IO;
using LormeVio.Providers;
using RestSharp;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;

namespace WELRAREX.FileWatchers
{
    /// <summary>
    /// Abstract base for a file watcher. Concrete watchers supply the real file-system watching,
    /// pause and resume, Init, the polling interval and recognizer, and the raw change events. This
    /// class supplies server polling, rename handling and the test helpers.
    /// </summary>
    public abstract class FileWatcherBase : IFileWatcherProvider
    {
        /// <summary>
        /// Every configured folder, enabled or not. The Folders property filters this bag. End
        /// swaps in a new empty bag instead of clearing the old one, so a caller already holding
        /// the old bag keeps reading it unchanged.
        /// </summary>
        protected ConcurrentBag<FolderSettings> _listFolders = new ConcurrentBag<FolderSettings>();

        /// <summary>
        /// Watched files, keyed by full path and compared case-insensitively. An entry here is what
        /// makes a file count as watched for IsValidFileForSync, CommitFile, AddToMovedDeleted and
        /// TryAddDeletedFile.
        /// </summary>
        protected ConcurrentDictionary<string, FileState> _files =
            new ConcurrentDictionary<string, FileState>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Used as a case-insensitive set of the relative directory paths seen in the sync list;
        /// the stored byte value carries no meaning.
        /// </summary>
        protected ConcurrentDictionary<string, byte> _allDirectories =
            new ConcurrentDictionary<string, byte>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Sync entries from the server, keyed by SyncLocation.Key. Code that iterates, fills or
        /// clears it also locks on the dictionary itself, so a polling update, the copy into _files
        /// and a rename reset never interleave.
        /// </summary>
        protected ConcurrentDictionary<string, SyncLocation> _allSyncFiles =
            new ConcurrentDictionary<string, SyncLocation>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Server locations keyed by path, loaded by InitExistingSyncLocationsFromServer and
        /// searched by GetServerSynLocation when a config file must be rebuilt.
        /// </summary>
        protected ConcurrentDictionary<string, SyncLocation> _allServerDirectories =
            new ConcurrentDictionary<string, SyncLocation>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Maps a deleted config file's path to the UTC time its deletion was reported;
        /// TryRestoreIniFiles rewrites the file once that time is more than ten seconds old.
        /// </summary>
        protected ConcurrentDictionary<string, DateTime> _deleteConfigFilesToRestore =
            new ConcurrentDictionary<string, DateTime>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Unlike the other maps here, this one uses the default case-sensitive comparer for its
        /// string keys.
        /// </summary>
        protected ConcurrentDictionary<string, SyncLocation> _allManagedFiles =
            new ConcurrentDictionary<string, SyncLocation>();

        protected ConcurrentDictionary<string, string> _cachedFolderIds = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Serializes CheckPermissionsAndFolderOnline. A Mutex is owned by the thread that waits on
        /// it, so the release has to happen on that same thread, which the finally block ensures.
        /// </summary>
        protected Mutex _checkingPermissionsMutex = new Mutex();

        /// <summary>
        /// Switched off and on by PausePolling and ResumePolling.
        /// </summary>
        protected bool _enabledPolling = true;

        /// <summary>
        /// Set by End. Every retry predicate in this class returns false once this is set, and the
        /// directory loops check it between items.
        /// </summary>
        protected bool _ended = false;

        /// <summary>
        /// Set by CancelRunningTests and cleared at the start of each DoTestDownloadUpload run; the
        /// download and upload loops and their retry predicates check it.
        /// </summary>
        protected bool _cancelRunningTests = false;

        /// <summary>
        /// Stamp for the org list, sent as org_lu_stamp and replaced with the server's value after
        /// each successful poll. End and ResetUpdateList set it back to zero.
        /// </summary>
        protected double _orgLastStamp = 0;

        /// <summary>
        /// Stamp for the sync list, sent as sync_lu_stamp. It follows the same update and reset
        /// rules as the org stamp.
        /// </summary>
        protected double _syncLastStamp = 0;

        public abstract void PauseWatching();

        public abstract void ResumeWatching();

        public abstract void UpdateWatchFoldersInServer(ConcurrentBag<FolderSettings> folders);

        public abstract bool Init();

        public abstract bool TryAddLocalDirectory(string dir);

        public abstract bool PostInitSyncFilesFromServer();

        public abstract bool UpdateConnection();

        protected abstract void UpdateFolders();

        protected abstract bool IsRelevantDir(string dir);

        protected abstract void AfterFoldersReconnect();

        public abstract event FileSystemEventHandler FileRenamed;

        public abstract event FileSystemEventHandler FileCreated;

        public abstract event FileSystemEventHandler FileChanged;

        public abstract event FileSystemEventHandler FileDeleted;

        public abstract event ErrorEventHandler FileWatchError;

        public abstract event EventHandler<FileState> FileChangedPolling;

        public ICommonOperations CommonOperations { get; set; }

        public event FileReportEventHandler FileDisconnectedFromServer;

        public event FileReportEventHandler FileConnectedFromServer;

        public event FileReportEventHandler FileConfigUpdatedFromServer;

        public IAppContext AppContext { get; set; }

        /// <summary>
        /// Builds a new list of enabled folders on every read, so callers iterate a snapshot of the
        /// bag. The FolderSettings objects are shared with the bag, so status changes made through
        /// the list persist.
        /// </summary>
        public List<FolderSettings> Folders
        {
            get
            {
                var listFolders = _listFolders;
                if (listFolders == null)
                {
                    return null;
                }

                return listFolders.Where(f => f.FolderEnabled).ToList();
            }
        }

        public ConcurrentDictionary<string, SyncLocation> ManagedFiles
        {
            get { return _allManagedFiles; }
        }

        public ConcurrentDictionary<string, SyncLocation> ServerDirectories
        {
            get { return _allServerDirectories; }
        }

        /// <summary>
        /// Returns a copy of the current FileState values; later changes to _files do not show up
        /// in a list already returned.
        /// </summary>
        public IList<FileState> Files
        {
            get { return _files.Values.ToList(); }
        }

        public abstract int ServerPollingIntervalMilli { get; set; }

        /// <summary>
        /// Sent to the server as poll_recognizer with every polling request.
        /// </summary>
        protected abstract string PollingRecognizer { get; }

        public bool EnableDynamicPolling { get; set; } = true;

        /// <summary>
        /// Rejects a file only when the local database marks it Error or Conflict and its last
        /// write time still equals the stored Modified time. For example, a conflicted record
        /// stored at 10:00:05 with a file last written at 10:00:05 gives false; after the user
        /// saves again the times differ and it gives true. Unknown files give true.
        /// </summary>
        public virtual bool IsValidFileFromLocalDB(string filePath, DateTime filePathLastWriteDateTime)
        {
            var dbFile = AppContext.FilesDao.GetFileByKey(filePath);
            if (dbFile == null)
            {
                return true;
            }

            if (dbFile.Status == SyncStatus.Error || dbFile.Status == SyncStatus.Conflict)
            {
                if (DateUtils.AreEqualTimestamps(filePathLastWriteDateTime, dbFile.Modified))
                {
                    return false;
                }
            }

            return true;
        }

        public virtual void ForceRun(CustomSyncObject customSyncObject)
        {
        }

        /// <summary>
        /// Returns null in the base class, so FileReport.ResolvedDir stays null unless a subclass
        /// resolves location ids.
        /// </summary>
        protected virtual string GetLocationPath(string location)
        {
            return null;
        }

        public virtual MultiParamResult DoLogin(int retries)
        {
            return new MultiParamResult();
        }

        /// <summary>
        /// Receives the org list from a poll whose org code is 200; the base class ignores the list
        /// and its result is not used by the caller.
        /// </summary>
        protected virtual bool InitFilesForShellExtension(ConcurrentBag<SyncLocation> syncLocations)
        {
            return true;
        }

        /// <summary>
        /// Sets _ended before anything else, so retry loops already running see the flag on their
        /// next check. It then clears the stamps, pending config restores, folders and watched
        /// files; CommonOperations is ended only when it is set.
        /// </summary>
        public virtual bool End()
        {
            LogHelper.Info("FileWatcherBase, start ending");
            _ended = true;
            this.CommonOperations?.EndOperations();

            _syncLastStamp = 0;
            _orgLastStamp = 0;

            _deleteConfigFilesToRestore.Clear();

            _listFolders = new ConcurrentBag<FolderSettings>();
            _files.Clear();

            return true;
        }

        public virtual bool Start()
        {
            return true;
        }

        public virtual void DoServerPollingNow()
        {
        }


        /// <summary>
        /// The base class returns false, so PreRenameFolder only logs the root-rename error when a
        /// subclass recognises settings paths.
        /// </summary>
        protected virtual bool IsSettingsPath(string path)
        {
            return false;
        }

        /// <summary>
        /// The first folder whose path, with a trailing backslash, occurs anywhere in the directory
        /// string decides the result, and the match is case-sensitive. For example, folder C:\Data
        /// and directory C:\Data\Reports match, and that folder's FolderIncludeSub is returned. No
        /// match returns false, and so does the bare path C:\Data, because it lacks the trailing
        /// backslash.
        /// </summary>
        protected virtual bool IsFolderWithRecursiveSettings(string directory)
        {
            foreach (var folder in this.Folders)
            {
                if (directory.Contains(folder.FolderPath.DirectoryEnsureBackslash()))
                {
                    return folder.FolderIncludeSub;
                }
            }

            return false;
        }

        /// <summary>
        /// Requires both a config object and IsValidConfig. InitFilesToWatchFromServer polls only
        /// when this is true.
        /// </summary>
        protected bool IsLoggedIn
        {
            get
            {
                return this.AppContext.ConfigSettings != null && this.AppContext.ConfigSettings.IsValidConfig();
            }
        }

        public void PausePolling()
        {
            _enabledPolling = false;
        }

        public void ResumePolling()
        {
            _enabledPolling = true;
        }

        public void CancelRunningTests()
        {
            _cancelRunningTests = true;
        }

        /// <summary>
        /// Adds a FileState for each sync entry whose FullPath is not yet watched and returns those
        /// paths. Entries already in _files are left as they are. The lock keeps a concurrent poll
        /// or reset from changing _allSyncFiles during the scan.
        /// </summary>
        protected List<string> AddOrRemoveLocalFiles()
        {
            var addedFiles = new List<string>();
            lock (_allSyncFiles)
            {
                // First add files
                foreach (var syncFile in _allSyncFiles.Values)
                {
                    var key = syncFile.FullPath;
                    if (!_files.ContainsKey(key))
                    {
                        addedFiles.Add(key);
                        this.AddFile(key, syncFile.location, syncFile.auto_sync);
                    }
                }
            }

            return addedFiles;
        }

        /// <summary>
        /// Overwrites any existing entry for the path. RecordModifiedUtc starts at the current
        /// time, while FileModifiedUtc and DocumentId keep their defaults until CommitFile sets
        /// them.
        /// </summary>
        private void AddFile(string file, string folder, bool autoSync)
        {
            LogHelper.Debug($"Adding file watch for {file}, folder={folder} autoSync={autoSync}");
            _files[file] = new FileState()
            {
                FilePath = file,
                FolderId = folder,
                RecordModifiedUtc = DateTime.UtcNow,
                AutoSyncFolder = autoSync
            };
        }

        /// <summary>
        /// Runs one polling cycle. It posts the stored stamps, merges sync-list changes when the
        /// sync code is 200, hands the org list on when the org code is 200, and stores the
        /// returned stamps. It then copies new sync entries into _files, applies config changes and
        /// raises FileConfigUpdatedFromServer for keys seen for the first time. It returns false
        /// without changing any state when there is no client, the user is not logged in, or the
        /// HTTP call fails.
        /// </summary>
        protected virtual bool InitFilesToWatchFromServer(List<string> addedFiles = null)
        {
            if (this.AppContext.RestClient == null || !IsLoggedIn)
            {
                return false;
            }

            // Collects only sync entries whose keys were not known before this poll; these become
            // the config-updated event.
            List<SyncLocation> diff = new List<SyncLocation>();
            var restRequest =
                new RestRequestEx(this.AppContext.Urls.SyncServicePolling, Method.POST, this.AppContext.RequestSettings);
            restRequest.AddParameter(GeneralUtils.APPLICATION_JSON,
                new JavaScriptSerializer().Serialize(new
                {
                    sync_lu_stamp = _syncLastStamp,
                    org_lu_stamp = _orgLastStamp,
                    machine_id = this.AppContext.MachineKey,
                    poll_recognizer = this.PollingRecognizer
                }), ParameterType.RequestBody);

            IRestResponse response = this.AppContext.RestClient.Execute(restRequest);
            // On failure the stamps stay as they were, so the next poll asks again from the same
            // point.
            if (!response.HttpIsNonEmptySuccess())
            {
                LogHelper.Warn("Can't InitFilesToWatchFromServer " + response.GetFullError());
                return false;
            }

            // The body is HTML-decoded before it is parsed as JSON.
            var syncLocationPolling = JsonUtils.Deserialize<SyncServicePollingResponse>(
                WebUtility.HtmlDecode(response.Content));
            bool hasChanges = false;
            // Any sync code other than 200 skips the list. The stamps below are still replaced.
            if (syncLocationPolling.SyncResponseCode == (int)HttpStatusCode.OK)
            {
                hasChanges = true;
                lock (_allSyncFiles)
                {
                    LogHelper.Info($"Got updated sync list from server (code 200). Count={syncLocationPolling.SyncList.Count}, Total Before Count={_allSyncFiles.Count}");
                    foreach (var syncFile in syncLocationPolling.SyncList)
                    {
                        try
                        {
                            LogHelper.Debug($"Sync list file {syncFile.filename}, archive={syncFile.is_archive}");
                            // An archived entry leaves the sync map only. Its FileState in _files
                            // is not touched here.
                            if (syncFile.is_archive)
                            {
                                if (!_allSyncFiles.TryRemove(syncFile.Key, out _))
                                {
                                    LogHelper.Warn($"Failed to remove the " + syncFile.filename + " from all sync files");
                                }
                                else
                                {
                                    LogHelper.Info($"Removed " + syncFile.filename + " from sync.");
                                }
                            }
                            else
                            {
                                // A key that is already present keeps its stored entry and is not
                                // reported again, even when the server sends changed fields for
                                // it.
                                if (!_allSyncFiles.ContainsKey(syncFile.Key))
                                {
                                    _allSyncFiles.AddOrUpdate(syncFile.Key, syncFile,
                                        (key, oldValue) => syncFile);
                                    diff.Add(syncFile);
                                }

                                if (!syncFile.path.IsNullOrWhiteSpace() &&
                                    !_allDirectories.ContainsKey(syncFile.path))
                                {
                                    _allDirectories.TryAdd(syncFile.path, 1);
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }

            if (syncLocationPolling.OrgResponseCode == (int)HttpStatusCode.OK)
            {
                hasChanges = true;
                LogHelper.Info($"Got updated shell extension (code 200). Count={syncLocationPolling.OrgList.Count}");

                InitFilesForShellExtension(syncLocationPolling.OrgList);
            }

            // Stored whatever the two response codes were, so the following poll starts from the
            // server's latest stamps.
            _orgLastStamp = syncLocationPolling.OrgLastUpdateStamp;
            _syncLastStamp = syncLocationPolling.SyncLastUpdateStamp;

            // Called on every successful poll, not only when something changed; its return value
            // is ignored.
            PostInitSyncFilesFromServer();

            if (hasChanges)
            {
                var newlyAdded = this.AddOrRemoveLocalFiles();
                // Reports newly watched paths only when the caller passed a list; a null list is
                // skipped.
                addedFiles?.AddRange(newlyAdded);
            }

            ApplyConfigChange();

            int nFiles = diff.Count;
            if (nFiles > 0)
            {
                // More than 1000 new entries add a wait notice to the log line; 1000 or fewer get
                // the short form.
                LogHelper.Info(nFiles > 1000
                    ? $"Added new files from server Count={diff.Count}. This operation might take a long time. Please wait...."
                    : $"Added new files from server Count={diff.Count}");
                SendUpdates(diff, this.FileConfigUpdatedFromServer);
            }

            return true;
        }

        /// <summary>
        /// Converts each SyncLocation into a FileReport and passes the whole list to the handler in
        /// a single call. FilePath joins path and filename, so path Reports\Q1 with filename a.xlsx
        /// gives Reports\Q1\a.xlsx, and an empty path gives just a.xlsx. When the handler is set it
        /// is still called with an empty list. An exception thrown by the handler is logged as a
        /// warning.
        /// </summary>
        private void SendUpdates(IList<SyncLocation> diff, FileReportEventHandler fileReportEventHandler)
        {
            if (fileReportEventHandler == null)
            {
                return;
            }

            if (diff.Any())
            {
                LogHelper.Info($"Some of the files have update - send event count={diff.Count}");
            }

            try
            {
                fileReportEventHandler(diff.Select(f => new FileReport
                {
                    ResolvedDir = this.GetLocationPath(f.location),
                    FolderId = f.location,
                    AutoSync = f.auto_sync,
                    FilePath = f.path.IsNullOrWhiteSpace() ? f.filename : Path.Combine(f.path, f.filename)
                }).ToList());
            }
            catch (Exception e)
            {
                e.LogExceptionWarn("SendUpdates");
            }
        }

        /// <summary>
        /// Both conditions must hold: ExcelUtils.IsExcelFile accepts the path, and the path is a
        /// key in _files.
        /// </summary>
        public bool IsValidFileForSync(string filePath)
        {
            return ExcelUtils.IsExcelFile(filePath) && _files.ContainsKey(filePath);
        }

        /// <summary>
        /// Treats a rename onto a watched file as a content change when the old name had no
        /// extension or ended in exactly .tmp. For example, a rename from ~x.tmp to Book.xlsx,
        /// where Book.xlsx is watched, gives true. The .tmp comparison is case-sensitive.
        /// </summary>
        public bool IsFileChanged(string fullPath, string oldFullPath)
        {
            return IsValidFileForSync(fullPath) &&
                   (!Path.HasExtension(oldFullPath) || Path.GetExtension(oldFullPath) == ".tmp");
        }

        /// <summary>
        /// True when the old path was a watched file and the new path still passes the IsExcelFile
        /// check.
        /// </summary>
        public bool IsFileRenamed(string fullPath, string oldFullPath)
        {
            return IsValidFileForSync(oldFullPath) && fullPath.IsExcelFile();
        }


        /// <summary>
        /// Walks the directory tree, passing AppContext.DrIniFile to the search, and reads each
        /// file found as a SyncFileConfig. A config whose stored Directory differs, ignoring case,
        /// from the folder it now sits in is rewritten with the new folder. A failure on one file
        /// is logged and the walk continues, but the result becomes false.
        /// </summary>
        public bool ReplaceConfigFilesPathsRecursive(string dir)
        {
            bool ret = true;
            try
            {
                var files = DirectoryUtils.GetFilesOrDirsRecursive(dir, DirectoryUtils.WILDCARD, null, null, true,
                    new List<string> { this.AppContext.DrIniFile });

                foreach (var file in files)
                {
                    try
                    {
                        var thisDirectory = Path.GetDirectoryName(file);

                        var syncCfgFile =
                            JsonUtils.Deserialize<SyncFileConfig>(FilesUtils.GetAllFileText(file));
                        if (!syncCfgFile.Directory.CmpNoCase(thisDirectory))
                        {
                            LogHelper.Info("Changing ini file directory from " + syncCfgFile.Directory + " to " +
                                           thisDirectory);
                            syncCfgFile.Directory = thisDirectory;
                            syncCfgFile.SaveToFile(thisDirectory, SyncFileConfig.INI_FILE_NAME);
                        }

                    }
                    catch (Exception e)
                    {
                        e.LogExceptionError("Error querying/writing file " + file + " in ReplaceConfigFilesPathsRecursive");
                        ret = false;
                    }
                }
            }
            catch (Exception e)
            {
                e.LogExceptionError("Error querying/writing directory " + dir +
                               " in ReplaceConfigFilesPathsRecursive");
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Always includes dir itself. With includeSubFolders set, every subdirectory at any depth
        /// is added as well, and the case-insensitive set drops duplicates.
        /// </summary>
        private bool UpdateServerWithNewDirectories(string dir, bool includeSubFolders)
        {
            HashSet<string> dirs = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase)
            {
                dir
            };
            if (includeSubFolders)
            {
                dirs.UnionWith(Directory.GetDirectories(dir, DirectoryUtils.WILDCARD, SearchOption.AllDirectories));
            }

            return AddDirectories(dirs);
        }

        /// <summary>
        /// Returns false for directories IsRelevantDir does not manage. Otherwise the result comes
        /// from rewriting the config files found under newDirectory, so the directory is expected
        /// to exist under its new name already. A settings path only logs an error and does not
        /// stop the rename.
        /// </summary>
        private bool PreRenameFolder(string oldDirectory, string newDirectory)
        {
            try
            {
                LogHelper.Info("PreRenameFolder " + oldDirectory + "," + newDirectory);
                if (IsSettingsPath(oldDirectory))
                {
                    LogHelper.Error("Renaming root directory, " + oldDirectory + ". The service will not function properly.");
                }

                if (!IsRelevantDir(oldDirectory))
                {
                    LogHelper.Info("Directory " + oldDirectory + " not managed");
                    return false;
                }

                var ret = this.ReplaceConfigFilesPathsRecursive(newDirectory);
                return ret;
            }
            catch (Exception e)
            {
                LogHelper.Error("PreRenameFolder old={0} new={1} {2}", oldDirectory, newDirectory, e.Message);
            }

            return false;
        }

        /// <summary>
        /// The order matters: config files are fixed on disk first, then the server learns the new
        /// directories, and only then are the local lists and stamps cleared. A failure at either
        /// of the first two steps returns false before anything is reset.
        /// </summary>
        public bool RenameFolder(string oldDirectory, string newDirectory)
        {
            LogHelper.Info("RenameFolder old=" + oldDirectory + " new=" + newDirectory);

            if (!PreRenameFolder(oldDirectory, newDirectory))
            {
                LogHelper.Error("PreRenameFail old=" + oldDirectory + " new=" + newDirectory);
                return false;
            }

            if (!DoRenameFolder(oldDirectory, newDirectory))
            {
                LogHelper.Error("DoRenameFolder old=" + oldDirectory + " new=" + newDirectory);
                return false;
            }

            this.ResetUpdateList();
            return true;
        }

        /// <summary>
        /// Clears the sync and watched-file maps and zeroes both stamps, so the next poll sends
        /// zero stamps and _files is rebuilt from the returned list.
        /// </summary>
        private void ResetUpdateList()
        {
            try
            {
                lock (_allSyncFiles)
                {
                    _allSyncFiles.Clear();
                }

                _files.Clear();
                _syncLastStamp = 0;
                _orgLastStamp = 0;
            }
            catch (Exception e)
            {
                e.LogExceptionError("Fail to ResetUpdateList.");
            }
        }

        /// <summary>
        /// Whether subfolders are sent is decided by looking up the old directory, because the
        /// folder settings still hold the old paths.
        /// </summary>
        protected virtual bool DoRenameFolder(string oldDirectory, string newDirectory)
        {
            LogHelper.Info("Adding new directory " + newDirectory);
            if (!UpdateServerWithNewDirectories(newDirectory, IsFolderWithRecursiveSettings(oldDirectory)))
            {
                LogHelper.Error("Error updating with new directory " + newDirectory);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Pairs a newly created file with a watched file deleted less than ten seconds ago that
        /// has exactly the same file name, with case-sensitive equality. For example, C:\A\x.xlsx
        /// deleted at t and C:\B\x.xlsx created at t+3s form a single match, which is renamed on
        /// the server. Zero or several matches return false. Once a match exists the result is
        /// true, even if the server rename then fails.
        /// </summary>
        public bool TryAddDeletedFile(string file)
        {
            var lastobj = FilesUtils.GetFileLastWriteUtc(file);
            var newFileName = Path.GetFileName(file);
            LogHelper.Info(string.Format("Added file name {0}, last change={1}", file, lastobj));

            // check if there any removed files which 
            var keyValuePairs = _files.Where(b =>
            {
                if (b.Value.DeletedDate.HasValue)
                {
                    if ((DateTime.UtcNow - b.Value.DeletedDate.Value).TotalSeconds < 10) // ten seconds
                    {
                        return Path.GetFileName(b.Value.FilePath) == newFileName;
                    }
                }

                return false;
            }).Select(b => b.Value).ToList();

            var count = keyValuePairs.Count;
            if (count == 0)
            {
                LogHelper.Info(@"No file names are deleted, not adding the new file");
                return false;
            }

            if (count > 1)
            {
                LogHelper.Info(string.Format("Too many deleted files {0}.", count));
                return false;
            }

            LogHelper.Info(string.Format("Found a file to rename {0}, deleted at {1}", keyValuePairs[0].FilePath,
                keyValuePairs[0].DeletedDate));

            if (!this.RenameFileBox(keyValuePairs[0].FilePath, file))
            {
                LogHelper.Error("Failed to move " + keyValuePairs[0].FilePath + " to " + file);
            }

            return true;
        }

        /// <summary>
        /// Matches against a snapshot of the watched paths taken at the time of the call.
        /// </summary>
        public IList<string> GetFilesUnderDirectory(string dir)
        {
            return WinDirectoryUtils.GetFilesUnderDirectory(dir, _files.Keys.ToList());
        }

        /// <summary>
        /// Both the old and the new directory need a config file with a FolderID. The PUT sends the
        /// two location ids and only the bare file names. Only status 200 counts as success. The
        /// retry call gets a five-second constant, a count of 10 and a predicate that is false once
        /// End has run. Exceptions are logged and give false.
        /// </summary>
        public bool RenameFileBox(string oldname, string newname)
        {
            try
            {
                var oldCfg = SyncFileConfig.GetConfig(Path.GetDirectoryName(oldname));
                if (oldCfg == null || String.IsNullOrWhiteSpace(oldCfg.FolderID))
                {
                    LogHelper.Warn("RenameFileBox: Error getting config for " + oldname);
                    return false;
                }

                var newCfg = SyncFileConfig.GetConfig(Path.GetDirectoryName(newname));
                if (newCfg == null || String.IsNullOrWhiteSpace(newCfg.FolderID))
                {
                    LogHelper.Warn("RenameFileBox: Error getting config for " + newname);
                    return false;
                }

                return Retry.DoWithRetry(() =>
                {
                    LogHelper.Info("Start renaming file on server old=" + oldname + ", new=" + newname +
                                   ", oldlocation=" + oldCfg.FolderID + ", newlocation=" + newCfg.FolderID);
                    var restRequest =
                        new RestRequestEx(this.AppContext.Urls.RenameFilebox, Method.PUT, this.AppContext.RequestSettings);
                    restRequest.AddParameter(GeneralUtils.APPLICATION_JSON,
                        new JavaScriptSerializer().Serialize(new
                        {
                            old_locationid = oldCfg.FolderID,
                            new_locationid = newCfg.FolderID,
                            machine_id = this.AppContext.MachineKey,
                            new_filename = FilesUtils.GetFileNameOnly(newname),
                            old_filename = FilesUtils.GetFileNameOnly(oldname)
                        }), ParameterType.RequestBody);

                    var response = this.AppContext.RestClient.Execute(restRequest);
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        LogHelper.Error("Error renaming " + oldname + ". " + response.GetFullError());
                        return false;
                    }

                    LogHelper.Info("File renamed on server from old=" + oldname + ", new=" + newname);
                    return true;
                }, DateUtils.Seconds5, 10, _ => !_ended);
            }
            catch (Exception e)
            {
                e.LogExceptionError("Error in RenameFileBox");
            }

            return false;
        }

        /// <summary>
        /// Marks when a watched file was deleted but keeps its entry, so TryAddDeletedFile can pair
        /// it with a new file during the next ten seconds. Unwatched paths return false.
        /// </summary>
        public bool AddToMovedDeleted(string file)
        {
            if (!_files.ContainsKey(file))
            {
                return false;
            }

            _files[file].DeletedDate = DateTime.UtcNow;
            return true;
        }

        public virtual void ApplyConfigChange()
        {
        }

        /// <summary>
        /// A folder that was never checked is always checked. A network folder is checked again
        /// once at least five minutes have passed: 4m59s gives false and 5m00s gives true. A local
        /// folder that has been checked once is not checked again unless the caller forces it.
        /// </summary>
        protected virtual bool ShouldCheckPermissions(FolderSettings folder)
        {
            if (folder.LastPermissionCheck.HasValue)
            {
                // Check network every 5 minutes
                if (folder.IsNetworkFolder)
                {
                    return (DateTime.UtcNow - folder.LastPermissionCheck).Value.TotalMinutes >= 5;
                }

                // No need to check local folders
                return false;
            }

            return true;
        }

        // Please note that the config file may have been deleted, or errors writing. 
        protected bool TryRestoreIniFiles()
        {
            // Every entry is compared with one time taken before the loop. Removing entries while
            // enumerating is allowed for ConcurrentDictionary.
            DateTime now = DateTime.UtcNow;
            foreach (var keyPair in _deleteConfigFilesToRestore)
            {
                try
                {
                    var folder = Path.GetDirectoryName(keyPair.Key);
                    // A missing folder drops the entry without restoring anything, so it is not
                    // retried.
                    if (!Directory.Exists(folder))
                    {
                        LogHelper.Info("NOT Restoring the ini file " + folder);
                        _deleteConfigFilesToRestore.TryRemove(keyPair.Key, out DateTime removedValue);
                        continue;
                    }

                    // Was it deleted 10 seconds ago, or has been there for a while
                    if ((now - keyPair.Value).TotalSeconds > 10) // ten seconds
                    {
                        LogHelper.Info("Restoring the ini file " + folder);
                        // The file is rebuilt from the server location whose path matches the
                        // folder. For example, an entry added at t is kept at t+8s and restored at
                        // t+11s.
                        SyncFileConfig.WriteIniFromSyncLocation(folder, false, GetServerSynLocation(folder));
                        _deleteConfigFilesToRestore.TryRemove(keyPair.Key, out DateTime removedValue);
                    }
                }
                catch (Exception e)
                {
                    e.LogExceptionError("Error restoring ini file " + keyPair.Key);
                }
            }

            return true;
        }

        public bool AddToDeletedConfigFiles(string file)
        {
            try
            {
                DateTime now = DateTime.UtcNow;
                LogHelper.Info("Adding " + file + " to deleteConfigFilesToRestore");
                // Reporting the same file again resets its time, which pushes the restore back
                // another ten seconds.
                _deleteConfigFilesToRestore.AddOrUpdate(file, now, (key, oldValue) => now);
                return true;
            }
            catch (Exception e)
            {
                e.LogExceptionWarn("Error in AddToDeletedConfigFiles");
            }

            return false;
        }

        /// <summary>
        /// Unwatched paths return false without changes. Otherwise the last write time, record time
        /// and document id are stored on the existing FileState.
        /// </summary>
        public bool CommitFile(string file, DateTime lastWriteUtc, int docId, DateTime recordModifiedUtc)
        {
            try
            {
                if (!_files.ContainsKey(file))
                {
                    return false; // file watch has been terminated
                }

                LogHelper.Info(string.Format("Commiting {0} {1}", file, lastWriteUtc));
                _files[file].FileModifiedUtc = lastWriteUtc;
                _files[file].RecordModifiedUtc = recordModifiedUtc;
                _files[file].DocumentId = docId;

                return true;
            }
            catch (Exception e)
            {
                e.LogExceptionError("Error commiting file " + file);
            }

            return false;
        }

        // Uploads the locations in batches to the server
        protected bool UpdateServerWithLocations(SetSyncLocations locations)
        {
            // An empty location list returns false rather than true.
            if (!locations.locations.Any())
            {
                return false;
            }

            try
            {
                int iteration = 0;
                // Pages are sliced with Skip and Take. With 950 locations the pages hold 400, 400
                // and 150 items, and the fourth slice is empty, which ends the loop.
                const int chunkSize = 400;
                SetSyncLocations locationsToSend = new SetSyncLocations()
                {
                    machine_id = locations.machine_id
                };

                while (true)
                {
                    locationsToSend.locations = locations.locations.Skip(iteration * chunkSize).Take(chunkSize)
                        .ToList(); // paging trick

                    if (!locationsToSend.locations.Any())
                    {
                        break; // no more items
                    }

                    // Holds the last status seen, so the server error log can report it after
                    // every attempt has failed.
                    var httpStatusCode = HttpStatusCode.OK;
                    bool IsSuccess()
                    {
                        var json = JsonUtils.Serialize(locationsToSend, true);
                        LogHelper.Info($"Updating server with new locations batch={iteration}, chunk={chunkSize}");
                        LogHelper.Info("Updating server with new locations are " + json);
                        var restRequest = new RestRequestEx(this.AppContext.Urls.SetSyncLocations, Method.POST,
                            this.AppContext.RequestSettings);
                        restRequest.AddParameter(GeneralUtils.APPLICATION_JSON, json, ParameterType.RequestBody);
                        // Each page request may take up to five minutes to read and write.
                        restRequest.Timeout = restRequest.ReadWriteTimeout = DateUtils.MillisecondsIn5Minutes;
                        var response = this.AppContext.RestClient.Execute(restRequest);
                        httpStatusCode = response.StatusCode;
                        if (!response.HttpIsNonEmptySuccess())
                        {
                            LogHelper.Error($"Error updating directories {response.StatusCode}");
                            return false;
                        }

                        // The page index advances only after a successful response, so a retried
                        // attempt resends the same page rather than skipping it.
                        ++iteration;
                        return true;
                    }

                    // Each page gets up to 5 attempts, 10 seconds apart, while not ended. If all
                    // fail, an error log entry is queued for the server and the update fails.
                    if (!Retry.DoWithRetry(IsSuccess, DateUtils.Seconds10, 5, _ => !_ended))
                    {
                        // The error log entry is queued only when LogsManager is set.
                        AppContext.LogsManager?.Add(new ServerLog()
                        {
                            action = ServerLogs.ERROR_LOG,
                            text = $"/api/documents/locations error. (POST). code={httpStatusCode}"
                        });
                        return false;
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                e.LogExceptionError("Error in UpdateServerWithLocations");
            }

            return false;
        }


        /// <summary>
        /// Builds one location per directory from its config file, which
        /// TryInitConfigFileAsLocation creates or checks, and sets its path to the directory. Each
        /// directory is also announced to the tray with a new message id. Directories that return
        /// no location are left out. When _ended breaks the loop, the locations gathered so far are
        /// still sent; an empty result makes UpdateServerWithLocations return false.
        /// </summary>
        protected virtual bool AddDirectories(HashSet<string> dirs)
        {
            LogHelper.Info($"Adding directories (creating/verifying *.ini files) total={dirs.Count}. This might take a while. Please wait.");
            var locations = SetSyncLocations.NewObject(AppContext.MachineKey);
            foreach (var dir in dirs)
            {
                if (_ended)
                {
                    LogHelper.Info("AddDirectories -> ending");
                    break; // stop syncing
                }

                // Update the tray icon that it's working. 
                this.AppContext.NotifyAPI?.SendMessage(NotifyMessage.Create(Guid.NewGuid().ToString(), NotifyMessageType.ADD_DIRECTORIES,
                    JsonUtils.Serialize(new FolderSettings() { FolderPath = dir }, true)), -1);

                var syncLocation = SyncFileConfig.TryInitConfigFileAsLocation(dir);
                if (syncLocation != null)
                {
                    syncLocation.path = dir;
                    LogHelper.Debug($"Adding {dir} to locations for server update");
                    locations.locations.Add(syncLocation);
                }
            }

            LogHelper.Info($"AddDirectories -> Added {locations.locations.Count} directories. Updating server, Please wait.");
            return this.UpdateServerWithLocations(locations);
        }


        /// <summary>
        /// Sets each folder's status to Offline first, so a missing path stays Offline, and to
        /// Online only when the directory exists and the write test passes. The check time is
        /// recorded only for folders that were actually tested. The list returned is built after
        /// the mutex is released and reflects the updated statuses.
        /// </summary>
        public IList<FolderSettings> CheckPermissionsAndFolderOnline(bool force)
        {
            try
            {
                _checkingPermissionsMutex.WaitOne();
                if (Folders == null)
                {
                    LogHelper.Warn("There are no valid folders.");
                    return new List<FolderSettings>();
                }

                try
                {
                    foreach (var folder in Folders)
                    {
                        try
                        {
                            if (force || this.ShouldCheckPermissions(folder))
                            {
                                folder.Status = FolderSettings.FolderStatus.Offline;
                                if (Directory.Exists(folder.FolderPath))
                                {
                                    folder.Status = WinDirectoryUtils.IsDirectoryWritable(folder.FolderPath).Success
                                        ? FolderSettings.FolderStatus.Online
                                        : FolderSettings.FolderStatus.Offline;
                                }

                                folder.LastPermissionCheck = DateTime.UtcNow;
                            }

                            if (folder.Status == FolderSettings.FolderStatus.Offline)
                            {
                                LogHelper.Debug("Error in permissions/path not found for " + folder.FolderPath);
                            }
                        }
                        catch (Exception e)
                        {
                            e.LogExceptionError("Error Watching folder " + folder.FolderPath);
                        }
                    }
                }
                catch (Exception e)
                {
                    e.LogExceptionError("Error in CheckPermissions");
                }
            }
            finally
            {
                _checkingPermissionsMutex.ReleaseMutex();
            }

            return Folders;
        }

        protected void RaiseFileConnected(List<SyncLocation> files)
        {
            SendUpdates(files, this.FileConnectedFromServer);
        }

        protected void RaiseFileDisconnected(List<SyncLocation> files)
        {
            SendUpdates(files, this.FileDisconnectedFromServer);
        }


        public virtual void ReportError(CustomSyncObject customSyncObject, string errorStr)
        {
        }

        /// <summary>
        /// Scans each configured folder and collects problems keyed by path. The same dictionary is
        /// passed to the scan, so the scan can add its own entries. The collected paths are then
        /// treated as directories by the extra-info check and the write check. A failed scan leaves
        /// the list empty, so both checks have nothing to do for that folder.
        /// </summary>
        public Dictionary<string, MultiParamResult> GetFoldersRecursiveErrors(IList<FolderSettings> listFolders)
        {
            Dictionary<string, MultiParamResult> errors = new Dictionary<string, MultiParamResult>();
            if (listFolders == null)
            {
                return errors;
            }

            foreach (var folder in listFolders)
            {
                try
                {
                    if (folder.FolderPath.IsNullOrWhiteSpace())
                    {
                        continue;
                    }

                    List<string> files = new List<string>();
                    try
                    {
                        LogHelper.Info("Start Scan " + folder.FolderPath);
                        files = folder.FolderPath.GetFilesOrDirsRecursive("*.*", null, null, false, null, folder.FolderIncludeSub, errors);
                    }
                    catch (Exception e)
                    {
                        e.LogExceptionError("Error scanning " + folder.FolderPath);
                    }

                    this.TryGetInodes(folder.FolderPath, files, errors);
                    this.CheckDirectoryWritePermissions(folder.FolderPath, files, errors);
                }
                catch (Exception e)
                {
                    e.LogExceptionError("Error processing " + folder.FolderPath);
                }
            }

            return errors;
        }

        /// <summary>
        /// Records a failure for each path whose extra information cannot be read. Errors are
        /// stored by indexer, so the later write check replaces an entry made here for the same
        /// path.
        /// </summary>
        private void TryGetInodes(string root, List<string> collectedDirs, Dictionary<string, MultiParamResult> errors)
        {
            LogHelper.Info($"Start getting iNode for collected dirs. Root={root}, Count={collectedDirs.Count}");
            WinDirectoryUtils.DirectoryExtraInfo directoryExtraInfo = new WinDirectoryUtils.DirectoryExtraInfo();
            foreach (var collectedDir in collectedDirs)
            {
                try
                {
                    if (!WinDirectoryUtils.GetDirectoryExtraInfo(collectedDir, out directoryExtraInfo))
                    {
                        errors[collectedDir] = MultiParamResult.Create(false,
                            "GetDirectoryExtraInfo failed. Error dir=" + collectedDir);
                        LogHelper.Error(errors[collectedDir].Data);
                        continue;
                    }
                }
                catch (Exception e)
                {
                    errors[collectedDir] = MultiParamResult.Create(false,
                        e.LogExceptionError("Exception TryGetInodes - " + collectedDir));
                    LogHelper.Error(errors[collectedDir].Data);
                }
            }
        }


        /// <summary>
        /// Scans every server location for one whose path is the same path. With no match the
        /// default pair is returned, whose Value is null.
        /// </summary>
        protected SyncLocation GetServerSynLocation(string path)
        {
            return _allServerDirectories.FirstOrDefault(s => s.Value.path.IsSamePath(path)).Value;
        }

        /// <summary>
        /// Runs the same writability test used for folder status on every collected path. A failed
        /// test or an exception stores the message under that path.
        /// </summary>
        private void CheckDirectoryWritePermissions(string root, List<string> collectedDirs,
            Dictionary<string, MultiParamResult> errors)
        {
            LogHelper.Info($"Start trying to write. Root={root}, Count={collectedDirs.Count}");
            foreach (var collectedDir in collectedDirs)
            {
                try
                {
                    var result = WinDirectoryUtils.IsDirectoryWritable(collectedDir);
                    if (!result.Success)
                    {
                        errors[collectedDir] = MultiParamResult.Create(false, "IsDirectoryWritable:" + result.Data);
                        LogHelper.Error(errors[collectedDir].Data);
                    }
                }
                catch (Exception e)
                {
                    errors[collectedDir] = MultiParamResult.Create(false,
                        e.LogExceptionError("IsDirectoryWritable Exception " + collectedDir));
                }
            }
        }

        /// <summary>
        /// Returns the first enabled folder whose path appears anywhere in the directory after a
        /// trailing backslash is added; the match ignores case under the current culture. For
        /// example, C:\Data\Sub becomes C:\Data\Sub\, which contains C:\Data and matches that
        /// folder. No match gives null.
        /// </summary>
        public FolderSettings GetFolderRootSettings(string dir)
        {
            var dirBack = dir.DirectoryEnsureBackslash();
            return Folders.FirstOrDefault(f => (dirBack.IndexOf(f.FolderPath,
                                                    StringComparison.CurrentCultureIgnoreCase) >
                                                -1));
        }

        /// <summary>
        /// Fetches every location the server knows and adds each one under its path. The attempt
        /// count passed to the retry call is int.MaxValue, and the predicate turns false once End
        /// sets _ended. It returns false if the retries give up or if End happens while the results
        /// are being stored.
        /// </summary>
        protected virtual bool InitExistingSyncLocationsFromServer()
        {
            try
            {
                List<SyncLocation> dirs = new List<SyncLocation>();
                if (!Retry.DoWithRetry(() =>
                {
                    try
                    {
                        var response = AppContext.RestClient.Execute(new RestRequestEx(AppContext.Urls.GetSyncLocations,
                            Method.GET, AppContext.RequestSettings));
                        if (!response.HttpIsNonEmptySuccess())
                        {
                            LogHelper.Warn("Error InitExistingSyncLocationsFromServer directories {0}",
                                response.StatusCode);
                            return false;
                        }

                        dirs = JsonUtils.Deserialize<List<SyncLocation>>(WebUtility.HtmlDecode(response.Content));
                        return true;
                    }
                    catch (Exception e)
                    {
                        LogHelper.Warn("TryAgain: Error InitExistingSyncLocationsFromServer directories {0}",
                            e.Message);
                    }

                    return false;
                }, DateUtils.Seconds5, int.MaxValue, _ => !_ended))
                {
                    LogHelper.Error("Error InitExistingSyncLocationsFromServer directories");
                    return false;
                }

                foreach (var dir in dirs)
                {
                    try
                    {
                        if (_ended)
                        {
                            return false;
                        }

                        LogHelper.Debug("Trying to add server path " + dir.path + ", " + dir.uuid);
                        // A path already known keeps its stored location; the server's copy does
                        // not replace it.
                        if (!_allServerDirectories.ContainsKey(dir.path))
                        {
                            _allServerDirectories.AddOrUpdate(dir.path, dir, (key, oldValue) => dir);
                        }
                    }
                    catch (Exception e)
                    {
                        e.LogExceptionError("Error adding key " + dir.path + ", " + dir.uuid);
                    }
                }

                LogHelper.Info($"The server has {dirs.Count} paths");
                return true;
            }
            catch (Exception e)
            {
                e.LogExceptionError("Error in InitExistingSyncLocationsFromServer");
            }

            return false;
        }

        /// <summary>
        /// Returns null and leaves the result unsuccessful when no URLs are configured or no
        /// attempt succeeds, so the caller stops early. Success is set only after a list has been
        /// parsed.
        /// </summary>
        private List<DownloadTestFile> GetDownloadList(MultiParamResult multiParamResult)
        {
            List<DownloadTestFile> downloadList = null;
            if (AppContext.Urls == null)
            {
                return null;
            }

            Retry.DoWithRetry(() =>
            {
                try
                {
                    var response =
                        AppContext.RestClient.Execute(new RestRequestEx(AppContext.Urls.TestDownload, Method.GET,
                            AppContext.RequestSettings));
                    if (!response.HttpIsNonEmptySuccess())
                    {
                        LogHelper.Warn($"Error DoTestDownloadUpload {response.StatusCode}");
                        return false;
                    }

                    downloadList = JsonUtils.Deserialize<List<DownloadTestFile>>(WebUtility.HtmlDecode(response.Content));
                    LogHelper.Info($"Got download list. size={downloadList.Count}");

                    multiParamResult.Success = true;
                    return true;
                }
                catch (Exception e)
                {
                    multiParamResult.Data = "Error DoTestDownloadUpload " + e.Message;
                    e.LogExceptionWarn(multiParamResult.Data);
                }

                return false;
            }, DateUtils.Seconds5, 3, _ => !_ended);

            return downloadList;
        }

        /// <summary>
        /// Downloads each listed file to a temporary path that keeps the URL's extension, then
        /// compares MD5 values ignoring case. A match sets valid_md5. A mismatch only records
        /// last_error on that file. An exception, or a cancel between files, marks the whole result
        /// unsuccessful; a cancel also stops the loop.
        /// </summary>
        private void TryDownloadTest(MultiParamResult multiParamResult, List<DownloadTestFile> downloadList)
        {
            // Actual download of files
            foreach (var downloadFile in downloadList)
            {
                if (_cancelRunningTests)
                {
                    multiParamResult.Success = false;
                    break;
                }

                var tmpLocalFile =
                    Path.ChangeExtension(Path.GetTempFileName(), Path.GetExtension(downloadFile.url));
                LogHelper.Info($"Downloading {downloadFile.url} to {tmpLocalFile}");
                Retry.DoWithRetry(() =>
                {
                    try
                    {
                        var uri = new Uri(downloadFile.url);
                        // The client is built from scheme, host and port, and the URL's path is
                        // passed as the request resource.
                        var client = new RestClient(uri.GetLeftPart(UriPartial.Authority));
                        File.WriteAllBytes(tmpLocalFile, client.DownloadData(
                            new RestRequestEx(uri.LocalPath, Method.GET, AppContext.RequestSettings)));
                        if (!File.Exists(tmpLocalFile))
                        {
                            LogHelper.Warn($"Error saving {tmpLocalFile} to {downloadFile.url}");
                            return false;
                        }

                        downloadFile.local_file = tmpLocalFile;
                        string md5 = FilesUtils.CalculateMD5(downloadFile.local_file);
                        LogHelper.Info("File downloaded, checking MD5 source=" + downloadFile.md5 + " local=" +
                                       md5);
                        if (!StringUtils.CmpNoCase(md5, downloadFile.md5))
                        {
                            downloadFile.last_error = "MD5 signatures does not match. " + downloadFile.url + " vs " +
                                                      downloadFile.local_file;
                            LogHelper.Error(downloadFile.last_error);
                            return false;
                        }

                        downloadFile.valid_md5 = true;
                        return true;
                    }
                    catch (Exception e)
                    {
                        multiParamResult.Update(false, "Error DoTestDownloadUpload " +
                                                       e.Message);
                        e.LogExceptionWarn(multiParamResult.Data);
                    }

                    return false;
                }, DateUtils.Seconds2, 3, _ => !_ended && !_cancelRunningTests);
            }
        }

        /// <summary>
        /// Uploads only files whose MD5 matched. The finally block writes each attempt's outcome to
        /// the file, so valid_upload and last_error reflect the last attempt. Upload results never
        /// change the overall success flag.
        /// </summary>
        private void TryUploadTest(List<DownloadTestFile> uploadList)
        {
            if (_cancelRunningTests)
            {
                return;
            }

            foreach (var validDownloadedFile in uploadList.Where(b => b.valid_md5))
            {
                Retry.DoWithRetry(() =>
                {
                    MultiParamResult uploadResponse = MultiParamResult.Create(false, null);
                    try
                    {
                        LogHelper.Info("Uploading " + validDownloadedFile.local_file);
                        uploadResponse = GeneralUtils.UploadMultiPart(validDownloadedFile.local_file,
                            this.AppContext.Urls.Host,
                            this.AppContext.Urls.TestUpload, this.AppContext.GetProxy(), this.AppContext.AuthenticationHeaderValue,
                            this.AppContext.GetCookieCollection(null), this.AppContext.ConfigSettings.CsrfToken, "test_file",
                            MidaLorBase.MIME_TYPE_EXCEL,
                            this.AppContext.RequestSettings.RestRequestTraceFormat);
                        return uploadResponse.Success;
                    }
                    catch (Exception e)
                    {
                        string err = e.LogExceptionError("Upload file " + validDownloadedFile.local_file);
                        uploadResponse.Update(false,err);
                    }
                    finally
                    {
                        validDownloadedFile.valid_upload = uploadResponse.Success;
                        validDownloadedFile.last_error = uploadResponse.Data;
                    }

                    return uploadResponse.Success;
                }, DateUtils.Seconds2, 3, _ => !_ended && !_cancelRunningTests);
            }
        }

        public MultiParamResult DoTestDownloadUpload(int retries)
        {
            LogHelper.Info("Start DoTestDownloadUpload");
            // A cancel stops the test that runs when it comes, not the ones after it.
            _cancelRunningTests = false;

            // The list fetch fills this result; downloads can later set it back to unsuccessful.
            var rv = MultiParamResult.Create(false, null);
            var downloadList = this.GetDownloadList(rv);
            if (!rv.Success)
            {
                return rv;
            }

            LogHelper.Info($"Total files to download {downloadList.Count}");
            TryDownloadTest(rv, downloadList);

            LogHelper.Info("Try to upload");
            TryUploadTest(downloadList);

            var data = JsonUtils.Serialize(downloadList, true);
            LogHelper.Info($"Test end success={rv.Success} data={data}");

            // Success reflects the list fetch and the downloads. Data is the serialized file list,
            // which carries each file's MD5, upload and error fields.
            return MultiParamResult.Create(rv.Success, data);
        }
    }
}
