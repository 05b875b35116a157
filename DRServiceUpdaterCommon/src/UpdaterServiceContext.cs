/*
 * Supplies updater-specific values (display name, executable file name, lock name) to the
 * inherited service context, and passes initialization to the inherited CommonInit unchanged.
 */
namespace DRServiceUpdaterCommon
{
    public class UpdaterServiceContext : VelnoFen.ServiceContext
    {

        public override string ApplicationName
        {
            get
            {
                return "Talvezo Updater";
            }
        }
        public string FileAgentUIExe
        {
            get
            {
                return @"FileSyncAgent.exe";
            }
        }
        public override string AppLockMutex
        {
            get
            {
                // The Local\ prefix scopes a Windows named kernel object to the current user
                // session rather than machine-wide.
                return @"Local\{3EF14C09-6DE6-42FF-80C8-FE7B9623D89C}";
            }
        }
        public override bool Init(SyncInterfaces.Models.ConfigSettings configSettings)
        {
            return CommonInit(configSettings);
        }
    }
}
