/*
 * Reads and writes the log level in a log4net XML config, syncs watched-folder settings with a
 * server, and bundles diagnostic logs into a zip. Server reads and writes run inside
 * Retry.DoWithRetry with a DateUtils.Seconds10 delay argument and a caller-given retry count.
 * Folder reads parse the server's JSON into ServerDirectory entries, upgrade old-format entries,
 * and map them to FolderSettings through AutoMapper's static Mapper, which must be configured
 * first. When the server returns no usable entries, the code falls back to a local XML file, then
 * decodes and normalizes every folder path.
 */
using AutoMapper;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Compression;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.RestSharp;
using Talvezo.DotNet.WinUtils;
using Newtonsoft.Json;
using RestSharp;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace ServiceUtils {
public static class ServiceUtils {

	public static string DEBUG_STATE = "DEBUG";
	public static string INFO_STATE = "INFO";

	/// <summary>
	/// Returns "" when the level element is absent and null when loading fails; a level element
	/// without a value attribute also throws here and ends as null.
	/// </summary>
	public static String GetDebugFileState(string file) {
		try {
			XmlDocument doc = new XmlDocument();
			doc.Load(file);

			XmlElement elem = (XmlElement)doc.SelectSingleNode("configuration/log4net/root/level");
			if (elem == null) {
				return "";
			}

			return elem.Attributes["value"].Value;
		} catch (Exception ex) {
			ex.LogExceptionError("Error GetDebugFileState");
		}
		return null;
	}

	/// <summary>
	/// If the level element is missing, the file is saved unchanged; unlike the getter, errors are
	/// logged and then rethrown.
	/// </summary>
	public static void SetDebugFileState(String file, String state) {
		try {
			XmlDocument doc = new XmlDocument();
			doc.Load(file);

			XmlElement elem = (XmlElement)doc.SelectSingleNode("configuration/log4net/root/level");

			elem?.SetAttribute("value", state);

			doc.Save(file);
		} catch (Exception ex) {
			ex.LogExceptionError("Error SetDebugFileState");
			throw;
		}
	}

	/// <summary>
	/// Returns null when the file does not exist; otherwise the lambda returns true only after a
	/// complete deserialization, so a read or parse failure counts as a failed attempt.
	/// </summary>
	public static List<FolderSettings> LoadLegacyFolders(string file) {
		LogHelper.Info("LoadLegacyFolders: Reading config file " + file);
		if (!File.Exists(file)) {
			return null;
		}
		List<FolderSettings> folders = null;

		Retry.DoWithRetry(() => {
			using (var sr = new StreamReader(file)) {
				XmlSerializer serializer = new XmlSerializer(typeof(List<FolderSettings>));
				folders = (List<FolderSettings>)serializer.Deserialize(sr);
				return true;
			}
		}, DateUtils.Seconds10, 10);
		return folders;
	}
	/// <summary>
	/// One entry with a blank version marks the whole list as old, so every entry, including
	/// versioned ones, gets class_version and subfolders=true.
	/// </summary>
	public static void TryFixOldFormat(List<ServerDirectory> folders) {
		if (folders.Any(f => f.version.IsNullOrWhiteSpace())) {
			LogHelper.Info("Old format detected. Setting all subfolders=true");
			folders.ForEach(f =>
			{
				f.version = ServerDirectory.class_version;
				f.subfolders = true;
			});
		}
	}

	public static bool UpdateRootSyncPathsStatusesInServer(int retries, IAppContext context, string serializedFolders) {
		return ServiceUtils.UpdateRootSyncPathsInServerGeneric(retries, context,context.Urls.UpdateDirectoriesStatuses, serializedFolders);
	}

	/// <summary>
	/// Shared PUT for both update methods, with the serialized JSON as the request body. An attempt
	/// succeeds only on HttpIsNonEmptySuccess; exceptions are logged as warnings and return false,
	/// so the retry loop tries again.
	/// </summary>
	private static bool UpdateRootSyncPathsInServerGeneric(int retries, IAppContext context,string url, string serializedFolders) {
		return Retry.DoWithRetry(() => {
			try {
				LogHelper.Debug("Saving Directories to server. " + serializedFolders);
				RestRequestEx request = new RestRequestEx(url, Method.PUT, context.RequestSettings) ;
				request.AddParameter(GeneralUtils.APPLICATION_JSON, serializedFolders, ParameterType.RequestBody);
				IRestResponse res = context.RestClient.Execute(request);
				bool ok = res.HttpIsNonEmptySuccess();
				if (!ok) {
					LogHelper.Error("Error UpdateRootSyncPathsInServerGeneric " + res.GetFullError());
				} else {
					LogHelper.Debug("Directory server update success.");
				}
				return ok;
			} catch (Exception ex) {
				ex.LogExceptionWarn("UpdateRootSyncPathsInServerGeneric");
			}
			return false;
		}, DateUtils.Seconds10, retries);
	}

	public static bool UpdateRootSyncPathsInServer(int retries, IAppContext context, List<FolderSettings> folderSettings) {
		return ServiceUtils.UpdateRootSyncPathsInServerGeneric(retries , context, context.Urls.PutSyncDirectories, FolderSettings.ToServerFolderMappingsSerialized(folderSettings));
	}

	public static List<FolderSettings> ReadServerWatchFoldersOrGetLegacy(int retries, IAppContext context) {
		List<FolderSettings> folders = new List<FolderSettings>();

		Retry.DoWithRetry(() => {
			try {
				LogHelper.Info("LoadDirectoriesFromServer -> call api");
				IRestResponse result = context.RestClient.Execute(new RestRequestEx(context.Urls.GetSyncDirectories, Method.GET, context.RequestSettings));
				if (!result.HttpIsNonEmptySuccess()) {
					LogHelper.Error("Error LoadDirectoriesFromServer code=" + result.StatusCode);
					return false;
				}

				List<ServerDirectory> directories = new List<ServerDirectory>();
				// Indexing a missing key on the parsed object yields null, so the ?? operators
				// below fill in defaults for absent fields.
				dynamic dynamicValue = Newtonsoft.Json.JsonConvert.DeserializeObject(result.Content);
				if (dynamicValue != null) {
					foreach (var d in dynamicValue) {
						// Each entry has its own try, so a malformed entry is logged and skipped
						// without dropping the rest of the response.
						try {
							ServerDirectory fi = new ServerDirectory {
								id = d["id"] ?? 0,
								exclude = d["exclude"] ?? "",
								include = d["include"] ?? "",
								devId = d["devId"] ?? "",
								path = d["path"] ?? "",
								subfolders = d["subfolders"] ?? true,
								autosync = d["autosync"] ?? false,
								nodeId = d["nodeId"] ?? "",
								version = d["version"] ?? "",
								status = d["status"] ?? default(FolderSettings.FolderStatus)
							};

							if ( fi.path.IsNullOrWhiteSpace() ) {
								LogHelper.Info("Invalid empty path from server");
							} else {
								directories.Add(fi);
							}
						} catch (Exception e) {
							e.LogExceptionError("Dynamic serialize error");
						}
					}
				}
				LogHelper.Info("LoadDirectoriesFromServer -> result " + result.Content);

				// Entries with blank paths were dropped above, so a response that has only such
				// entries also falls back to the local file.
				if (directories.Count == 0) {
					// try to read legacy
					folders = LoadLegacyFolders(context.FolderSettings);
				} else {
					TryFixOldFormat(directories);
					folders.AddRange(Mapper.Map<List<ServerDirectory>, List<FolderSettings>>(directories));
				}
				// The legacy loader can return null, hence the null-conditional call.
				folders?.ForEach((l) => {
					try {
						// Decoding comes before expansion, so "%ProgramData%\a &amp; b" becomes
						// "%ProgramData%\a & b" and then the expanded, normalized path.
						l.FolderPath = WebUtility.HtmlDecode(l.FolderPath);
						l.FolderPath = DirectoryUtils.NormalizePath(Environment.ExpandEnvironmentVariables(l.FolderPath));
					} catch (Exception e) {
						e.LogExceptionWarn("ReadServerWatchFoldersOrGetLegacy->NormalizePath " + l.FolderPath);
					}
				});
				// Success ends the retries even when the result came from the legacy file or is
				// empty.
				return true;
			} catch (Exception ex) {
				ex.LogExceptionError("Error reading the folder settings/getting data from server.");
			}
			return false;
		}, DateUtils.Seconds10, retries);

		return folders;
	}

	/// <summary>
	/// Runs dxdiag and the event-log export in parallel, waits for both, then zips the logs
	/// folder's files and an optional payload zip. It returns the path of the new zip.
	/// </summary>
	public static async Task<string> ZipFilesAndReturnFile(IAppContext appContext) {
		var logsDir = appContext.LogPath;
		var targetDir = appContext.ZippedLogPath;
		var payloadDir = appContext.PayloadDir;
		// Creating both folders up front gives the tools a place to write output and keeps
		// GetFiles from failing.
		Directory.CreateDirectory(logsDir);
		Directory.CreateDirectory(targetDir);

		var dxTask = Task.Run(() => {
			try {
				ProcessUtils.RunProcess("dxdiag.exe", "/dontskip /whql:off /t \"" + Path.Combine(logsDir, "dxdiag.log") + "\"", false, true, appContext.WorkingDir);
			} catch (Exception ex) {
				ex.LogExceptionWarn("Failed to run DxDiag.exe");
			}
		});

		//https://docs.microsoft.com/en-us/windows/desktop/wes/queryschema-element
		var eventLogTask = Task.Run(() => {
			try {
				// The window runs from midnight seven UTC days ago to midnight tomorrow; for UTC
				// day D, that is D-7 00:00 to D+1 00:00.
				var endDate = DateUtils.UtcToday().AddDays(1).ToString("yyyy-MM-ddT00:00:00");
				var startDate = DateUtils.UtcToday().AddDays(-7).ToString("yyyy-MM-ddT00:00:00");

				// Keeps only Level 1, 2 and 3 events, which are Critical, Error and Warning, and
				// /ow:true overwrites an earlier export.
				var actionTemplate = "export-log \"{0}\" /q:\"*[System[TimeCreated[@SystemTime>='{1}' and @SystemTime<='{2}']] and System[(Level=1 or Level=2 or Level=3)]]\" /ow:true \"{3}\"";
				ProcessUtils.RunProcess("wevtutil.exe", string.Format(actionTemplate, "System", startDate, endDate, Path.Combine(appContext.LogPath, "eventlog_system.evtx")), false, true, appContext.WorkingDir);
				ProcessUtils.RunProcess("wevtutil.exe", string.Format(actionTemplate, "Application", startDate, endDate, Path.Combine(appContext.LogPath, "eventlog_application.evtx")), false, true, appContext.WorkingDir);
			} catch (Exception ex) {
				ex.LogExceptionWarn("Failed to run wevtutil.exe");
			}
		});
		await Task.WhenAll(dxTask, eventLogTask);

		// The file name is DeviceType(Version)_timestamp.zip, with the timestamp built from the
		// current UTC time.
		var targetZip = Path.Combine(targetDir, appContext.DeviceType + "(" + appContext.Version + ")_" + DateUtils.ToFileNameFriendlyNoMilliseconds(DateTime.UtcNow) + ".zip");
		var files = Directory.GetFiles(logsDir, "*.log*").ToList();
		// A three-letter extension in a GetFiles pattern also matches longer extensions, so this
		// picks up the .evtx exports.
		files.AddRange(Directory.GetFiles(logsDir, "*.evt"));

		// Any payload error is swallowed, so the main log zip is still produced without
		// payloads.zip.
		if (Directory.Exists(payloadDir)) {
			try {
				var targetPayloadZip = Path.Combine(payloadDir, "payloads.zip");
				// The zip of an earlier bundle is deleted before the files are listed.
				FilesUtils.SafeDeleteFile(targetPayloadZip);
				var payloadfiles = Directory.GetFiles(payloadDir, "*.*").ToList();
				CompressUtils.ZipFiles(payloadfiles.ToArray(), targetPayloadZip);
				files.Add(targetPayloadZip);
			} catch { };
		}

		CompressUtils.ZipFiles(files.ToArray(), targetZip);
		return targetZip;
	}
}
}
