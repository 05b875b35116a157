using AddinInterfaces.Functions;
using AddinInterfaces.Interfaces.NameRanges;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models.Filters;
using AddinInterfaces.Models.Functions;
using Talvezo.DotNet.Infra.Constants;
using Talvezo.DotNet.Infra.Helpers;
using Talvezo.DotNet.Models.Filters;
using Talvezo.DotNet.ServerModels;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Hashing;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using ExcelExtensions;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Excel;
using Newtonsoft.Json;
using Talvezo.DotNet.Infra;
using Talvezo.DotNet.WinUtils;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;

namespace AddinInterfaces.Models.Widgets
{
    //Ticks - Widget internal "timestamp"
    //  * NewMetric/NewFormula - not saved in Name Ranges
    //  * Everything else - saved in Name Ranges
    public class Widget : WidgetBaseInfo
    {
        private volatile bool _isRefreshing;                 // triggers a recalc of widget control cell.
        private volatile bool _hasFetchError;                // true if there was a fetch error, triggers a fetch on next request
        public Dictionary<string, HashSet<string>> ClientKeyToMissingValues = new Dictionary<string, HashSet<string>>();  //Processed data result - Missing data, for new formula\metric

        //Processed data result - data that changed since last server fetch, for new formula/metric/new table
        public Dictionary<string, HashSet<string>> AccumulatedMissingKeys = new Dictionary<string, HashSet<string>>();
        public Dictionary<string, FunctionErrorDataList> NewFunctionClientErrors = new Dictionary<string, FunctionErrorDataList>();
        public Dictionary<string, FunctionErrorDataList> NewFunctionServerErrors = new Dictionary<string, FunctionErrorDataList>();

        public WidgetDataForTable WidgetDataForTable { get; private set; } = new WidgetDataForTable();

        public FunctionDataQueries RequestDataQueries { get; set; } = new FunctionDataQueries();
        public FunctionDataQueries TestDataQueries { get; set; } = new FunctionDataQueries();
        public AxisFlatStringValues AxisFlatStringValues { get; } = new AxisFlatStringValues();

        /// <summary>
        /// Server flat data 
        /// </summary>
        public Dictionary<string, FlatDataCaseSensitive> FlatDataNew = new Dictionary<string, FlatDataCaseSensitive>();

        /// <summary>
        /// Processed server data - before modification and client calcs 
        /// </summary>
        public Dictionary<string, FlatDataCaseSensitive> RawServerFlatData = new Dictionary<string, FlatDataCaseSensitive>();

        /// <summary>
        /// Processed server
        /// </summary>
        public FunctionFlatDataWithKey AccumulatedServerFlatData = new FunctionFlatDataWithKey();

        /// <summary>
        /// Processed server
        /// </summary>
        public FunctionFlatDataWithKey AccumulatedServerMissingData = new FunctionFlatDataWithKey();
        public FilterValuesList CustomWidgetFilters { get; set; } = new FilterValuesList();
        public Dictionary<string, List<string>> UnreachedGlobalFilters { get; set; } = new Dictionary<string, List<string>>();

        /// <summary>
        /// Server queryParamHashes that a retry successfully answered in the current fetch cycle.
        /// Cleared whenever <see cref="HasFetchError"/> is set. Thread-safe.
        /// </summary>
        public ConcurrentDictionary<string, byte> RecoveredQueries { get; }
            = new ConcurrentDictionary<string, byte>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// The most recent <see cref="FetchFailure"/> per server queryParamHash, for the metric's
        /// own fetch. Empty on a clean cycle. Thread-safe.
        /// </summary>
        public ConcurrentDictionary<string, FetchFailure> FailedQueries { get; }
            = new ConcurrentDictionary<string, FetchFailure>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Per-row server errors from a metric build, keyed by row key and then by measure.
        /// Never null: <see cref="NoMetricRowErrors"/> is the shared empty value.
        /// </summary>
        public static readonly IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> NoMetricRowErrors =
            new Dictionary<string, IReadOnlyDictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase);
        private volatile IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> _metricRowErrors = NoMetricRowErrors;

        /// <summary>
        /// A bare 3-letter currency code, the only form folded into the metric local-cache hash.
        /// </summary>
        private static readonly Regex CurrencyCodePattern = new Regex("^[A-Z]{3}$", RegexOptions.Compiled);

        public Widget(string fileName, string key, bool isNewTable) : base(fileName, key, false, isNewTable)
        {
        }

        public Widget(string fileName, int schemaId, int index) : base(fileName, schemaId, index, false, false)
        {
        }

        public Widget(string fileName, int schemaId, int index, bool isNewTable) : base(fileName, schemaId, index, false, isNewTable)
        {
        }

        public Widget(string fileName, string key, WidgetKind kind) : base(fileName, key, kind)
        {
        }

        public Widget(string fileName, int schemaId, int index, WidgetKind kind) : base(fileName, schemaId, index, kind)
        {
        }

        public string AccumulatedCurrencyCode { get; set; }

        public WidgetConfig Config { get; set; }

        [JsonIgnore]
        public bool OnlyInMemory { get; set; }

        [JsonIgnore]
        public bool CalledByFormula { get; set; }

        [JsonIgnore]
        public override WidgetKind Kind => Config?.Kind ?? base.Kind;

        public WidgetSchema Schema { get; set; }

        /// <summary>
        /// Name of the widget list object (Excel table in the workbook)
        /// </summary>
        public string ListName => ListNameFromKey(Key);

        public static string ListNameFromKey(string key) => WidgetTableConstants.DR_LIST_PREFIX + key;

        public bool HasFlatDataCash => !AccumulatedServerFlatData.IsNullOrEmpty();

        public int TemplateIdOrZero
        {
            get
            {
                return Schema != null ? Schema.TemplateId.ToIntOrZero() : 0;
            }
        }

        /// <summary>
        /// Indicator added in 5.3 to mark old TI's
        /// </summary>
        public bool IsNewVersion { get; set; }

        #region Assisting flags

        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => _isRefreshing = value;
        }

        /// <summary>
        /// Total records received from the server (flat data count across all queries).
        /// </summary>
        public int ServerRecordCount
        {
            get
            {
                int count = 0;
                // Null entries count as zero records.
                foreach (var flat in AccumulatedServerFlatData.Values)
                {
                    count += flat?.Count ?? 0;
                }
                return count;
            }
        }

        //Error flags
        public bool HasLastError { get; set; }
        public int? ReadinessAttemptsOverride { get; set; }   // Optional override for readiness/wait loops, used from Formula
        //Loading
        public bool LeavesPaneUntouched { get; set; }
        public MetricInfo MetricInfo { get; set; }
        #endregion

        public FilterValuesList FunctionFiltersForRequest
            => WidgetHelpers.IsMetric(Config)
                ? new FilterValuesList() // to keep UI legacy behavior and send minimum data to the server - so we won't lose cache
                : CustomWidgetFilters;

        public bool HasCurrencyMissingError { get; set; }


        public string MetricErrorCode { get; set; }

        public bool HasFetchError
        {
            get => _hasFetchError;
            set
            {
                // Any change resets the targeted-retry recovery memory so the next
                // re-fetch starts from a clean slate.
                RecoveredQueries.Clear();
                _hasFetchError = value;
            }
        }

        /// <summary>
        /// Aggregated reason for the fetch failure: server-provided error text, or a localized "lost connection"
        /// message when an exception was thrown during build. Null when there is no fetch error.
        /// </summary>
        public string FetchErrorReason { get; set; }

        /// <summary>
        /// True when the reason is transient (timeout, dropped connection) and user retry may resolve it.
        /// False for permanent errors where retry would be pointless.
        /// </summary>
        public bool FetchErrorRetryable { get; set; }

        /// <summary>
        /// Set true whenever the last metric fetch attempt hit an error, even if later auto-retries cleared
        /// <see cref="HasFetchError"/> for the success path.
        /// </summary>
        public bool LastFetchFailed { get; set; }

        /// <summary>
        /// Per-row server errors from the last metric build. See <see cref="NoMetricRowErrors"/>. Setting null resets to
        /// the shared empty value so the property never returns null.
        /// </summary>
        public IReadOnlyDictionary<string, IReadOnlyDictionary<string, string>> MetricRowErrors
        {
            get => _metricRowErrors;
            // Null is swapped for the shared empty dictionary, so readers never need a null check.
            set => _metricRowErrors = value ?? NoMetricRowErrors;
        }

        public HashSet<string> SchemaCalculatedValues
        {
            get
            {
                if (Schema == null)
                {
                    // A new empty set is returned each time, so changes to it are not kept.
                    return new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                }

                return Schema.CalculatedValuesNames;
            }
        }

        public string WidgetControlTick
        {
            get
            {
                if (WidgetHelpers.IsMetric(Config))
                {
                    return WidgetTicks.NewMetricTick(Key);
                }

                if (WidgetHelpers.IsNewFormula(Config))
                {
                    return NewFormulaTick(Key);
                }
                // Other widget kinds get the current Unix time in milliseconds, so each read
                // yields a new value and writing it to the control name forces a recalc.
                return DateUtils.UnixTimestampMilliseconds(DateTime.UtcNow).ToString();
            }
        }

        public static string NewFormulaTick(string key)
        {
            return WidgetTicks.NewFormulaTick(key);
        }

        public override string WidgetControlNamedRange
        {
            get
            {
                if (WidgetHelpers.IsNewTable(Config))
                {
                    return GenerateWidgetTableControlNameRange(SchemaId, Index);
                }

                // Config is non-null here, since both checks pass only for a configured widget.
                if (WidgetHelpers.IsNewFormula(Config) || WidgetHelpers.IsMetric(Config))
                {
                    //New formula is totally in memory, not in Name Ranges - never change it's control name 
                    return Config.WidgetName;
                }

                return GenerateWidgetControlNameRange(SchemaId, Index);
            }
        }

        public override string SchemaName => Schema?.Name ?? Config?.WidgetName;

        public string FormulaTemplateNew(string formulaName, string widgetName)
        {
            return "=" + formulaName + "(" + widgetName + ")";
        }

        public string FormulaTemplateEmpty(string formulaName, string widgetName)
        {
            return "=" + formulaName + "(" + widgetName + ")";
        }

        public void ForceFunctionRecals(IRunningAppContextArgs args, INameRangesManager nameRangeManagerCached, bool retry)
        {
            var timestamp = WidgetControlTick;
            LogHelper.Info("Recalc " + WidgetControlNamedRange + " tick " + timestamp);
            var doc = args?.Document as Microsoft.Office.Interop.Excel.Workbook;
            if (doc == null)
            {
                LogHelper.Warn("ForceFunctionRecals: args.Document is null or not a Workbook for " + WidgetControlNamedRange + "; skipping recalc");
                return;
            }
            if (nameRangeManagerCached == null)
            {
                LogHelper.Warn("ForceFunctionRecals: nameRangeManagerCached is null for " + WidgetControlNamedRange + "; skipping recalc");
                return;
            }
            if (retry)
            {
                // The value 5 is passed to SetNamedValueWithRetry as its retry count.
                nameRangeManagerCached.SetNamedValueWithRetry(doc, WidgetControlNamedRange, timestamp, 5);
            }
            else
            {
                nameRangeManagerCached.SetNamedValue(doc, WidgetControlNamedRange, timestamp);
            }
        }

        /// <summary>
        /// Clean all loaded data
        /// </summary>
        /// <returns></returns>
        public void CleanData()
        {
            WidgetDataForTable = new WidgetDataForTable();
            FlatDataNew.Clear();
            RawServerFlatData.Clear();
            AccumulatedServerFlatData.Clear();
            AccumulatedServerMissingData.Clear();
            MetricRowErrors = NoMetricRowErrors;
            AccumulatedCurrencyCode = null;
            MetricInfo = null;
            UnreachedGlobalFilters = new Dictionary<string, List<string>>();
        }

        private void KeepMetricDetails(MetricResponseDetails details, bool append)
        {
            // A full (non-append) build replaces metric info and unreached filters outright. A
            // null details value clears both.
            if (!append)
            {
                MetricInfo = details?.Info;
                UnreachedGlobalFilters = details?.UnreachedFiltersByClientKey != null
                    ? new Dictionary<string, List<string>>(details.UnreachedFiltersByClientKey)
                    : new Dictionary<string, List<string>>();
                return;
            }
            if (details == null)
            {
                return;
            }
            if (details.Info != null)
            {
                MetricInfo = details.Info;
            }
            // In append mode only the client keys the server answered this time are touched. Keys
            // it answered with no unreached filters are removed, and unanswered keys keep their
            // previous entry.
            foreach (string ckey in details.AnsweredClientKeys)
            {
                // AnsweredClientKeys is read without a null check in append mode. A null
                // UnreachedFiltersByClientKey counts as empty.
                if (details.UnreachedFiltersByClientKey != null
                    && details.UnreachedFiltersByClientKey.TryGetValue(ckey, out List<string> fresh))
                {
                    UnreachedGlobalFilters[ckey] = fresh;
                }
                else
                {
                    UnreachedGlobalFilters.Remove(ckey);
                }
            }
        }

        /// <summary>
        /// Save current data to file system cache.
        /// Note: AccumulatedServerFlatData and AccumulatedServerMissingData must share the same key instance.
        /// They are always created together with a single key in ReloadAccumulatedData, so this holds.
        /// </summary>
        public void DumpAccumulatedData(ControlObjects ctrl)
        {
            try
            {
                var functionResultsDataKey = AccumulatedServerFlatData?.Key;
                if (functionResultsDataKey == null)
                {
                    // Add diagnostic logging to track invalid cached references
                    LogHelper.Debug($"DumpAccumulatedData: Key is NULL for Widget={this.Key}, " +
                        $"SchemaId={this.SchemaId}, AccumulatedServerFlatData={(AccumulatedServerFlatData == null ? "NULL" : "NotNull")}, " +
                        $"FlatDataCount={AccumulatedServerFlatData?.Count ?? -1}");
                    return;
                }

                // Validate key has valid values before saving
                if (functionResultsDataKey.FunctionId <= 0 || functionResultsDataKey.FunctionVersion <= 0)
                {
                    LogHelper.Debug($"DumpAccumulatedData: Invalid key values for Widget={this.Key}, " +
                        $"SchemaId={this.SchemaId}, FunctionId={functionResultsDataKey.FunctionId}, " +
                        $"FunctionVersion={functionResultsDataKey.FunctionVersion}");
                    return;
                }

                // Verify both flat data and missing data have valid keys
                if (AccumulatedServerFlatData.Key == null || AccumulatedServerMissingData.Key == null)
                {
                    LogHelper.Debug($"DumpAccumulatedData: Missing key for Widget={this.Key}, " +
                        $"SchemaId={this.SchemaId}, FlatDataKey={(AccumulatedServerFlatData.Key == null ? "NULL" : "OK")}, " +
                        $"MissingDataKey={(AccumulatedServerMissingData.Key == null ? "NULL" : "OK")}");
                    return;
                }

                // The key is rebuilt from the current filters and the currency the data was
                // fetched in (AccumulatedCurrencyCode), not the currently requested one. This way
                // the file name matches the data saved in it.
                UpdateFunctionResultsDataKey(ctrl, functionResultsDataKey, AccumulatedCurrencyCode);
                FunctionResultsDataExtensions.SaveDataToFileSystem(ctrl.AppContext, AccumulatedServerFlatData, AccumulatedServerMissingData);
                // After saving, both keys take the config's current ServerUpdateTime, so a later
                // save or lookup uses the latest version.
                UpdateFunctionResultsDataKeyFunctionVersion(ctrl);
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, nameof(DumpAccumulatedData));
            }
        }

        /// <summary>
        /// Updating all relevant data for request for proc data
        /// </summary>
        /// <param name="ctrl"></param>
        /// <param name="currencyCode">Effective display currency; baked into the metric local-cache hash so each currency gets distinct entries.</param>
        /// <returns></returns>
        public void ReloadAccumulatedData(ControlObjects ctrl, string currencyCode = null)
        {
            // Clearing runs before the early return below, so even an uninitialised widget starts
            // with no fetch failures or row errors.
            ClearFetchFailures();
            // A fresh fetch/reload supersedes any prior row-level errors.
            MetricRowErrors = NoMetricRowErrors;

            FunctionResultsDataKey functionResultsDataKey = new FunctionResultsDataKey()
            {
                FunctionId = SchemaId,
                FunctionVersion = Config?.ServerUpdateTime ?? 0,
                IsMetric = WidgetHelpers.IsMetric(Config)
            };

            // Defensive validation: If SchemaId or version is 0/null, skip cache load
            // This can happen when switching between editor and app with uninitialized widgets
            if (SchemaId <= 0 || (Config?.ServerUpdateTime ?? 0L) <= 0)
            {
                AccumulatedServerFlatData = new FunctionFlatDataWithKey(functionResultsDataKey);
                AccumulatedServerMissingData = new FunctionFlatDataWithKey(functionResultsDataKey);
                return;
            }

            try{
                // This must run before GetLatestOrNewData, because the lookup uses
                // AccumulatedServerFlatData.Key, which this call has just replaced with the
                // filters-and-currency key.
                UpdateFunctionResultsDataKey(ctrl, functionResultsDataKey, currencyCode);
                (AccumulatedServerFlatData, AccumulatedServerMissingData) =
                    FunctionResultsDataExtensions.GetLatestOrNewData(ctrl.AppContext, AccumulatedServerFlatData.Key).ToFlatData();
                // The currency is recorded only after a successful load. On failure the previous
                // value stays, although the data is reset to empty.
                AccumulatedCurrencyCode = currencyCode;
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, GetType().Name + "." + nameof(ReloadAccumulatedData));
                // Fallback: create new empty data structures with the key
                AccumulatedServerFlatData = new FunctionFlatDataWithKey(functionResultsDataKey);
                AccumulatedServerMissingData = new FunctionFlatDataWithKey(functionResultsDataKey);
            }
        }

        /// <summary>
        /// Cleaning all cached data of this widget
        /// </summary>
        /// <param name="ctrl"></param>
        /// <returns></returns>
        public void CleanFileSystemCache(ControlObjects ctrl)
        {
            FunctionResultsDataKey functionResultsDataKey = new FunctionResultsDataKey()
            {
                FunctionId = SchemaId,
                FunctionVersion = Config?.ServerUpdateTime ?? 0,
                IsMetric = WidgetHelpers.IsMetric(Config)
            };
            
            // Defensive validation: If SchemaId or version is 0/null, skip cleanup
            // Nothing to clean up if the widget is not properly initialized
            if (SchemaId <= 0 || (Config?.ServerUpdateTime ?? 0L) <= 0)
            {
                return;
            }

            FunctionResultsDataExtensions.DeleteOldDataFromFileSystem(ctrl.AppContext, functionResultsDataKey);
        }

        private void UpdateFunctionResultsDataKey(ControlObjects ctrl, FunctionResultsDataKey oldKey,
            string currencyCode = null)
        {
            FunctionResultsDataKey newKey = new FunctionResultsDataKey()
            {
                FunctionVersion = oldKey.FunctionVersion,
                FunctionId = SchemaId,
                IsMetric = oldKey.IsMetric
            };

            object globalFiltersMini = ctrl.WP.GetMergedGlobalFilters(FilePath, TemplateIdOrZero).ToServerGlobalFilterObject();
            object widgetFiltersMini = CustomWidgetFilters.ToServerFilterObject(drilldownFilter: null);

            var globalFiltersHash = Sha256Utils.CalculateSha256Short(JsonUtils.Serialize(globalFiltersMini));
            var widgetFiltersHash = Sha256Utils.CalculateSha256Short(JsonUtils.Serialize(widgetFiltersMini));
            var hash = globalFiltersHash + "_" + widgetFiltersHash;

            // Hashing two empty filter objects can leave one side blank, so the key ends up as
            // "_abc" or "abc_". Dropping every '_' in that case keeps a stray separator out of the
            // cache key. When both sides are present the single separator stays.
            if (hash.StartsWith("_") || hash.EndsWith("_"))
            {
                hash = hash.Replace("_", string.Empty);
            }

            // Bake the currency into the hash so each display currency gets its own local-cache entry.
            newKey.FiltersHash = AppendCurrencyToFiltersHash(hash, currencyCode);

            // Both containers get the same key instance. DumpAccumulatedData relies on this, and a
            // later version update through one key is seen by the other.
            AccumulatedServerFlatData.Key = newKey;
            AccumulatedServerMissingData.Key = newKey;
        }

        /// <summary>Append a validated display currency to a metric local-cache hash, so each currency gets
        /// its own local-cache entry. No-op for a blank code or one that does not match the strict
        /// three-letter-code pattern, which keeps '_' and path characters out of the cache key.</summary>
        public static string AppendCurrencyToFiltersHash(string filtersHash, string currencyCode)
        {
            if (string.IsNullOrWhiteSpace(currencyCode))
            {
                return filtersHash;
            }
            // Only an exact three-letter code survives. For example " usd " becomes "USD" and the
            // hash "a1_b2" becomes "a1_b2_USD", while "US-D" or "EURO" leave the hash unchanged.
            // This keeps '_' and path characters out of a key that also names a local cache entry.
            string normalized = currencyCode.Trim().ToUpperInvariant();
            if (!CurrencyCodePattern.IsMatch(normalized))
            {
                return filtersHash;
            }
            return filtersHash + "_" + normalized;
        }

        private void UpdateFunctionResultsDataKeyFunctionVersion(ControlObjects ctrl)
        {
            // Config is dereferenced here without a null guard. Callers reach this only after the
            // key checks in DumpAccumulatedData.
            AccumulatedServerFlatData.Key.FunctionVersion = Config.ServerUpdateTime;
            AccumulatedServerMissingData.Key.FunctionVersion = Config.ServerUpdateTime;
        }

        public void CleanErrors()
        {
            NewFunctionServerErrors.Clear();
            ClearFetchFailures();
            MetricErrorCode = null;
        }

        /// <summary>
        /// Renew the retry budget of every failure recorded in the previous cycle.
        /// Called at the start of a fresh metric-build cycle.
        /// </summary>
        public void StartFetchRetryBudget()
        {
            foreach (var kvp in FailedQueries)
            {
                if (kvp.Value != null)
                {
                    // TryUpdate replaces an entry only if it still holds the value read here. A
                    // failure that another thread recorded meanwhile is therefore kept rather than
                    // overwritten with the renewed copy.
                    FailedQueries.TryUpdate(kvp.Key, kvp.Value.ForNewRefresh(), kvp.Value);
                }
            }
        }

        /// <summary>
        /// Clear the fetch-error state. Called when accumulated data is reloaded and by <see cref="CleanErrors"/>.
        /// </summary>
        public void ClearFetchFailures()
        {
            HasFetchError = false;
            FetchErrorReason = null;
            FetchErrorRetryable = false;
            LastFetchFailed = false;
            FailedQueries.Clear();
        }

        public bool BuildFlatData(ICallContext context, WidgetProcessedData data, bool append = false)
        {
            if (WidgetHelpers.IsAnyTableVersion(Config))
            {
                LogHelper.Info($"Setting table widget {Key} rows={data.WidgetDataForTable.Data.Count}");
            }
            else
            {
                LogHelper.Debug($"Setting widget {Key} flat data={data.AccumulatedServerFlatData.Count}");
            }
            // The table data is replaced before processing, because BuildFlatData below receives
            // this widget and may read it.
            WidgetDataForTable = data.WidgetDataForTable;

            IFunctionsDataProcessing functionsDataProcessing = FunctionsDataProcessingProvider.GetFunctionsDataProcessing(context.UI.AddinManager);
            functionsDataProcessing.BuildFlatData(this, data, append);
            if (WidgetHelpers.IsMetric(Config))
            {
                KeepMetricDetails(data.Metric, append);
            }

            // Only widgets using the function data call record the response currency.
            // ReloadAccumulatedData and DumpAccumulatedData then key the cache by it.
            if (WidgetHelpers.UsesFunctionDataCall(Config))
            {
                AccumulatedCurrencyCode = data.CurrencyCode;
                Config.SetTemplateUpdatedNow();
            }

            LogHelper.Debug($"End setting widget {Key}");
            return true;
        }

        public DrillDownDimensions BuildDrillDown(List<KeyValuePair<string, object>> args,
            string aggType,
            int drillId)
        {
            DrillDownDimensions dims = new DrillDownDimensions();
            int j = 0;
            // Other widget kinds return an empty dimension list.
            if (WidgetHelpers.IsNewFormula(Config) || WidgetHelpers.IsNewTable(Config))
            {
                foreach (var kvp in args)
                {
                    DrillDownDimension dim = new DrillDownDimension()
                    {
                        Name = kvp.Key,
                        Value = kvp.Value,
                        WidgetId = SchemaId,
                        DrillId = drillId,
                        TemplateId = TemplateIdOrZero,
                        AggType = aggType
                    };
                    // Schema is dereferenced without a null check, so these widget kinds must have
                    // a loaded schema before a drill-down is built.
                    if (Schema.Fields.ContainsKey(kvp.Key))
                    {
                        var axis = Schema.Fields[kvp.Key];
                        dim.Type = axis.Type;
                        dim.Field = axis.Id;
                    }
                    else
                    {//In case of calculation schema name.
                        LogHelper.Warn($"Field {kvp.Key},{kvp.Value} not found in schema for drilldown widget {SchemaId}");
                    }

                    dims.Add(dim);
                    j++;

                }
            }

            return dims;
        }

        /// <summary>
        /// Add Widgets specific filter to widget (gets it from the template)
        /// Also validate the filters according to the widget schema.
        /// </summary>
        /// <param name="storage"></param>
        public void LoadFilterFromStorage(WidgetFiltersStorage storage)
        {
            LogHelper.Debug("Load filters for widget " + Key);
            //To avoid duplicates, we remove all the row filters.
            CustomWidgetFilters.Clear();
            // Guard: Schema may be null for metric widgets or widgets with no filters
            if (Schema?.Filters == null)
            {
                return;
            }
            if (storage?.FilterStorageValues != null)
            {
                // Entries with a non-positive id are skipped.
                foreach (var filterKey in storage.FilterStorageValues.Where(k => k.Id > 0))
                {
                    // Function filters are rebuilt from the stored field data and do not need to
                    // exist in the schema. Other filters are kept only if the schema still has
                    // them.
                    if (filterKey.FunctionFilter)
                    {
                        LogHelper.Info($"Loading function filter for {filterKey.Id}, table {filterKey.TableId.ToIntOrZero()} for widget {Key}");

                        var filter = new FunctionFilter(
                            new TemplateField { 
                                Id= filterKey.Id, Name = filterKey.Name, 
                                Type = filterKey.Type, 
                                TableId = filterKey.TableId.ToIntOrZero()
                            },
                            filterKey.DisplayName,
                            this.Key,
                            filterKey.ListOnly);
                        var values = new FilterValues(
                            this,
                            filter,
                            filterKey.Values,
                            null,
                            filterKey.AllValues,
                            filterKey.ListOnly,
                            filterKey.IncludeNullValues);
                        CustomWidgetFilters.UpdateFilterValue(values);
                    }
                    else
                    {
                        var filter = Schema.GetFilterById(filterKey.Id);
                        if (filter != null)
                        {
                            var values = new FilterValues(this, filter, filterKey.Values, null, filterKey.AllValues, filterKey.ListOnly,
                                filterKey.IncludeNullValues);
                            CustomWidgetFilters.UpdateFilterValue(values);
                        }
                        else
                        {
                            LogHelper.Warn($"Filter {filterKey.Id} found in storage, but not in schema.");
                        }
                    }

                }
            }

            //Handle new filters - add them to the widget custom filters, 
            //handle removed filters - remove them from the widget custom filters
            SyncWithSchemaFilters();
        }

        /// <summary>
        /// Adds a filter for add new filter to widget.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="field"></param>
        /// <param name="list"></param>
        /// <param name="displayName"></param>
        public FilterValues AddOrUpdateFilter(ICallContext context,
            TemplateField field,
            string displayName,
            bool list,
            IFilterEventsPublisher eventsPublisher)
        {
            var filter = new FunctionFilter(field, displayName, Key, list);
            var filterValues = new FilterValues(this, filter);

            CustomWidgetFilters.UpdateFilterValue(filterValues);
            eventsPublisher?.RaiseFilterAdded(context, filterValues.Filter);
            return filterValues;
        }

        public FilterValues AddOrUpdateFilter(ICallContext context,
            FunctionFilter functionFilter,
            IFilterEventsPublisher eventsPublisher)
        {
            var filterValues = new FilterValues(this, functionFilter);

            CustomWidgetFilters.UpdateFilterValue(filterValues);
            eventsPublisher?.RaiseFilterAdded(context, filterValues.Filter);
            return filterValues;
        }

        public void RemoveFilter(ICallContext context, int id, IFilterEventsPublisher eventsPublisher, INameRangesManager nameRangesManager)
        {
            FilterValues val = CustomWidgetFilters.FindById(id);
            if (val == null)
            {
                LogHelper.Error($"RemoveFilter -> not found {id}");
                return;
            }
            // The filter is looked up first so its definition can be passed to the removed event
            // after it leaves the list.
            CustomWidgetFilters.RemoveFilter(context.RunningApp, id, true, nameRangesManager);
            eventsPublisher.RaiseFilterRemoved(context, val.Filter);
        }

        private void SyncWithSchemaFilters()
        {
            foreach (var newFilter in Schema.Filters)
            {
                var existingFilter = CustomWidgetFilters.FindById(newFilter.Id);
                if (existingFilter == null)
                {
                    LogHelper.Info($"Adding filter {newFilter.Id} that was not in the storage.");
                    CustomWidgetFilters.Add(new FilterValues(
                        this, newFilter, new List<string>(), null,
                        new List<string>(), false, false));
                }
                else
                {//Update possible values
                    existingFilter.UpdateSchema(newFilter);
                }
            }

            //Remove filters that are not in the schema
            if (!WidgetHelpers.IsNewFormula(Config))
            {
                LogHelper.Info($"Checking if some filters where removed. Before count {CustomWidgetFilters.Count}");
                CustomWidgetFilters.RemoveAll(v => Schema.GetFilterById(v.Filter.Id) == null);
                LogHelper.Info($"Checking if some filters where removed. After count {CustomWidgetFilters.Count}");
            }
        }

        public void SetWidgetControl(IRunningAppContextArgs callContext, INameRangesManager NameRangesManager)
        {
            NameRangesManager.AddOrUpdateNamedValue(callContext.Document.AsWorkbook(), WidgetControlNamedRange, WidgetControlTick);
        }

        public void RemoveWidgetControl(Workbook wb, INameRangesManager NameRangesManager)
        {
            NameRangesManager.TryDeleteName(wb, WidgetControlNamedRange);
        }

        /// <summary>
        /// Use schema agg function to agg the values. For backward compatibility in table version
        /// agg type is in the function mi data.
        /// </summary>
        /// <param name="vals"></param>
        /// <returns></returns>
        public object CalcValue(List<object> vals)
        {
            if (vals.IsNullOrEmpty())
            {
                // An empty or null list gives 0 for every aggregation type, including
                // UniqueValues, which otherwise returns a string.
                return 0;
            }

            // With no schema the values are summed.
            switch (Schema?.FunctionAggType ?? FunctionAggType.Sum)
            {
                case FunctionAggType.Sum:
                    return vals.Sum(v => v.ToDoubleOrZero());
                case FunctionAggType.Max:
                    return vals.Max(v => v.ToDoubleOrZero());
                case FunctionAggType.Min:
                    return vals.Min(v => v.ToDoubleOrZero());
                case FunctionAggType.Average:
                    return vals.Average(v => v.ToDoubleOrZero());
                case FunctionAggType.Count:
                case FunctionAggType.UniqueCount:
                    // Count and UniqueCount add the per-group counts rather than counting the
                    // items. For example, [2, 3] gives 5.
                    return vals.Sum(v => v.ToIntOrZero());
                case FunctionAggType.UniqueValues:
                    // Nulls are dropped. Each value is split on the separator and the unique parts
                    // are joined again, so "a|b" and "b" would give "a|b" if '|' were the
                    // separator.
                    return string.Join(DataProcessingExtensions.MultiValueSeparator, vals.Where(k => k != null).SplitAndMergeUnique(DataProcessingExtensions.MultiValueSeparator));
                default:
                    return 0;
            }
        }
    }
}
