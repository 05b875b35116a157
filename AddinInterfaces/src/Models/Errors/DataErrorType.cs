/*
 * Enumerates data error kinds, numbered implicitly from missingFunctionInOrganization at 0 to
 * invalidDate at 38. Inserting a member anywhere but the end renumbers every later one, so any
 * integer already stored would then name a different kind.
 */
namespace AddinInterfaces.Models.Errors
{
    public enum DataErrorType
    {
        missingFunctionInOrganization,
        function,
        drilldown,
        template,
        report,
        table,
        general,
        document,
        circularReference,
        queryData,
        queryServerError,
        missingFunction,
        missingReport,
        filter,
        protectedControlSheet,
        duplicateNamedRanges,
        excelError,
        invalidFunction,
        lotusCompatibility,
        invalidOrEmptyCell,
        date1904,
        protectedWorkbook,
        emptyDynamicRange,
        refNamedRanges,
        nestedDrFunctions,
        drRangeMissingDate,
        functionDeleted,
        schemaUnavailable,
        conflictingAddins,
        functionCurrencyMissing,
        metricError,
        placeholderNotReplaced,
        metricProcessing,
        metricRefreshWarning,
        metricNotDrillable,
        metricUnreachedFilters,
        metricCatalog,
        dynamicRangeFetchFailed,
        invalidDate
    }
}
