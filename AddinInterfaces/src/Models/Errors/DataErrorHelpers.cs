/*
 * Sorts each DataErrorType into one of two DataErrorSource groups. Missing functions and reports,
 * protected sheets and workbooks, duplicate names, invalid dates, circular references, Lotus
 * compatibility and 1904 dates count as structureError, and the rest count as dataError.
 */
using ExcelDna.Integration;

namespace AddinInterfaces.Models.Errors;

public static class DataErrorHelpers
{
    public static DataErrorSource ToDataErrorSource(this DataErrorType err)
    {
        // The discard arm sends any value not listed, including a newly added enum member, to
        // dataError until it is given its own arm.
        return err switch
        {
            DataErrorType.missingFunction => DataErrorSource.structureError,
            DataErrorType.missingReport => DataErrorSource.structureError,
            DataErrorType.filter => DataErrorSource.dataError,
            DataErrorType.protectedControlSheet => DataErrorSource.structureError,
            DataErrorType.duplicateNamedRanges => DataErrorSource.structureError,
            DataErrorType.invalidDate => DataErrorSource.structureError,
            DataErrorType.circularReference => DataErrorSource.structureError,
            DataErrorType.excelError => DataErrorSource.dataError,
            DataErrorType.invalidFunction => DataErrorSource.dataError,
            DataErrorType.lotusCompatibility => DataErrorSource.structureError,
            DataErrorType.invalidOrEmptyCell => DataErrorSource.dataError,
            DataErrorType.date1904 => DataErrorSource.structureError,
            DataErrorType.protectedWorkbook => DataErrorSource.structureError,
            DataErrorType.queryServerError => DataErrorSource.dataError,
            DataErrorType.queryData => DataErrorSource.dataError,
            _ => DataErrorSource.dataError
        };
    }
}
