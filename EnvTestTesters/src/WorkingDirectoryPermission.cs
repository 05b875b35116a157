/*
 * Asks the service to check write permission on the working directories and judges the folder list
 * it returns. A folder or subfolder with any error text fails the test. The failure message lists
 * each error with its path as JSON.
 */
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Json;
using SyncInterfaces.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EnvTest.Testers
{
	public class WorkingDirectoryPermission : ServiceTestBase
	{
		public WorkingDirectoryPermission()
		{
			Name = TestConstants.WORKING_DIR_PERMISSION_TEST;
			Description = "Check if a user has permission to a working directory";
			DisplayName = "Working Directory Permission Test";
		}

		protected override NotifyMessageType SendNotifyMessage => NotifyMessageType.WorkingDirectoryPermissionRequest;
		protected override NotifyMessageType ReplyNotifyMessage => NotifyMessageType.WorkingDirectoryPermissionReply;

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
				// Only LastError is checked here, not Status. A blank or whitespace error means
				// the folder passed.
				var bad = res.Where(b => !b.LastError.IsNullOrWhiteSpace()).ToList();
				if (bad.Count > 0)
				{
					// For example, 2 bad out of 5 gives "2 folders/subfolders does not have write
					// permissions. Info=" followed by the JSON pairs of err and folder.
					return EnvTestResult.NewFailResult($"{bad.Count} folders/subfolders does not have write permissions. Info={JsonUtils.Serialize(bad.Select(k => new { err = k.LastError, folder = k.FolderPath }).ToList(), true)}", _result.Data);
				}

				return EnvTestResult.NewSuccessResult($"{res.Count} folders/subfolders tested OK.", _result.Data);
			}
			catch (Exception ex)
			{
				// A reply that cannot be parsed reports only the exception text, and the raw Data
				// is kept as RawData.
				sb.Clear();
				sb.Append(ex.Message);
			}

			return EnvTestResult.NewFailResult(sb.ToString(), _result.Data);
		}
	}

}
