/*
 * Declares the operations on Excel defined names: writing values held in names, pointing names at
 * ranges or formulas, renaming and deleting them singly or in bulk, and finding them by name,
 * value, prefix, regex, predicate, worksheet or cell range. Every member except TrySetValue and
 * GetValue takes the Interop Workbook as its first argument; those two take an ICallContext
 * instead. Queries return IEnumerable, HashSet, List or Dictionary results, or a single Name.
 */
using Microsoft.Office.Interop.Excel;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AddinInterfaces.Interfaces.NameRanges
{
    public interface INameRangesManager
    {
        bool SetNamedValue(Workbook workbook, string namedRange, string value);
        /// <summary>
        /// Defaults declared here, such as maxRetries = 5, are the ones a caller gets through this
        /// interface, because C# takes default arguments from the static type at the call site, not
        /// from the implementing class.
        /// </summary>
        bool SetNamedValueWithRetry(Workbook workbook, string namedRange, string value, int maxRetries = 5);
        bool TryDeleteName(Workbook workbook, string namedRange);
        bool SafeDelete(Workbook workbook, Name name);
        /// <summary>
        /// clearContents defaults to true, so a two-argument call passes true.
        /// </summary>
        bool SafeDeleteName(Workbook workbook, string namedRange, bool clearContents = true);
        void DeleteNameRanges(Workbook workbook, HashSet<string> namedRanges);
        bool TrySetValue<T>(ICallContext context, string name, T value);
        T GetValue<T>(ICallContext context, string name);
        bool SetCellByNamedRange(Workbook workbook, Worksheet worksheet, string namedRange, Range range);
        /// <summary>
        /// refersToList is a set, so duplicate references collapse before the call;
        /// cleanUndefinedRef defaults to true.
        /// </summary>
        void AddOrCreateRangeToNamedRange(Workbook workbook, string namedRangeName, HashSet<string> refersToList, string worksheetName, bool cleanUndefinedRef = true);
        bool AddOrUpdateNamedRefersToR1C1(Workbook workbook, string namedRange, object refersToR1C1);
        bool AddOrUpdateNamedRefersTo(Workbook workbook, string namedRange, object refersTo);
        bool AddOrUpdateNamedValue(Workbook workbook, string name, string value);
        bool TryAddNamedValue(Workbook workbook, string name, string value);
        bool SafeRenameName(Workbook workbook, string oldName, string newName);
        /// <summary>
        /// Worksheet derives from _Worksheet in the Excel interop assembly, so a Worksheet-typed
        /// argument binds to the next overload and a _Worksheet-typed one binds here; contains
        /// defaults to false in both.
        /// </summary>
        void TryDeleteNames(Workbook workbook, _Worksheet worksheet, string namedRange, bool contains = false);
        void TryDeleteNames(Workbook workbook, Worksheet worksheet, string namedRange, bool contains = false);
        bool IsExistsNamedValueContains(Workbook workbook, _Worksheet worksheet, string substring);
        IEnumerable<string> GetAllWorksheetsNameValues(Workbook workbook);
        void ClearNameCache(Workbook workbook);
        bool CleanRefNamesAndPrimeCache(Workbook workbook);
        /// <summary>
        /// In this overload the token allows cancellation, and onScanProgress and onDeleteProgress
        /// are each called with two integers.
        /// </summary>
        bool CleanRefNamesAndPrimeCache(Workbook workbook, System.Threading.CancellationToken cancellationToken, System.Action<int, int> onScanProgress, System.Action<int, int> onDeleteProgress);
        IEnumerable<string> GetAllWorkbookNameValues(Workbook workbook);
        int GetWorkbookNamesCount(Workbook workbook);
        IEnumerable<string> GetNameValuesByPredicate(Workbook workbook, System.Func<string, bool> predicate);
        void SyncWorksheetNames(Workbook workbook, _Worksheet worksheet);
        bool DoesWorkbookContainName(Workbook workbook, string prefix);
        IEnumerable<Name> GetNamesByPredicate(Workbook workbook, System.Func<string, bool> predicate);
        IEnumerable<Name> GetNamesByNameRegex(Workbook workbook, Regex regex);
        IEnumerable<Models.NameWithValue> GetNamesWithValuesByValueRegex(Workbook workbook, Regex regex);
        string TryGetNamedValueAsString(Workbook workbook, string namedRange);
        bool DoesNameRefersToRange(Workbook workbook, string namedRange);
        Name TryGetWorksheetName(Workbook workbook, string worksheetName, string name);
        HashSet<string> GetRangeNames(Workbook workbook, Range range);
        Dictionary<string, HashSet<string>> GetRangeNamesMappings(Workbook workbook);
        List<string> GetNamesRangesFromRange(Workbook workbook, Range range, Regex matchingRegex = null);
        IEnumerable<Name> GetWorksheetNamesByRegex(Workbook workbook, _Worksheet worksheet, string pattern);
        IEnumerable<Name> GetWorksheetNamesByPrefix(Workbook workbook, _Worksheet worksheet, string prefix);
        IEnumerable<Name> GetWorksheetNamesByPredicate(Workbook workbook, Worksheet worksheet, System.Func<string, bool> predicate);
        bool SyncNameFromWorkbook(Workbook workbook, string namedRange);
        bool SetExTableHeaderName(Workbook workbook, Worksheet worksheet, Range headerCell, string internalHeaderName);
    }
}
