/*
 * Runs the download/upload check by asking the sync service over its pipe and judging the list of
 * test files it returns. The request, reply and base checks come from ServiceTestBase. Only a
 * successful reply is parsed here.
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
using Talvezo.DotNet.Utils.Extensions;

namespace EnvTest.Testers
{
    public class DownloadUpload : ServiceTestBase
    {
        /// <summary>
        /// The round trip can take longer than the default one minute, so both the pipe wait and
        /// the outer timeout get three minutes.
        /// </summary>
        public override int TimeoutMilli { get; set; } = DateUtils.MillisecondsIn3Minutes;

        public DownloadUpload()
        {
            Name = TestConstants.DOWNLOAD_UPLOAD_TEST;
            Description = "Check if files can be download/uploaded";
            DisplayName = "Download/Upload test";
        }

        protected override NotifyMessageType SendNotifyMessage => NotifyMessageType.TestDownloadUploadRequest;
        protected override NotifyMessageType ReplyNotifyMessage => NotifyMessageType.TestDownloadUploadReply;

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
				var res = JsonUtils.Deserialize<List<DownloadTestFile>>(_result.Data);
				// A file counts as a failed download when it has no local path or its checksum did
				// not match. Failed uploads are counted separately. Any entry in either list fails
				// the test.
				var badDownload = res.Where(b => b.local_file.IsNullOrWhiteSpace() || !b.valid_md5).ToList();
				var badUpload = res.Where(b => !b.valid_upload).ToList();
				if (badDownload.Count == 0 && badUpload.Count == 0)
				{
					return EnvTestResult.NewSuccessResult($"{res.Count} files tested OK", _result.Data);
				}


				// On failure the whole raw reply becomes the message. For example, three files
				// with one checksum mismatch give a fail result whose Info is the full JSON.
				sb.Append(_result.Data);
			}
			catch (Exception ex)
			{
				// A reply that cannot be parsed reports the exception text instead of any partial
				// message.
				sb.Clear();
				sb.Append(ex.Message);
			}

			return EnvTestResult.NewFailResult(sb.ToString(), _result.Data);
		}
	}

}
