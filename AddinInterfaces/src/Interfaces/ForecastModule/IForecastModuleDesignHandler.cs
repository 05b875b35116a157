using AddinInterfaces.Models.DynamicRanges;
using AddinInterfaces.Models.ForecastModule;
using AddinInterfaces.Models.Widgets;
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.Interfaces.ForecastModule
{
    /// <summary>
    /// Keeps forecast module metadata and named ranges in line with their dynamic ranges.
    /// </summary>
    public interface IForecastModuleDesignHandler
    {
        /// <summary>
        /// saves the fm data and syncs the linking to the dynamic ranges sheet in a new file
        /// fresh add -> both fm data and dr sheet are the same
        /// moving data -> fm data is accurate, dr sheet contains the inaccuate data
        /// </summary>
        /// <param name="fmSchema">the original awesome schema</param>
        void UpdateForecastModuleMetadata(ForecastModuleSchema fmSchema);

        /// <summary>
        /// Named ranges follow the dynamic range schema and its formula range.
        /// </summary>
        void UpdateForecastModuleNameRanges(ICallContext context, DynamicRangeSchema drSchema, Range formulaRange);

        void RemoveForecastModuleNameRanges(ICallContext context, int schemaId);

        ForecastModuleSchema GetForecastModuleInfo(ICallContext context, int dynamicRangeId);

        /// <summary>
        /// Removes a module on the sheet whose dynamic range is gone, and reports whether one was
        /// removed.
        /// </summary>
        bool RemoveDetachedForecastModule(ICallContext context, _Worksheet sheet, int dynamicRangeId);

        /// <summary>
        /// Reads the module defined on a sheet from the dynamic range metadata.
        /// </summary>
        ForecastModuleSchema GetLocalSheetForecastModule(ICallContext context, _Worksheet sheet,
            DynamicRangeStorage drMetadata);
    }
}
