using System.Drawing;

namespace FileSyncAgent.Properties
{
    /// <summary>
    /// The strings and icons the agent's forms show (its Resources.resx is not in the first commit).
    /// The icons are plain coloured squares made in code, standing in for the product's artwork.
    /// </summary>
    internal static class Resources
    {
        internal static string TalveZo => "TalveZo";

        // tray tooltips
        internal static string Initializing => "Initializing...";
        internal static string Connecting => "Connecting to the sync service...";
        internal static string SyncIdle => "Sync is idle";
        internal static string StartingUp => "Sync service is starting up...";
        internal static string Indexing => "Indexing {0}";
        internal static string UploadingSingleFile => "Uploading {0}";

        // menu
        internal static string ConfirmResetDatabase => "Delete the local database? The service is stopped, the database deleted and the service started again.";

        // folders screen
        internal static string LoadingFoldersFromServer => "Loading folders from the server...";
        internal static string ErrorLoadingFoldersFromServer => "Error loading the folders from the server: {0}";
        internal static string SavingFoldersToServer => "Saving folders to the server...";
        internal static string SaveFoldersSuccess => "Folders saved to the server.";
        internal static string ErrorSaveFolderToServer => "Error saving the folders to the server: {0}";
        internal static string FixValidationErrors => "Please fix the errors in the folders list first.";
        internal static string GridSaveError => "The folders list could not be read.";
        internal static string FoldersEmpty => "Please enter at least one folder.";
        internal static string DeleteFolderConfirm => "Remove this folder from the list?";
        internal static string FolderCanNotBeEmpty => "The folder can not be empty.";
        internal static string FolderMustBeUNCPath => "The folder must be a UNC path (\\\\computer\\share_name).";
        internal static string FolderAlreadyExists => "The folder {0} is already in the list.";
        internal static string FolderIncludedInFolder => "The folder {0} is inside the folder {1}.";
        internal static string FolderNotChecked => "Not checked yet";
        internal static string FolderOK => "The service can reach this folder.";
        internal static string FolderNotAccessible => "The service can not reach this folder.{0}";
        internal static string FoldersHaveErrors => "Some folders can not be reached by the service.";
        internal static string FoldersNoErrors => "All folders can be reached by the service.";
        internal static string RestartingService => "Restarting the sync service...";
        internal static string RunningTest => "Running test: {0}...";
        internal static string ServiceNotRunning => "The sync service is not running.";
        internal static string UnknownTestError => "The test failed with an unknown error.";
        internal static string TestResultOK => "Test completed.";
        internal static string LongTimeDirectoryOperation => "Checking every folder and its subfolders can take a long time. Continue?";

        internal static Icon HippoBrown { get; } = Placeholder(Color.SaddleBrown);
        internal static Icon HippoSync { get; } = Placeholder(Color.SeaGreen);
        internal static Icon HippoSyncError { get; } = Placeholder(Color.Firebrick);

        private static Icon Placeholder(Color color)
        {
            var bitmap = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(color);
            }
            return Icon.FromHandle(bitmap.GetHicon());
        }
    }
}
