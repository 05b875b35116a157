/*
 * Asks the sync service to resync directory permissions and waits for its result message. The full
 * pipe exchange is handled by ServiceTestBase.
 */
using Talvezo.DotNet.Utils.Date;
using SyncInterfaces.Models;

namespace EnvTest.Testers
{
    public class ResyncDirectoryPermissions : ServiceTestBase
    {
        /// <summary>
        /// The getter ignores any value set through the base setter and always reports thirty
        /// minutes.
        /// </summary>
        public override int TimeoutMilli => DateUtils.MillisecondsIn30Minutes;
        public ResyncDirectoryPermissions()
		{
			Name = TestConstants.RE_SYNC_DIRECTORY_PERMISSIONS_TEST;
			Description = "Try to resync directory permissions";
			DisplayName = "ReSync permissions";
        }

		protected override NotifyMessageType SendNotifyMessage => NotifyMessageType.ResyncDirectoryPermissions;
		protected override NotifyMessageType ReplyNotifyMessage => NotifyMessageType.ReSyncDirectoryPermissionResult;
	}
}
