using System;
using System.Collections.Generic;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Functions;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.ServerModels;
using System.IO;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.Extensions;

namespace AddinInterfaces
{
    /// <summary>
    /// One instance is reused across calls: Init and InitDetached start with Clear, so nothing from
    /// the previous call survives apart from ExtendedLogs, WidgetKey and the cached-value flag,
    /// which are reassigned.
    /// </summary>
    public class FunctionCallParams
    {
        private ControlObjects _controlObjects;
        private string _cell = null;
        private string _sheetName = null;
        private string _fileName = null;
        private bool? _showEmptyCellsDataErrors = null;

        public string QueryId { get; private set; } = null;
        public string AggType { get; private set; } = null;

        /// <summary>
        /// Whether the UI functions should read the value as a number from a cell
        /// Or:
        /// whether the CalculateValues should be limited by the sheet's name property<para />
        /// Checks the settings file for usingCachedValuesForDrFunctions (the setting's value could be set manually in the settings file) <para />
        /// If the setting exists<para />
        ///     If it is set to 1 than we should always return the Cached value<para />
        ///     Else<para />
        ///         We should check 2 options:<para />
        ///             1. If the file is set by settings CachedValuesSheetName file name<para />
        ///             2. If the specific sheet has a name in Excel<para />
        /// Enumerates the current workbook's names for a name with the sheet name's value<para />
        ///     If the current sheet has the same name from either options above - returns the cached value
        /// </summary>
        public bool ShouldReturnCachedValue { get; private set; }

        public string Cell
        {
            get
            {
                if (_cell is null)
                {
                    // Unlike SheetName and FileName, this tolerates a missing CallerInfoProvider
                    // and leaves the cell null; a null result is looked up again on the next read.
                    _cell = _controlObjects.CallerInfoProvider?.TryGetCallingCell(QueryId);
                }

                return _cell;
            }
        }

        /// <summary>
        /// Lazily cached per call; Clear resets the cache. A null lookup result is not cached and
        /// is retried on every read.
        /// </summary>
        public string SheetName => _sheetName ?? (_sheetName = _controlObjects.CallerInfoProvider.TryGetCallingSheetName());
        public string FileName => _fileName ?? (_fileName = _controlObjects.CallerInfoProvider.TryGetCallingFileName(QueryId));

        /// <summary>
        /// Resolved on first read from the file's storage settings and then kept until Clear, so
        /// FileName must be resolvable by then.
        /// </summary>
        public bool ShowEmptyCellsDataErrors
        {
            get
            {
                if (!_showEmptyCellsDataErrors.HasValue)
                {
                    _showEmptyCellsDataErrors = _controlObjects.DataStorage.IsShowEmptyCellsErrors(FileName);
                }

                return _showEmptyCellsDataErrors.Value;
            }
        }

        public Widget Widget { get; private set; } = null;
        public WidgetKind Kind { get; private set; } = WidgetKind.Unknown;

        // the first error that has occurred in the last Init call or: None if no errors have been occurred
        public FunctionCallError CallError { get; private set; } = FunctionCallError.None;

        public bool ExtendedLogs { get; set; } = false; //for debugging perpose

        public string WidgetKey { get; set; }

        /// <summary>
        /// Fixed at 32 slots to match the 32 name/value pairs of Init; unused slots stay null after
        /// Clear.
        /// </summary>
        public string[] ParamNames = new string[32];
        public object[] ParamValues = new object[32];

        public string[] Errors = new string[32];
        public List<int> IndexWithErrors = new List<int>(8);

        // Structs and Outputs (both named "structures") are sending all their parameters as a single param of formatted string
        // This is an extra list we are appending from the struct params after initialization.
        // It is being appended IN ORDER by {fieldName, text}
        public List<KeyValuePair<string, object>> StructuresQueryParams = new List<KeyValuePair<string, object>>(32); 

        public void Clear()
        {
            Array.Clear(ParamNames, 0, ParamNames.Length);
            Array.Clear(ParamValues, 0, ParamValues.Length);
            Array.Clear(Errors, 0, Errors.Length);
            IndexWithErrors.Clear();
            StructuresQueryParams.Clear();

            Widget = null;
            Kind = WidgetKind.Unknown;
            CallError = FunctionCallError.None;

            _cell = null;
            _sheetName = null;
            _fileName = null;
            _showEmptyCellsDataErrors = null;
        }

        public void Init(string queryId, string aggType, ControlObjects controlObjects, string p1Name, object p1Value,
            string p2Name, object p2Value, string p3Name, object p3Value, string p4Name, object p4Value, string p5Name, object p5Value,
            string p6Name, object p6Value, string p7Name, object p7Value, string p8Name, object p8Value, string p9Name, object p9Value, string p10Name, object p10Value,
            string p11Name, object p11Value, string p12Name, object p12Value, string p13Name, object p13Value, string p14Name, object p14Value,
            string p15Name, object p15Value, string p16Name, object p16Value, string p17Name, object p17Value, string p18Name, object p18Value,
            string p19Name, object p19Value, string p20Name, object p20Value, string p21Name, object p21Value, string p22Name, object p22Value,
            string p23Name, object p23Value, string p24Name, object p24Value, string p25Name, object p25Value, string p26Name, object p26Value,
            string p27Name, object p27Value, string p28Name, object p28Value, string p29Name, object p29Value, string p30Name, object p30Value,
            string p31Name, object p31Value, string p32Name, object p32Value
        )
        {
            if (ExtendedLogs)
            {
                LogHelper.Info($"Before Init->id={queryId} agg={aggType} p1={p1Name} v1={p1Value} p2={p2Name} v2={p2Value} p3={p3Name} v3={p3Value} p4={p4Name} v4={p4Value}");
            }

            // Must run before anything is assigned, because Clear also wipes Widget, Kind and the
            // lazy caller caches.
            Clear(); //reuse same instance of FunctionCallParams

            _controlObjects = controlObjects;
            QueryId = queryId;
            AggType = aggType ?? DataProcessingExtensions.DefaultAgg;

            QueryId = queryId;
            // Runs before the parameters are copied and depends only on the file and sheet of the
            // calling cell, so it reads FileName and SheetName through the freshly set
            // _controlObjects.
            ShouldReturnCachedValue = CalculateShouldReturnCachedValue();

            ParamNames[0] = p1Name;
            ParamNames[1] = p2Name;
            ParamNames[2] = p3Name;
            ParamNames[3] = p4Name;
            ParamNames[4] = p5Name;
            ParamNames[5] = p6Name;
            ParamNames[6] = p7Name;
            ParamNames[7] = p8Name;
            ParamNames[8] = p9Name;
            ParamNames[9] = p10Name;
            ParamNames[10] = p11Name;
            ParamNames[11] = p12Name;
            ParamNames[12] = p13Name;
            ParamNames[13] = p14Name;
            ParamNames[14] = p15Name;
            ParamNames[15] = p16Name;
            ParamNames[16] = p17Name;
            ParamNames[17] = p18Name;
            ParamNames[18] = p19Name;
            ParamNames[19] = p20Name;
            ParamNames[20] = p21Name;
            ParamNames[21] = p22Name;
            ParamNames[22] = p23Name;
            ParamNames[23] = p24Name;
            ParamNames[24] = p25Name;
            ParamNames[25] = p26Name;
            ParamNames[26] = p27Name;
            ParamNames[27] = p28Name;
            ParamNames[28] = p29Name;
            ParamNames[29] = p30Name;
            ParamNames[30] = p31Name;
            ParamNames[31] = p32Name;

            ParamValues[0] = p1Value;
            ParamValues[1] = p2Value;
            ParamValues[2] = p3Value;
            ParamValues[3] = p4Value;
            ParamValues[4] = p5Value;
            ParamValues[5] = p6Value;
            ParamValues[6] = p7Value;
            ParamValues[7] = p8Value;
            ParamValues[8] = p9Value;
            ParamValues[9] = p10Value;
            ParamValues[10] = p11Value;
            ParamValues[11] = p12Value;
            ParamValues[12] = p13Value;
            ParamValues[13] = p14Value;
            ParamValues[14] = p15Value;
            ParamValues[15] = p16Value;
            ParamValues[16] = p17Value;
            ParamValues[17] = p18Value;
            ParamValues[18] = p19Value;
            ParamValues[19] = p20Value;
            ParamValues[20] = p21Value;
            ParamValues[21] = p22Value;
            ParamValues[22] = p23Value;
            ParamValues[23] = p24Value;
            ParamValues[24] = p25Value;
            ParamValues[25] = p26Value;
            ParamValues[26] = p27Value;
            ParamValues[27] = p28Value;
            ParamValues[28] = p29Value;
            ParamValues[29] = p30Value;
            ParamValues[30] = p31Value;
            ParamValues[31] = p32Value;

            // Kind and the widget key both come from the query id; an empty key leaves Widget null
            // and Kind as parsed.
            Kind = WidgetBaseInfo.ParseNameRangeValue(QueryId, out string widgetKey);
            WidgetKey = widgetKey;

            if (!WidgetKey.IsNullOrWhiteSpace())
            {
                Widgets widgets = _controlObjects?.WP?.Widgets.For(FileName);
                // Metrics are looked up as widgets of kind Metric; every other kind is looked up
                // as a function.
                Widget = Kind == WidgetKind.Metric ? widgets?.GetWidgetByKey(WidgetKey, WidgetKind.Metric) : widgets?.GetFunctionByKey(WidgetKey);

                // Marks a function widget as used by a formula the first time it is resolved;
                // metrics are never marked.
                if (Widget is not null && Kind != WidgetKind.Metric && !Widget.CalledByFormula)
                {
                    Widget.CalledByFormula = true;
                }
            }

            // Normalization happens before sorting, so the sort order is based on normalized
            // values.
            CheckAndNormalize();

            if (ExtendedLogs)
            {
                LogHelper.Info($"Before Sort->id={WidgetKey} agg={aggType} p1={ParamNames[0]} v1={ParamValues[0]} p2={ParamNames[1]} v2={ParamValues[1]} p3={ParamNames[2]} v3={ParamValues[2]} p4={ParamNames[3]} v4={ParamValues[3]}");
            }

            SortParams();

            if (ExtendedLogs)
            {
                LogHelper.Info($"After Init->id={WidgetKey} agg={aggType} p1={ParamNames[0]} v1={ParamValues[0]} p2={ParamNames[1]} v2={ParamValues[1]} p3={ParamNames[2]} v3={ParamValues[2]} p4={ParamNames[3]} v4={ParamValues[3]}");
            }
        }

        public void InitDetached(string aggType, Widget metric, IReadOnlyList<KeyValuePair<string, object>> pairs)
        {
            // Rejects more pairs than there are slots; null or empty pairs are allowed and leave
            // all slots empty.
            if (pairs is { Count: > 0 } && pairs.Count > ParamNames.Length)
            {
                throw new ArgumentException($"a metric call takes at most {ParamNames.Length} name/value pairs", nameof(pairs));
            }

            Clear();
            // A detached call has no caller, so this runs without reading any cell, sheet or file
            // information, and the cached-value flag is forced off.
            _controlObjects = null;
            QueryId = null;
            AggType = aggType ?? DataProcessingExtensions.DefaultAgg;
            ShouldReturnCachedValue = false;
            Kind = WidgetKind.Metric;

            Widget = metric;
            WidgetKey = metric?.Key;

            for (int i = 0; i < (pairs?.Count ?? 0); i++)
            {
                ParamNames[i] = pairs[i].Key;
                ParamValues[i] = pairs[i].Value;
            }

            // Same order as Init: normalize, sort, then build the queries from the sorted
            // parameters.
            CheckAndNormalize();
            SortParams();
            FunctionDataQueries.BuildFromParameters(this);
        }

        /// <summary>
        /// Check 1) whether axis are missing or too many.
        /// Check 2) for metric axes count mismatch
        /// Check 3) normalize: trim&lower for text ranges, parse value for numbers, ...
        /// </summary>
        private void CheckAndNormalize()
        {
            // Only the first rule violation is kept; normalization still runs when there is an
            // error.
            CallError = FunctionParamRules.Evaluate(Kind, AggType, ParamNames, ParamValues,
                FunctionPlaceholderRuleEnabled);

            if (Widget?.Schema != null)
            {
                NewFunctionHelpers.NormalizeParams(this, Widget.Schema);
            }
            else if (Kind == WidgetKind.Metric)
            {
                // A metric with no schema is still normalized, against an empty schema.
                NewFunctionHelpers.NormalizeParams(this, new WidgetSchema());
            }
        }

        /// <summary>
        /// We need to send parameters in order to enable caching for different orders
        /// We sort alphabetically
        /// (and ignore empty axes at the end, like [R1,R2,R3,,,,,,,,,] == [,,,,R3,,,,,,,,R2,,,,,,R1] == [,R1,,,,,,,,R3,,,,,,,,R2,,])
        /// </summary>
        private void SortParams()
        {
            // Names and values are sorted together, so each value stays paired with its name.
            ParamNames.Sort2ArraysIgnoreEmpty(ParamValues);
        }

        private static bool FunctionPlaceholderRuleEnabled()
        {
            return ExcelExtensions.FeatureFlags.MetricFeatureFlags.IsExcelFunctionsEnabled;
        }

        /// <summary>
        /// Whether the UI functions should read the value as a number from a cell
        /// Or:
        /// whether the CalculateValues should be limited by the sheet's name property<para />
        /// Checks the settings file for usingCachedValuesForDrFunctions (the setting's value could be set manually in the settings file) <para />
        /// If the setting exists<para />
        ///     If it is set to 1 than we should always return the Cached value<para />
        ///     Else<para />
        ///         We should check 2 options:<para />
        ///             1. If the file is set by settings CachedValuesSheetName file name<para />
        ///             2. If the specific sheet has a name in Excel<para />
        /// Enumerates the current workbook's names for a name with the sheet name's value<para />
        ///     If the current sheet has the same name from either options above - returns the cached value
        /// </summary>
        private bool CalculateShouldReturnCachedValue()
        {
            try
            {
                bool? usingCachedValuesForDrFunctions = _controlObjects.CachedSettingsManager.IsUsingCachedValuesForDrFunctions(FileName);
                // if settings does not exists or is set to use cached values - return true
                if (usingCachedValuesForDrFunctions == null || usingCachedValuesForDrFunctions.Value)
                {
                    return true;
                }
                string sheetNameForCalculateValue = _controlObjects.CachedSettingsManager.GetSheetNameForCalculateValue(FileName);
                if (!sheetNameForCalculateValue.IsNullOrEmpty())
                {
                    // For example, file C:\a\Book.xlsx with setting sheet "Data" gives
                    // "[Book.xlsx]Data"; when the calling sheet name is blank, that blank name is
                    // used instead.
                    string calculateValueSheetName = SheetName.IsNullOrWhiteSpace() ? SheetName : "[" + Path.GetFileName(FileName) + "]" + sheetNameForCalculateValue;
                    return calculateValueSheetName != SheetName && sheetNameForCalculateValue != calculateValueSheetName;
                }

                return false;
            }
            catch (Exception e)
            {
                // Any failure while reading settings or caller info means live values, not cached
                // ones.
                e.LogExceptionError("ShouldReturnCachedValue - returning false;", null);
                return false;
            }
        }
    }
}
