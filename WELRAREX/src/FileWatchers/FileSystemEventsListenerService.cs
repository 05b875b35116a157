/*
 * Connects watched root folders on this machine to a sync server, keeping the server's view of
 * folders and files up to date. Init clears state, logs in, loads folder settings from the server,
 * logs inaccessible roots, pushes root paths, deletes a legacy settings file, then seeds sync
 * locations, watch folders and files in that order, stopping early if _ended gets set.
 * UpdateWatchFoldersInServer walks each root in Sync status, collects its subfolders, writes a
 * config per subfolder and sends them all in one batch. GetFilesToSync merges tracked files of
 * non-auto-sync folders with a fresh scan of auto-sync roots, then verifies ini files per
 * directory. UpdateFolders shares a cached status payload with Init under _lockUpdateDir.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LormeVio;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.WinUtils;
using Talvezo.DotNet.WinUtils.IO;
using SyncInterfaces.Models;
using ServiceUtils;


namespace WELRAREX.FileWatchers
{
    public class FileSystemEventsListenerService : FileSystemEventsListener
    {
        /// <summary>
        /// Guards _lastSuccessUpdatedDirectories, which Init resets and UpdateFolders reads and
        /// writes, possibly from different threads.
        /// </summary>
        private readonly object _lockUpdateDir = new object();
        /// <summary>
        /// Serialized folder statuses the server last accepted; null means nothing has been
        /// accepted since Init, so the next UpdateFolders call always sends.
        /// </summary>
        private string _lastSuccessUpdatedDirectories;

        public override bool Init()
        {

            // Clearing _ended lets the checks between the later stages stop Init only when _ended
            // is set while Init is running.
            _ended = false;

            if (_ended)
                return false;

            lock (_lockUpdateDir)
            {
                // Dropping the cache forces the first UpdateFolders after a re-init to send
                // statuses even if they match the old payload.
                _lastSuccessUpdatedDirectories = null;
            }

            CommonOperations?.StartOperations();

            LogHelper.Info("Init() -> Generating Root directories to update server.");

            LogHelper.Info("DoLogin");
            // A failed login ends Init before any folder settings are read or sent.
            if (!DoLogin().Success)
            {
                LogHelper.Error($"Unable to login. Stopping");
                return false;
            }

            // Starting from an empty bag keeps _listFolders non-null when the server returns no
            // folder list.
            _listFolders = new ConcurrentBag<FolderSettings>();
            var serverFolders = ServiceUtils.ServiceUtils.ReadServerWatchFoldersOrGetLegacy(int.MaxValue, AppContext);
            if (serverFolders != null)
            {
                _listFolders = new ConcurrentBag<FolderSettings>(serverFolders);
            }

            //  Check the FolderSettings paths are accessible

            var errorPaths = CheckPermissionsAndFolderOnline(true).Where(folder => folder.Status == FolderSettings.FolderStatus.FolderNotExist);
            // Only roots with FolderNotExist are logged; Init carries on with them in the list.
            errorPaths.ToList().ForEach(k => LogHelper.Error($"Folder {k.FolderPath} is not accessible."));

            LogHelper.Info("UpdateRootSyncPathsInServer");
            ServiceUtils.ServiceUtils.UpdateRootSyncPathsInServer(int.MaxValue, AppContext, serverFolders);

            // Delete the legacy setting folder file, which can interrupt the Drive Watchdog service.
            if (File.Exists(AppContext.FolderSettings))
            {
                LogHelper.Info($"Init() -> Deleting legacy folder settings file {AppContext.FolderSettings}");
                AppContext.FolderSettings.SafeDeleteFile(5);
            }

            LogHelper.Info("InitExistingSyncLocationsFromServer");
            InitExistingSyncLocationsFromServer();

            if (_ended)
                return false;

            LogHelper.Info("UpdateWatchFoldersInServer");
            UpdateWatchFoldersInServer(_listFolders);

            if (_ended)
                return false;

            LogHelper.Info("InitSyncFilesFromServer");
            InitFilesToWatchFromServer();

            return true;
        }

        /// <summary>
        /// Compares each configured root path with path using CmpNoCase and returns true on the
        /// first match; subfolders of a root don't match.
        /// </summary>
        protected override bool IsSettingsPath(string path)
        {
            foreach (var f in Folders)
            {
                if (f.FolderPath.CmpNoCase(path))
                    return true;
            }

            return false;
        }

        protected override void UpdateFolders()
        {
            lock (_lockUpdateDir)
            {
                // The whole status list is serialized so one string comparison decides whether
                // anything changed.
                var current = FolderSettings.ToServerSyncPathsStatus(Folders).Serialize();
                // The cache is updated only when the server call succeeds, so a failed send is
                // retried on the next call, while an unchanged payload skips the server entirely.
                if (_lastSuccessUpdatedDirectories != current && ServiceUtils.ServiceUtils.UpdateRootSyncPathsStatusesInServer(1, AppContext, current))
                {
                    _lastSuccessUpdatedDirectories = current;
                }
            }
        }

        public override bool TryAddLocalDirectory(string dir)
        {
            // The work runs through Retry.DoWithDelay with a 30-second delay; the method returns
            // true whatever AddDirectories returns.
            Retry.DoWithDelay((param =>
            {
                LogHelper.Info($"TryAddLocalDirectory after delay {dir}");
                // Files named SyncFileConfig.INI_FILE_NAME are excluded from setting the
                // directory's last-modified time.
                WinDirectoryUtils.SetLastModifiedDirByLastModifiedFileExcept(dir, DirectoryUtils.WILDCARD, SyncFileConfig.INI_FILE_NAME);
                return AddDirectories(new HashSet<string> {dir});
            }), dir, DateUtils.Seconds30);

            return true;
        }

        protected override void AfterFoldersReconnect()
        {
            LogHelper.Info("AfterFoldersReconnect");
            // The login result is ignored here, unlike in Init.
            DoLogin();
        }

        protected override string PollingRecognizer => "file";

        public override void UpdateWatchFoldersInServer(ConcurrentBag<FolderSettings> folders)
        {
            LogHelper.Info($"Collect local dirs or sub dirs. This operation might take a while. Root folders {folders.Count}. Please wait.");

            // One batch collects the configs of every root so the server is updated once at the
            // end.
            var locationsSync = SetSyncLocations.NewObject(AppContext.MachineKey);

            int index = 0;
            // Only roots in Sync status are processed; others send no notification and add no
            // locations.
            var sourceFoldersList = folders.Where(f => f.Status == FolderSettings.FolderStatus.Sync).ToList();

            foreach (var sourceFolder in sourceFoldersList)
            {
                try
                {
                    // Incremented before logging, so positions read 1-based, e.g. "Root folder 1
                    // of 3".
                    index++;
                    AppContext.NotifyAPI?.SendMessage(
                        NotifyMessage.Create(Guid.NewGuid().ToString(), NotifyMessageType.SYNC_FOLDER,
                            sourceFolder.Serialize()), -1);

                    LogHelper.Info($"Root folder {index} of {sourceFoldersList.Count} {sourceFolder.FolderPath}");

                    List<string> subFolders = new List<string>();

                    // For auto-sync roots the root itself is always added first; subdirectories
                    // are added only when FolderIncludeSub is set, filtered by the include and
                    // exclude patterns.
                    if (sourceFolder.AutoSync)
                    {
                        LogHelper.Debug($"{sourceFolder.FolderPath} is auto sync. Write config file.");

                        subFolders.Add(sourceFolder.FolderPath);

                        if (sourceFolder.FolderIncludeSub)
                        {
                            LogHelper.Info($"Root folder -> auto sync, getting full directories list. Please wait...");
                            subFolders.AddRange(
                                    DirectoryUtils.GetFilesOrDirsRecursive(sourceFolder.FolderPath, DirectoryUtils.WILDCARD, sourceFolder.IncludeRegEx, sourceFolder.ExcludeRegEx,
                                        true, ExcelUtils.EXCEL_EXT_WILDCARDS, true, null, true)
                                );
                        }
                    }

                    else
                    {
                        // Non-auto-sync roots pass AppContext.DrIniFile where the auto-sync branch
                        // passes the Excel wildcards, the root is not added up front, and
                        // FolderIncludeSub controls recursion.
                        LogHelper.Info($"Root folder -> NONE auto sync, getting directories with ini files. Please wait...");
                        subFolders.AddRange(
                                DirectoryUtils.GetFilesOrDirsRecursive(sourceFolder.FolderPath, DirectoryUtils.WILDCARD, sourceFolder.IncludeRegEx, sourceFolder.ExcludeRegEx,
                                                                                true,
                                                                                new List<string> {AppContext.DrIniFile},
                                                                                sourceFolder.FolderIncludeSub, null, true)
                            );
                    }

                    LogHelper.Info($"Subfolders count={subFolders.Count}. Verifying ini files health. Please wait...");

                    foreach (var subFolder in subFolders)
                    {
                        try
                        {
                            LogHelper.Debug($"Init autoSync={sourceFolder.AutoSync} config with {subFolder}");

                            // The server's existing location for the subfolder is looked up and
                            // passed in with the AutoSync flag.
                            var config = SyncFileConfig.WriteConfigFileForSyncLocationOrCreateNew(subFolder, sourceFolder.AutoSync, GetServerSynLocation(subFolder));

                            // A null config skips only this subfolder; the rest of the list
                            // continues.
                            if (config == null)
                            {
                                LogHelper.Error($"Can not initialize ini file for {subFolder}");
                                continue;
                            }

                            // The path is set from the scanned subfolder regardless of what the
                            // config held.
                            config.path = subFolder;
                            locationsSync.locations.Add(config);
                        }
                        catch (Exception e)
                        {
                            // Per-subfolder failures are logged as warnings and the loop moves on;
                            // failures around a whole root are caught by the outer handler and
                            // logged as errors.
                            e.LogExceptionWarn($"Exception in AutoSync={sourceFolder.AutoSync} WriteConfigFileForSyncLocationOrCreateNew {subFolder}");
                        }
                    }

                }
                catch (Exception e)
                {
                    e.LogExceptionError($"Error in Folder -> SyncFile {sourceFolder.FolderPath}");
                }
            }

            LogHelper.Info($"Adding directories to server total={locationsSync.locations.Count}. This might take a while. Please wait.");
            // Sent even when no locations were collected.
            UpdateServerWithLocations(locationsSync);
        }

        public override bool PostInitSyncFilesFromServer()
        {
            return true;
        }

        public override MultiParamResult DoLogin(int retries = int.MaxValue)
        {
            return CommonOperations.DoLogin(retries);
        }

        /// <summary>
        /// Every directory counts as relevant for this listener.
        /// </summary>
        protected override bool IsRelevantDir(string dir)
        {
            return true;
        }

        protected override List<FileState> GetFilesToSync()
        {
            var resultList = new List<FileState>(50);

            /*
             * get all files of non auto sync folders and add to list as they are
             */

            var dirsForIni = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

            // Entries in _files not marked AutoSyncFolder are copied into a new dictionary and
            // passed, with dirsForIni, to the base overload.
            resultList.AddRange(GetFilesToSync(new ConcurrentDictionary<string, FileState>( _files.Where(f=>!f.Value.AutoSyncFolder)), dirsForIni));

            // Roots whose status isn't Sync are skipped, and non-auto-sync roots are skipped
            // inside since their files came from _files above.
            foreach (var sf in _listFolders.Where(f => f.Status == FolderSettings.FolderStatus.Sync))
            {
                try
                {
                    if (!sf.AutoSync)
                        continue;

                    foreach (var file in DirectoryUtils.GetFilesOrDirsRecursive(sf.FolderPath, DirectoryUtils.WILDCARD, sf.IncludeRegEx, sf.ExcludeRegEx,
                                                                               true, ExcelUtils.EXCEL_EXT_WILDCARDS, sf.FolderIncludeSub, null, false))
                    {
                        var fileName = Path.GetFileName(file);

                        // Names starting with "~" are ignored.
                        if (fileName.IsNullOrWhiteSpace() || fileName.StartsWith("~"))
                            continue;

                        var fileModified = FilesUtils.GetFileLastWriteUtc(file);

                        // Files whose last write time equals DateUtils.WinMinTimeUtc are skipped
                        // before any lookup.
                        if (fileModified == DateUtils.WinMinTimeUtc)
                            continue;

                        if (IsValidFileFromLocalDB(file, fileModified))
                        {
                            // The directory is recorded for the ini check even if the file turns
                            // out to be unchanged.
                            dirsForIni.Add(Path.GetDirectoryName(file));

                            if (!_files.ContainsKey(file))
                            {

                                // A file not yet in _files is returned as a new FileState marked
                                // AutoSyncFolder; it is not inserted into _files here.
                                resultList.Add(new FileState {FilePath = file, AutoSyncFolder = true});
                            }
                            else
                            {
                                var current = _files[file];
                                // A tracked file is returned only when its write time differs;
                                // e.g. stored 10:00 and disk 10:05 returns it and stores 10:05, so
                                // the next scan skips it unless it changes again.
                                if (fileModified != DateUtils.WinMinTimeUtc && current.FileModifiedUtc != fileModified)
                                {
                                    current.FileModifiedUtc = fileModified;

                                    resultList.Add(current);
                                }

                            }
                        } 

                    }

                }
                catch (Exception e)
                {
                    e.LogExceptionError($"Error in Folder -> SyncFile {sf.FolderPath}");
                }
            }

            // dirsForIni ignores case, so "C:\A" and "c:\a" are verified once.
            foreach (var dir in dirsForIni)
            {
                VerifyIniFile(dir);
            }

            return resultList;
        }



    }
}
