/*
 * Handles a server command that brings the installed application to a version named in JSON
 * arguments, then runs that version's installer silently. OnDoTask parses the details and compares
 * versions. If they differ, it calls GetLocalTargetFile to reuse, copy or download the installer
 * into the versions download folder. GetLocalTargetFile reports its errors through a shared
 * MultiParamResultHttp, which OnDoTask folds into its own result when no path comes back.
 */
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils;
using WELRAREX.CommandsLogic;
using System;
using System.IO;
using System.Net;

namespace UpdaterBL.Commands
{
	public class UpgradeVersion : CommandsBase
	{
		/// <summary>
		/// 1200000 milliseconds is twenty minutes, which leaves room for up to ten download
		/// attempts plus the installation itself.
		/// </summary>
		public override int TimeoutMilli { get; set; } = 1200000;

		protected override MultiParamResult OnDoTask(string args)
		{
			LogHelper.Info("Getting version args");
			MultiParamResult result = MultiParamResult.Create(false);
			UpgradeVersionDetails upgradeVersionDetails = null;
			try
			{
				// The arguments are HTML-decoded before JSON parsing. A parse failure is only
				// logged, so details stay null and the result below returns with Success false.
				upgradeVersionDetails = JsonUtils.Deserialize<UpgradeVersionDetails>(System.Net.WebUtility.HtmlDecode(args));
			}
			catch (Exception ex)
			{
				ex.LogExceptionError("Error parsing details for UpgradeVersionDetails");
			}
			if (upgradeVersionDetails == null)
			{
				return result;
			}

			LogHelper.Info("Our version " + this.AppContext.Version + ", version from server " + upgradeVersionDetails.version);

			Version version = new Version(this.AppContext.Version);
			Version upgradeVersion = new Version(upgradeVersionDetails.version);

			// Only an exact match skips the work, so a lower server version is installed too.
			// System.Version treats "2.1" and "2.1.0" as different, so that pair would still run
			// the installer.
			if (version.CompareTo(upgradeVersion) == 0)
			{
				LogHelper.Info("Versions are same. Do nothing.");
				result.Success = true;
				return result;
			}

			LogHelper.Info("Need to upgrade to " + upgradeVersionDetails.version + " version");

			MultiParamResultHttp multiParamResult = new MultiParamResultHttp();
			string targetFile = GetLocalTargetFile(upgradeVersionDetails, multiParamResult);
			// A null or blank path means failure. The copy or download error text is then in
			// multiParamResult's Data or ErrorMsgHttp.
			if (targetFile.IsNullOrWhiteSpace())
			{
				result.Data = multiParamResult.Data + " " + multiParamResult.ErrorMsgHttp;
				LogHelper.Error("Error Getting file done. " + targetFile + " " + result.Data);
				return result;
			}

			LogHelper.Info("Start the installation from " + targetFile);

			// A non-zero exit code from the installer counts as failure, and the code is put in
			// the result text.
			int code = ProcessUtils.RunProcessAndGetExitCode(targetFile, "/S", false, true);

			if (code != 0)
			{
				result.Data = string.Format("Failed to create process of installation. code={0}, file={1}", code, targetFile);
				LogHelper.Error(result.Data);
				return result;
			}

			LogHelper.Info("Done upgrading, ok.");

			result.Success = true;
			return result;
		}

		private string GetLocalTargetFile(UpgradeVersionDetails upgradeVersionDetails, MultiParamResultHttp multiParamResult)
		{
			multiParamResult.Success = true;

			Directory.CreateDirectory(this.AppContext.VersionsDownloadPath);
			// The name carries the version, so "3.2.1" maps to talvezo_ver_3.2.1.exe, and a later
			// run for the same version can reuse that file.
			string targetFullPath = Path.Combine(this.AppContext.VersionsDownloadPath, "talvezo_ver_" + upgradeVersionDetails.version + ".exe");

			bool exists = File.Exists(targetFullPath);

			bool sizeOk = true;
			if (exists)
			{
				long fileSize = FilesUtils.GetFileSize(targetFullPath);
				// A cached file of 1,000,000 bytes or less is taken as incomplete. It is deleted
				// below and fetched again.
				sizeOk = fileSize > 1000000;
				LogHelper.Info(string.Format("File {0} already exists size={1}", targetFullPath, fileSize));
			}

			if (exists && sizeOk)
			{
				LogHelper.Info("File " + targetFullPath + " already exists. Not downloading/copying.");
				return targetFullPath;
			}

			if (exists)
			{
				FilesUtils.SafeDeleteFile(targetFullPath);
			}

			// A file_path in network format is copied rather than downloaded, with no retries. A
			// failed copy sets Data and returns null.
			if (!upgradeVersionDetails.file_path.IsNullOrWhiteSpace() && NetUtils.IsPathInNetworkFormat(upgradeVersionDetails.file_path))
			{
				LogHelper.Info("Copying local file for upgrade from " + upgradeVersionDetails.file_path + " to " + targetFullPath);
				bool ok = ProcessUtils.CopyFile(upgradeVersionDetails.file_path, targetFullPath);
				if (!ok)
				{
					multiParamResult.Success = false;
					multiParamResult.Data = ("Error copy file from " + upgradeVersionDetails.file_path + " to " + targetFullPath);
				}
				return ok ? targetFullPath : null;
			}

			// idx is only used in log lines. It advances in finally, so each attempt gets the next
			// number whether it succeeds or fails.
			int idx = 1;
			bool doRetry = true;
			bool downloaded = Retry.DoWithRetry(() =>
			{
				try
				{
					LogHelper.Info(string.Format("Try to download attempt={0} from file={1}, file_path={2} to {3}", idx, upgradeVersionDetails.file, upgradeVersionDetails.file_path, targetFullPath));

					using (WebClient client = new WebClient())
					{

						Uri downUri;
						// A non-network file_path is used as an absolute URI. Otherwise file is
						// resolved against Host under Uri rules, so a Host without a trailing
						// slash loses its last path segment.
						if (!upgradeVersionDetails.file_path.IsNullOrWhiteSpace())
						{
							downUri = new Uri(upgradeVersionDetails.file_path);
						}
						else
						{
							downUri = new Uri(new Uri(this.AppContext.Urls.Host), upgradeVersionDetails.file);
						}						
						LogHelper.Info(("Downloading from " + downUri.AbsoluteUri));

						// This removes any partial file left by an earlier failed attempt before
						// writing again.
						FilesUtils.SafeDeleteFile(targetFullPath);
						client.DownloadFile(downUri, targetFullPath);
						// A downloaded file has no execute bit on Unix, where the installer could not be started without it.
						if (Environment.OSVersion.Platform == PlatformID.Unix) Mono.Unix.Native.Syscall.chmod(targetFullPath, Mono.Unix.Native.NativeConvert.FromOctalPermissionString("0755"));
						LogHelper.Info(string.Format("Download finished, file is at {0}, size={1}", targetFullPath, FilesUtils.GetFileSize(targetFullPath)));
					}

					return true;
				}
				catch (WebException ex)
				{
					// A 404 or 403 clears doRetry, which the predicate passed to DoWithRetry
					// returns.
					doRetry = !ex.IsResponseCode([HttpStatusCode.NotFound, HttpStatusCode.Forbidden]);
					multiParamResult.Success = false;
					multiParamResult.ErrorMsgHttp = ex.LogExceptionError("WebException error=" + upgradeVersionDetails.file + ", target=" + targetFullPath);
				}
				catch (Exception ex)
				{
					multiParamResult.Success = false;
					multiParamResult.Data = ex.LogExceptionError("Error downloading source=" + upgradeVersionDetails.file + ", target=" + targetFullPath);
				}
				finally
				{
					idx++;
				}
				return false;
			},
			DateUtils.Seconds30, 10,
			(i) => doRetry);

			// A null path tells OnDoTask to report the download errors gathered in
			// multiParamResult.
			return downloaded ? targetFullPath : null;
		}
	}
}
