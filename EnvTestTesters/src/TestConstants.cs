/*
 * These are the names the testers assign to Name. TestManager matches entries of TestsToRun
 * against them without regard to case, so these strings are the public names a caller uses to
 * select tests.
 */
namespace EnvTest.Testers
{
	public static class TestConstants
	{
		public const string SERVICE_HEALTH_TEST = "Service Health";
		public const string CREDENTIALS_TEST = "Credentials";
		public const string SYNC_FOLDERS_TEST = "Sync Folders";
		public const string SERVER_HEALTH_TEST = "Server Health";
		public const string LastUploadFileTest = "Last Upload File";
		public const string LAST_SERVER_UPDATE_TEST = "Last Server Update";

		public const string SYNC_FOLDERS_FULL_REPORT_TEST = "Sync Folders Full Report";
		public const string RE_SYNC_DIRECTORY_PERMISSIONS_TEST = "ReSync Directory Permissions";
		public const string DOWNLOAD_UPLOAD_TEST = "Download/Upload Test";
		public const string WORKING_DIR_PERMISSION_TEST = "Working directory permission test";

	}
}
