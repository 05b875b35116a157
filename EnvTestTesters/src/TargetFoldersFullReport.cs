/*
 * Asks the service for a recursive folder access report and passes ExtraParamToSend along with the
 * request. Judging the reply is left to ServiceTestBase. The run is given thirty minutes.
 */
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils;
using Talvezo.DotNet.WinUtils.Pipes;
using SyncInterfaces.Models;

namespace EnvTest.Testers
{
	public class TargetFoldersFullReport : ServiceTestBase
    {
		public override int TimeoutMilli => DateUtils.MillisecondsIn30Minutes;
		public TargetFoldersFullReport()
		{
			Name = TestConstants.SYNC_FOLDERS_FULL_REPORT_TEST;
			Description = "Check recursively for all target if available for read/write access";
			DisplayName = "Sync Folders full access validation";
		}

		protected override NotifyMessageType SendNotifyMessage => NotifyMessageType.FoldersFullReportRequest;
		protected override NotifyMessageType ReplyNotifyMessage => NotifyMessageType.FoldersFullReportReply;

		protected override string GetExtra()
		{
			// The caller sets ExtraParamToSend before the run. Its JSON becomes the request's
			// extra payload.
			return JsonUtils.Serialize(ExtraParamToSend, true);
		}
	}
}
