/*
 * Holds refresh and submit settings, serialized as a data contract with explicit JSON names. The
 * calculation mode on refresh is stored only as the CalculateOnRefresh flag, and the CalculateMode
 * object is rebuilt from that flag on every read.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models
{
    [DataContract]
    public class SettingsModel
    {
        private CalculateMode _calculateModeOnRefresh = CalculateMode.Default();

        public CalculateMode CalculateModeOnRefresh
        {
            // Each read overwrites the flag on the held CalculateMode from CalculateOnRefresh:
            // true gives manual and false gives automatic. The same instance is returned each
            // time, so changing CalculateOnRefresh later also changes a mode object a caller
            // already holds.
            get
            {
                _calculateModeOnRefresh.CalculateModeFlag = CalculateOnRefresh
                    ? CalculateModeFlag.manual
                    : CalculateModeFlag.automatic;
                return _calculateModeOnRefresh;
            }
            set
            {
                // Setting a mode keeps CalculateOnRefresh in step: a manual mode sets it true, and
                // any other flag sets it false.
                _calculateModeOnRefresh = value;
                CalculateOnRefresh = _calculateModeOnRefresh.CalculateModeFlag == CalculateModeFlag.manual;
            }
        }


        /// <summary>
        /// Serialized under the calculateModeOnRefresh name, so the saved value is this flag and
        /// not the CalculateMode object.
        /// </summary>
        [DataMember(Name = "calculateModeOnRefresh")]
        public bool CalculateOnRefresh { get; set; }

        [DataMember(Name = "refreshConnections")]
        public bool RefreshConnections { get; set; }

        [DataMember(Name = "refreshFileDataOnOpen")]
        public bool RefreshFileDataOnOpen { get; set; }

        [DataMember(Name = "reApplyWorksheetFilters")]
        public bool ReApplyWorksheetFilters { get; set; }

        [DataMember(Name = "submitWithNoData")]
        public bool SubmitWithNoData { get; set; }

        /// <summary>
        /// Not a data member, so it is left out of serialization.
        /// </summary>
        public bool EnableSubmitWithNoData { get; set; }

        [DataMember(Name = "scanDuplicateRangesOnOpen")]
        public bool ScanDuplicateRangesOnOpen { get; set; }

        [DataMember(Name = "forecastModel")]
        public bool ForecastModel { get; set; }

        [DataMember(Name = "disableVersionUpdates")]
        public bool DisableVersionUpdates { get; set; }

        [DataMember(Name = "dateTagTableFilter")]
        public bool DateTagTableFilter { get; set; }

        [DataMember(Name = "tableRefreshDisabled")]
        public bool TableRefreshDisabled { get; set; }

        [DataMember(Name = "disableSubmitWhenOthersWorking")]
        public bool DisableSubmitWhenOthersWorking { get; set; }

        [DataMember(Name = "showErrorsPaneOnRefresh")]
        public bool ShowErrorsPaneOnRefresh { get; set; }

        [DataMember(Name = "enableAutoDynamicRangesUpdates")]
        public bool EnableAutoDynamicRangesUpdates { get; set; }

        [DataMember(Name = "dynamicRangeForecastMode")]
        public bool DynamicRangeForecastMode { get; set; }

        [DataMember(Name = "dynamicRangeForecastModeVisible")]
        public bool DynamicRangeForecastModeVisible { get; set; } = true;

        [DataMember(Name = "syncObjectsOnCopiedSheet")]
        public bool SyncObjectsOnCopiedSheet { get; set; }

        [DataMember(Name = "saveDataPayload")]
        public bool SaveDataPayload { get; set; }

        [DataMember(Name = "highlightDrObjects")]
        public bool HighlightDrObjects { get; set; }
    }
}
