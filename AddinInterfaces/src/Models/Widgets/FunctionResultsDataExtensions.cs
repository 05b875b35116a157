/*
 * Caches function and metric results as JSON files under
 * FunctionsCacheDir/UserName/addin_<version>_server_<serverVersion>/<prefix>_<functionId>_<functionVersion>/<FiltersHash>.
 * GetLatestOrNewData reads a file, or gives empty data carrying only the key, and ToFlatData
 * splits it into two maps keyed by client key: results and missing results. SaveDataToFileSystem
 * turns those maps back into data through FlatDataToData and writes the file. The delete methods
 * prune folders left by older add-in or server versions and by older function versions. The
 * reading, converting, saving and deleting steps catch and log exceptions rather than passing them
 * on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Json;
using SyncInterfaces.Interfaces;

namespace AddinInterfaces.Models.Widgets
{
    public static class FunctionResultsDataExtensions
    {
        // Functions and dynamic metrics are cached separately under distinct folder names so the two
        // kinds can never collide in the same workbook's client-results cache.
        private const string FilePrefix = "func_results";
        private const string MetricFilePrefix = "metric_results";

        private static string FolderPrefix(FunctionResultsDataKey key) =>
            key.IsMetric ? MetricFilePrefix : FilePrefix;

        public static string GetFunctionFolderName(FunctionResultsDataKey key)
        {
            // E.g. a metric key with id 42 and version 3 gives "metric_results_42_3"; the same
            // function key gives "func_results_42_3".
            return $"{FolderPrefix(key)}_{key.FunctionId}_{key.FunctionVersion}";
        }

        public static string GetVersionsFolderName(IAppContext appContext)
        {
            // E.g. "addin_1.4.2_server_7.1"; this shape must match the pattern in
            // DeleteOldAddinAndServerDataFromFileSystem, or these folders are never pruned.
            return "addin_" + appContext.Version + "_server_" + appContext.ServerVersion;
        }

        public static string GetFunctionFileName(FunctionResultsDataKey key)
        {
            // Each distinct filter combination of one function version gets its own file, and the
            // file has no extension.
            return key.FiltersHash;
        }

        /// <summary>
        /// Creating the directory is a side effect, so a read through GetLatestOrNewData also
        /// leaves an empty folder behind when no file exists yet.
        /// </summary>
        public static string GetFunctionFilePath(IAppContext appContext, FunctionResultsDataKey key)
        {
            var functionFolderName = GetFunctionFolderName(key);
            var versionsFolderName = GetVersionsFolderName(appContext);
            var dir = Path.Combine(appContext.FunctionsCacheDir, appContext.ConfigSettings.UserName, versionsFolderName, functionFolderName);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            return Path.Combine(dir, GetFunctionFileName(key));
        }

        /// <summary>
        /// Returns (results, missing results); each half is converted on its own, so a failure in
        /// one leaves only that half empty, still carrying data.Key.
        /// </summary>
        public static (FunctionFlatDataWithKey, FunctionFlatDataWithKey) ToFlatData(this FunctionResultsData data)
        {
            var resultsData = new FunctionFlatDataWithKey(data.Key);
            try
            {
                // ToDictionary throws on a duplicate ClientKey, and inner keys that differ only by
                // case (e.g. "Total" and "total") make the FlatDataCaseSensitive copy throw
                // because its comparer ignores case; either way the catch keeps the empty
                // resultsData.
                var resultsMap = data.ClientKeyResults.ToDictionary(r=>r.ClientKey, r => new FlatDataCaseSensitive(r.ResultsMap.ToDictionary(rm=>rm.Key, rm => rm.Value)));
                resultsData = new FunctionFlatDataWithKey(data.Key, resultsMap);
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "ToFlatData - Error converting data to flat data");
            }

            var resultsMissingData = new FunctionFlatDataWithKey(data.Key);
            try
            {
                var resultsMap = data.MissingClientKeyResults.ToDictionary(r=>r.ClientKey, r => new FlatDataCaseSensitive(r.ResultsMap.ToDictionary(rm=>rm.Key, rm => rm.Value)));
                resultsMissingData = new FunctionFlatDataWithKey(data.Key, resultsMap);
            }
            catch (Exception e1)
            {
                ExceptionUtils.LogExceptionError(e1, "ToFlatData - Error converting data to missing flat data");
            }

            return (resultsData, resultsMissingData);
        }

        /// <summary>
        /// A missing file, or any failure while building the path or deserializing, yields new data
        /// holding only the key, so callers always get an object to fill.
        /// </summary>
        public static FunctionResultsData GetLatestOrNewData(IAppContext appContext, FunctionResultsDataKey key)
        {
            try
            {
                var filePath = GetFunctionFilePath(appContext, key);
                if (!File.Exists(filePath))
                {
                    return new FunctionResultsData {Key = key};
                }
                var functionData = JsonUtils.DeserializeFromFile<FunctionResultsData>(filePath);
                return functionData;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e,"FunctionResultsDataExtensions.GetLatestOrNewData - Extracting data from file system failed!");
                return new FunctionResultsData {Key = key};
            }
        }

        /// <summary>
        /// The target path comes from flatData.Key alone, and the whole file is overwritten with
        /// the serialized result.
        /// </summary>
        public static void SaveDataToFileSystem(IAppContext appContext, FunctionFlatDataWithKey flatData, FunctionFlatDataWithKey flatMissingData)
        {
            try
            {
                var filePath = GetFunctionFilePath(appContext, flatData.Key);
                var data = FlatDataToData(flatData, flatMissingData);
                FilesUtils.SaveAllTextToFile(filePath, data.Serialize());
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e,"FunctionResultsDataExtensions.SaveDataToFileSystem - Saving functions result data failed!");
            }
        }

        public static void DeleteOldDataFromFileSystem(IAppContext appContext, FunctionResultsDataKey key)
        {
            // Version-wide pruning runs first, then function-version pruning inside the current
            // versions folder.
            DeleteOldAddinAndServerDataFromFileSystem(appContext);
            DeleteOldFunctionDataFromFileSystem(appContext,key);
        }

        public static void DeleteOldAddinAndServerDataFromFileSystem(IAppContext appContext)
        {
            try
            {
                var cacheDir = Path.Combine(appContext.FunctionsCacheDir, appContext.ConfigSettings.UserName);
                if (!Directory.Exists(cacheDir))
                    return;
                // Word characters and dots only; e.g. "addin_1.4.2_server_7.1" captures version
                // "1.4.2" and serverVersion "7.1".
                var pattern = @"^addin_(?<version>[\w.]+)_server_(?<serverVersion>[\w.]+)$";
                var folders = DirectoryUtils.GetSubFoldersWithPattern(cacheDir, pattern);
                if (!folders.Any())
                    return;
                foreach (var folder in folders)
                {
                    var folderName = folder.Name;
                    var match = Regex.Match(folderName, pattern);
                    if (!match.Success)
                        continue;
                    var versionFromName = match.Groups["version"].Value;
                    var serverVersionFromName = match.Groups["serverVersion"].Value;
                    // new Version needs at least major.minor, so a name like "addin_1_server_2"
                    // throws here and the outer catch ends the scan.
                    var versionFromFolder = new Version(versionFromName);
                    var serverVersionFromFolder = new Version(serverVersionFromName);
                    // A folder is removed when either part is older than the running one; e.g.
                    // running 1.4.2/7.1 removes addin_1.4.1_server_7.1 and addin_1.4.2_server_7.0
                    // but keeps addin_1.5.0_server_7.1.
                    if (versionFromFolder < appContext.ParsedVersion ||
                        serverVersionFromFolder < appContext.ParsedServerVersion)
                    {
                        // Recursive delete: the folder goes together with every function folder
                        // and result file inside it.
                        folder.Delete(true);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, nameof(DeleteOldAddinAndServerDataFromFileSystem));
            }
        }

        public static void DeleteOldFunctionDataFromFileSystem(IAppContext appContext, FunctionResultsDataKey key)
        {
            try
            {
                var versionsFolderName = GetVersionsFolderName(appContext);
                // Only the current add-in/server versions folder is scanned; older ones are
                // handled by DeleteOldAddinAndServerDataFromFileSystem.
                var cacheDir = Path.Combine(appContext.FunctionsCacheDir, appContext.ConfigSettings.UserName, versionsFolderName);
                if (!Directory.Exists(cacheDir))
                    return;
                // Restricted to this kind's folder prefix and function id.
                var pattern = $@"^{FolderPrefix(key)}_{key.FunctionId}_(\d+)$";
                var folders = DirectoryUtils.GetSubFoldersWithPattern(cacheDir, pattern);
                if (!folders.Any())
                    return;
                foreach (var folder in folders)
                {
                    var folderName = folder.Name;
                    var match = Regex.Match(folderName, pattern);
                    if (!match.Success)
                        continue;
                    // Removes only versions above zero and below the key's version; e.g. key
                    // version 5 removes _3 and _4 and keeps _0, _5 and _6. The anchored pattern
                    // keeps id 4 from matching func_results_42_1, and a version too large for int
                    // fails TryParse and is kept.
                    if (int.TryParse(match.Groups[1].Value, out var versionFromName) && versionFromName > 0 && versionFromName < key.FunctionVersion)
                    {
                        folder.Delete(true);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, $"{nameof(DeleteOldFunctionDataFromFileSystem)}, key = {key}");
            }
        }

        /// <summary>
        /// Rebuilds the serializable shape from the two flat maps; the key comes from flatData, and
        /// a half whose conversion fails becomes an empty list.
        /// </summary>
        public static FunctionResultsData FlatDataToData(FunctionFlatDataWithKey flatData, FunctionFlatDataWithKey flatMissingData)
        {
            var resultsData = new List<ClientKeyResults>();
            try
            {
                // Each client key becomes one ClientKeyResults, its map flattened into
                // KeyResultValue pairs in the dictionary's enumeration order.
                resultsData = flatData.Select(fd => new ClientKeyResults {ClientKey = fd.Key , ResultsMap = fd.Value.Select(v=> new KeyResultValue{ Key = v.Key, Value = v.Value }).ToList()}).ToList();
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "FlatDataToData - converting to results failed!");
            }

            var resultsMissingData = new List<ClientKeyResults>();
            try
            {
                resultsMissingData = flatMissingData.Select(fd => new ClientKeyResults {ClientKey = fd.Key , ResultsMap = fd.Value.Select(v=> new KeyResultValue{ Key = v.Key, Value = v.Value }).ToList()}).ToList();
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "FlatDataToData - converting to missing results failed!");
            }

            return new FunctionResultsData {Key = flatData.Key, ClientKeyResults = resultsData, MissingClientKeyResults = resultsMissingData};
        }
    }
}
