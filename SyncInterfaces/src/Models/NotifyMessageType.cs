/*
 * Enumerates notification message kinds in two blocks. The first block gives each kind a distinct
 * number and, through EnumMember, the string that data-contract serialization writes for it, while
 * Newtonsoft.Json is pointed at DeclaredNameEnumConverter. The second block adds alias names that
 * reuse those numbers, so an alias and its base member are one value at runtime. Equality, casts
 * and switch cases cannot tell them apart, and which name Enum.ToString returns for a shared value
 * is not defined.
 */
using System.Runtime.Serialization;

namespace SyncInterfaces.Models {

    /// <summary>
    /// Under data-contract serialization each member travels as its EnumMember string, so indexing
    /// is written as "Indexing" while the C# name stays lower-case.
    /// </summary>
    [DataContract]
    [Newtonsoft.Json.JsonConverter(typeof(DeclaredNameEnumConverter))]
    public enum NotifyMessageType {

        /// <summary>
        /// invalid is -1, outside the range from 0 that every real kind uses.
        /// </summary>
        [EnumMember(Value = "Invalid")]
        invalid = -1,

        [EnumMember(Value = "Indexing")]
        indexing = 0,

        [EnumMember(Value = "Syncing")]
        syncing = 1,

        [EnumMember(Value = "TestDirs")]
        testDirs = 2,

        [EnumMember(Value = "TestDirsReply")]
        testDirsReply = 3,

        /// <summary>
        /// Numbering jumps here from 3 to 10; 4 through 9 have no member, so casting one of those
        /// ints gives an unnamed value.
        /// </summary>
        [EnumMember(Value = "TestService")]
        testService = 10,

        [EnumMember(Value = "Login")]
        login = 11,

        [EnumMember(Value = "LogOut")]
        logOut = 12,

        /// <summary>
        /// loginReply is 13; the alias LoginReply further down differs only in letter case, yet it
        /// equals testCredentialsReply, 31.
        /// </summary>
        [EnumMember(Value = "LoginReply")]
        loginReply = 13,

        [EnumMember(Value = "LogOutReply")]
        logOutReply = 14,

        [EnumMember(Value = "Shutdown")]
        shutDown = 15,

        [EnumMember(Value = "SyncCompleted")]
        syncCompleted = 16,

        [EnumMember(Value = "FileConnected")]
        fileConnected = 17,

        [EnumMember(Value = "FileDisconnected")]
        fileDisconnected = 18,

        [EnumMember(Value = "Idle")]
        idle = 19,

        [EnumMember(Value = "ManagedFilesList")]
        managedFilesList = 20,

        [EnumMember(Value = "ManagedFilesListReply")]
        managedFilesListReply = 21,

        [EnumMember(Value = "FileAddedLocally")]
        fileAddedLocally = 22,

        [EnumMember(Value = "FileRemovedLocally")]
        fileRemovedLocally = 23,

        /// <summary>
        /// fileDisconnectedFromServer (24) and fileConnectedFromServer (25) later gain the aliases
        /// FILES_REMOVED and FILES_ADDED.
        /// </summary>
        [EnumMember(Value = "FileDisconnectedFromServer")]
        fileDisconnectedFromServer = 24,

        [EnumMember(Value = "FileConnectedFromServer")]
        fileConnectedFromServer = 25,

        [EnumMember(Value = "Tick")]
        tick = 26,

        [EnumMember(Value = "UserData")]
        userData = 27,

        [EnumMember(Value = "UserDataReply")]
        userDataReply = 28,

        [EnumMember(Value = "ExplorerWindowOpened")]
        explorerWindowOpened = 29,

        [EnumMember(Value = "TestCredentials")]
        testCredentials = 30,

        [EnumMember(Value = "TestCredentialsReply")]
        testCredentialsReply = 31,

        [EnumMember(Value = "TestDomainAndHealth")]
        testDomainAndHealth = 32,

        [EnumMember(Value = "TestDomainAndHealthReply")]
        testDomainAndHealthReply = 33,

        [EnumMember(Value = "TestFullDirs")]
        testFullDirs = 34,

        [EnumMember(Value = "TestFullDirsReply")]
        testFullDirsReply = 35,

        [EnumMember(Value = "StartingUp")]
        startingUp = 36,

        [EnumMember(Value = "ForcePolling")]
        forcePolling = 37,

        [EnumMember(Value = "TestDownloadUpload")]
        testDownloadUpload = 38,

        [EnumMember(Value = "TestDownloadUploadReply")]
        testDownloadUploadReply = 39,

        [EnumMember(Value = "CancelRunningTests")]
        cancelRunningTests = 40,

        [EnumMember(Value = "CancelRunningTestsReply")]
        cancelRunningTestsReply = 41,

        [EnumMember(Value = "ReSyncDirectoryPermissions")]
        reSyncDirectoryPermissions = 42,

        [EnumMember(Value = "ReSyncDirectoryPermissionsReply")]
        reSyncDirectoryPermissionsReply = 43,

        [EnumMember(Value = "TestWorkingDirPermission")]
        testWorkingDirPermission = 44,

        [EnumMember(Value = "TestWorkingDirPermissionReply")]
        testWorkingDirPermissionReply = 45,

        [EnumMember(Value = "FolderIndexingStarted")]
        FolderIndexingStarted = 46,

        [EnumMember(Value = "HistoryChanged")]
        HISTORY_CHANGED = 47,

        [EnumMember(Value = "ServicePipeConnected")]
        App_ServicePipeConnected = 48,

        // Names the service (015), the agent (010) and the environment testers (020) use for the
        // messages above: one value per message, so a request reaches its handler.
        ProcessFolder = indexing,
        /// <summary>
        /// ProcessFolder, ADD_DIRECTORIES and SYNC_FOLDER all equal indexing (0), so a switch can
        /// name only one of the four; a second case label with the same value is a compile error.
        /// </summary>
        ADD_DIRECTORIES = indexing,
        SYNC_FOLDER = indexing,
        FileProcessStarted = syncing,
        SYNCING_FILE = syncing,
        DoTestFolders = testDirs,
        FoldersReportRequest = testDirs,
        DoTestFoldersResult = testDirsReply,
        FoldersReportReply = testDirsReply,
        DoTestService = testService,
        /// <summary>
        /// ReplyLogin equals login (11), the same number as the request kind, not loginReply (13).
        /// </summary>
        ReplyLogin = login,
        Logout = logOut,
        ReplyLogout = logOutReply,
        CloseApp = shutDown,
        SYNC_DONE = syncCompleted,
        AddFileConfirmation = fileConnected,
        RemoveFileConfirmation = fileDisconnected,
        /// <summary>
        /// FolderIndexingCompleted and ListenOnDir both equal idle (19), so a receiver cannot tell
        /// which name the sender used.
        /// </summary>
        FolderIndexingCompleted = idle,
        ListenOnDir = idle,
        GetManagedFiles = managedFilesList,
        ReplyManagedFiles = managedFilesListReply,
        AddFiles = fileAddedLocally,
        RemoveFiles = fileRemovedLocally,
        FILES_REMOVED = fileDisconnectedFromServer,
        FILES_ADDED = fileConnectedFromServer,
        GetUserData = userData,
        ReplyUserData = userDataReply,
        DoTestCredentials = testCredentials,
        LoginRequest = testCredentials,
        /// <summary>
        /// DoTestCredentialsResult and the LoginReply alias right after it both equal
        /// testCredentialsReply, 31.
        /// </summary>
        DoTestCredentialsResult = testCredentialsReply,
        // Own wire names: "LoginReply" and "TestDownloadUploadReply" are already taken above.
        [EnumMember(Value = "CredentialsTestReply")]
        LoginReply = testCredentialsReply,
        DoTestDomainAndHealth = testDomainAndHealth,
        DomainStatusRequest = testDomainAndHealth,
        DoTestDomainAndHealthResult = testDomainAndHealthReply,
        DomainStatusReply = testDomainAndHealthReply,
        DoFullTestFolders = testFullDirs,
        FoldersFullReportRequest = testFullDirs,
        DoFullTestFoldersResult = testFullDirsReply,
        FoldersFullReportReply = testFullDirsReply,
        ServiceStarting = startingUp,
        /// <summary>
        /// SETTINGS_CHANGED, FOLDER_SETTING_CHANGED and UPDATE_V2_FLOW all equal forcePolling (37)
        /// and arrive as the same value.
        /// </summary>
        SETTINGS_CHANGED = forcePolling,
        FOLDER_SETTING_CHANGED = forcePolling,
        UPDATE_V2_FLOW = forcePolling,
        TestUploadDownload = testDownloadUpload,
        TestDownloadUploadRequest = testDownloadUpload,
        TestUploadDownloadReply = testDownloadUploadReply,
        /// <summary>
        /// TestDownloadUploadReply differs from testDownloadUploadReply only in letter case; both
        /// are 39, but they carry different EnumMember strings.
        /// </summary>
        [EnumMember(Value = "DownloadUploadTestReply")]
        TestDownloadUploadReply = testDownloadUploadReply,
        CancelTests = cancelRunningTests,
        ResyncDirectoryPermissions = reSyncDirectoryPermissions,
        ReSyncDirectoryPermissionResult = reSyncDirectoryPermissionsReply,
        WorkingDirPermission = testWorkingDirPermission,
        WorkingDirectoryPermissionRequest = testWorkingDirPermission,
        WorkingDirPermissionReply = testWorkingDirPermissionReply,
        WorkingDirectoryPermissionReply = testWorkingDirPermissionReply,
        /// <summary>
        /// NEW_FILES_PROCESS equals FolderIndexingStarted (46); HISTORY_CHANGED (47) and
        /// App_ServicePipeConnected (48) have no alias.
        /// </summary>
        NEW_FILES_PROCESS = FolderIndexingStarted,
    }
}
