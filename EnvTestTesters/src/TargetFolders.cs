/*
 * Asks the service for a report of its target folders and fails if any of them is offline. Empty
 * reports are polled again through ShouldClosePipe until folders appear or ten replies have come
 * in.
 */
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils;
using Talvezo.DotNet.WinUtils.Pipes;
using SyncInterfaces.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EnvTest.Testers
{
	public class TargetFolders : ServiceTestBase
    {
		public TargetFolders()
		{
			Name = TestConstants.SYNC_FOLDERS_TEST;
			Description = "Check if target folders are available for read/write access";
			DisplayName = "Sync Folders access validation";
		}

		protected override NotifyMessageType SendNotifyMessage => NotifyMessageType.FoldersReportRequest;
		protected override NotifyMessageType ReplyNotifyMessage => NotifyMessageType.FoldersReportReply;

		protected override EnvTestResult AfterGotData()
		{
			var baseResult = base.AfterGotData();
			if (!baseResult.Success)
			{
				return baseResult;
			}

			StringBuilder sb = new StringBuilder(100);
			try
			{
				var res = JsonUtils.Deserialize<List<FolderSettings>>(_result.Data);
				var bad = res.Where(b => b.Status == FolderSettings.FolderStatus.Offline).ToList();
				if (bad.Count == 0)
				{
					return EnvTestResult.NewSuccessResult($"{res.Count} folders are online", _result.Data);
				}


				foreach (var folder in bad)
				{
					// Each offline path is written as the path followed by a comma and a line
					// break. With two offline folders, the message is two such lines.
					sb.AppendLine(folder.FolderPath + ",");
				}

			}
			catch (Exception ex)
			{
				// A parse failure replaces any partial list with the exception message.
				sb.Clear();
				sb.Append(ex.Message);
			}

			return EnvTestResult.NewFailResult(sb.ToString(), _result.Data);
		}

		/// <summary>
		/// This counts the replies received by this instance. It is not reset between runs.
		/// </summary>
		private int _retryCounts;
		protected override bool ShouldClosePipe(NotifyMessage nm)
		{
			if (_ended)
			{
				return true;
			}

			_retryCounts++;
			// A reply with content ends polling at once. Otherwise the tenth reply ends it. For
			// example, "[]" three times and then a list closes the pipe on the fourth reply.
			return (!string.IsNullOrWhiteSpace(nm.Data) && nm.Data != "[]") || _retryCounts >= 10;
		}
	}
}
