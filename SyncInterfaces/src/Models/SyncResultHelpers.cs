/*
 * Maps sync results to user-facing messages. Results without a case here, such as Success, fall
 * back to their enum name as text.
 */
namespace SyncInterfaces.Models
{
    public static class SyncResultHelpers
    {
        public static string ToHelpString(this SyncResult syncResult)
        {
            switch (syncResult)
            {
                case SyncResult.NoPermission:
                    return "No permission to sync the file";
                case SyncResult.FileNotFound:
                    return "File not found";
                case SyncResult.DirectoryNotFound:
                    return "Directory not found";
                case SyncResult.Locked:
                    return "File is locked";
                case SyncResult.Fail:
                    return "Undefined error";
                case SyncResult.WrongPassword:
                    return "Wrong password provided";
            }
            // Concatenating with an empty string gives the enum member's name, or its number for a
            // value outside the enum.
            return syncResult + "";
        }
    }
}
