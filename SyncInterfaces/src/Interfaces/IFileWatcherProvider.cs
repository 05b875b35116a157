using Talvezo.DotNet.Utils;
using SyncInterfaces.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace SyncInterfaces.Interfaces
{
    /// <summary>
    /// Raised once per finished environment test, with that test and its completion arguments.
    /// </summary>
    public delegate void TestResult(IEnvTest test, TestCompletedArgs e);

    /// <summary>
    /// Receives the whole list of tests once all have completed.
    /// </summary>
    public delegate void TestsCompleted(IList<IEnvTest> tests);

    /// <summary>
    /// Raised when the test run did not finish in time, so it carries no results.
    /// </summary>
    public delegate void TestsTimeout();

    /// <summary>
    /// Contract for the component that watches local folders, polls the server and pushes file
    /// changes to it.
    /// </summary>
    public interface IFileWatcherProvider
    {
        #region Events

        event FileSystemEventHandler FileRenamed;

        event FileSystemEventHandler FileCreated;

        event FileSystemEventHandler FileChanged;

        event FileSystemEventHandler FileDeleted;

        /// <summary>
        /// Polling path, reporting a file state rather than a file system event.
        /// </summary>
        event EventHandler<FileState> FileChangedPolling;

        event ErrorEventHandler FileWatchError;

        /// <summary>
        /// Triggered from server call (NotifyAPI) - Its better than having 1000 clients poll for fileCheckResult often.
        /// </summary>
        event FileReportEventHandler FileDisconnectedFromServer;

        /// <summary>
        /// Raised by server notification, like FileDisconnectedFromServer, so clients need not poll
        /// for it.
        /// </summary>
        event FileReportEventHandler FileConnectedFromServer;

        /// <summary>
        /// Server notification that a file's configuration changed.
        /// </summary>
        event FileReportEventHandler FileConfigUpdatedFromServer;

        #endregion Events

        #region Properties

        ICommonOperations CommonOperations { get; set; }

        IAppContext AppContext { get; set; }

        /// <summary>
        /// Polling speed might be changed automatically based on (the length of the) process queue ie: Timer.Change(100, timeInMilliseconds)
        /// </summary>
        bool EnableDynamicPolling { get; set; }

        /// <summary>
        /// Base polling period in milliseconds; with EnableDynamicPolling the timer period may
        /// differ from it.
        /// </summary>
        int ServerPollingIntervalMilli { get; set; }

        List<FolderSettings> Folders { get; }

        IList<FileState> Files { get; }

        /// <summary>
        /// Keyed by path; concurrent because watcher events and polling timers can touch it from
        /// different threads.
        /// </summary>
        ConcurrentDictionary<string, SyncLocation> ManagedFiles { get; }

        /// <summary>
        /// Server directory map, shared across threads like ManagedFiles.
        /// </summary>
        ConcurrentDictionary<string, SyncLocation> ServerDirectories { get; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Refreshes the server connection with the current settings.
        /// </summary>
        bool UpdateConnection();

        /// <summary>
        /// Once only!!! for .cctor of the class
        /// </summary>
        bool Init();

        /// <summary>
        /// start or stops the FileSystemWatch
        /// </summary>
        bool End();

        /// <summary>
        /// Start file watching server pooling after Init()!!!
        /// </summary>
        bool Start();

        /// <summary>
        /// Check the file passed to sync criteria (regex,filters etc)
        /// </summary>
        bool IsValidFileForSync(string filePath);

        /// <summary>
        /// Both paths are given so an implementation can compare the new location with the old one.
        /// </summary>
        bool IsFileRenamed(string fullPath, string oldPath);

        bool IsFileChanged(string fullPath, string oldPath);

        /// <summary>
        /// Walks the directory recursively, rewriting configured file paths.
        /// </summary>
        bool ReplaceConfigFilesPathsRecursive(string dir);

        /// <summary>
        /// Note: the method will fail if the dir is not relative to any of our configured folder watch settings
        /// It will switch the local root path with the server's root path
        /// ie local=%userprofile%\foldersync server=SomeUserA\Folder
        /// => SomeUserA\Folder => %userprofile%\foldersync\SomeUserA\Folder (if user match)
        /// </summary>
        bool TryAddLocalDirectory(string dir);

        /// <summary>
        /// Check before adding to sync queue from db changes recorded earlier (as fast as possible!)
        /// </summary>
        /// <param name="filePath">full path of local watched files</param>
        /// <param name="filePathLastWriteTime">received from local db - if the files exists and is in same state as in our db, no sync is needed</param>
        bool IsValidFileFromLocalDB(string filePath, DateTime filePathLastWriteTime);

        /// <summary>
        /// Renames a single file entry; folders go through RenameFolder.
        /// </summary>
        bool RenameFileBox(string oldname, string newname);

        bool RenameFolder(string oldname, string newname);

        /// <summary>
        /// Records a file as moved or deleted so the next sync can handle it.
        /// </summary>
        bool AddToMovedDeleted(string file);

        /// <summary>
        /// The Try prefix means a false return reports failure rather than an exception.
        /// </summary>
        bool TryAddDeletedFile(string file);

        /// <summary>
        /// Applies pending configuration changes to the running watchers.
        /// </summary>
        void ApplyConfigChange();

        /// <summary>
        /// Path must be full or at least relative from user profile root (not supporting relative path partial names)
        /// </summary>
        bool AddToDeletedConfigFiles(string file);

        /// <summary>
        /// Pass force as true to check again even if results are already held.
        /// </summary>
        IList<FolderSettings> CheckPermissionsAndFolderOnline(bool force);

        /// <summary>
        /// upload files from queue to /api/ds/bulk
        /// </summary>
        bool CommitFile(string filePath, DateTime modified, int docId, DateTime recordModifiedUtc);

        /// <summary>
        /// Test remote connectivity with current settings
        /// </summary>
        MultiParamResult DoLogin(int retries);

        /// <summary>
        /// Checks transfer in both directions, retrying up to the given count.
        /// </summary>
        MultiParamResult DoTestDownloadUpload(int retries);

        /// <summary>
        /// Gets files under dir (including managed property)
        /// </summary>
        IList<string> GetFilesUnderDirectory(string dir);

        /// <summary>
        /// Runs a poll at once instead of waiting for the timer.
        /// </summary>
        void DoServerPollingNow();

        /// <summary>
        /// Suspends file system watching until ResumeWatching.
        /// </summary>
        void PauseWatching();

        void ResumeWatching();

        /// <summary>
        /// If watching stopped watching then polling must also stop
        /// </summary>
        void PausePolling();

        /// <summary>
        /// Resume timers if the watchers are running
        /// </summary>
        void ResumePolling();

        /// <summary>
        /// Just used for tests to make sure we clean all tests activity and finish as fast as possible.
        /// </summary>
        void CancelRunningTests();

        /// <summary>
        /// Reports an error for the given sync object to the server side.
        /// </summary>
        void ReportError(CustomSyncObject customSyncObject, string errorStr);

        /// <summary>
        /// Retreive errors from server for the given directory or the a list of user directories
        /// We get error messages as a dictionary: Key Folder id&Message;  Value: Error fetched 
        /// </summary>
        Dictionary<string, MultiParamResult> GetFoldersRecursiveErrors(IList<FolderSettings> listFolders);

        /// <summary>
        /// Currently root folder doesn't contain permissions or error messages.
        /// </summary>
        FolderSettings GetFolderRootSettings(string dir);

        /// <summary>
        /// A general purpose method to handle directory changes manually from outside the sync service itself.
        /// </summary>
        void ForceRun(CustomSyncObject customSyncObject);

        #endregion Methods
    }
}
