using System.Collections.Generic;
using AddinInterfaces.Models;
using Talvezo.DotNet.Utils;
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.Draw;

/// <summary>
/// Defined-name ownership of the legacy table-widget header cells.
/// </summary>
public static class LegacyTableHeaderNames
{
    /// <summary>
    /// The table's header names by 1-based relative column: workbook names (sheet scope
    /// stripped) that pass the table-name check, are not broken, and refer to a single cell
    /// on the header row of the table's sheet. Returns null when reading a name throws.
    /// </summary>
    public static List<KeyValuePair<int, string>> Collect(Workbook workbook, ListObject table)
    {
        var result = new List<KeyValuePair<int, string>>();
        var header = table.HeaderRowRange;
        var headerRow = header.Row;
        var headerColumn = header.Column;
        var columnCount = header.Columns.Count;
        var sheetName = header.Worksheet.Name;

        // Each name is read inside its own try so that a COM failure is caught per name.
        foreach (Name n in workbook.Names)
        {
            try
            {
                var name = LegacyStampNewImplGate.StripSheetScope(n.Name);
                // The check runs on the scope-stripped name, so sheet-scoped and workbook-scoped
                // copies are treated alike.
                if (!LegacyStampNewImplGate.IsDrTableName(name))
                    continue;

                var refersTo = n.RefersTo as string;
                // A #REF! name is skipped before RefersToRange is read.
                if (IsBrokenReference(refersTo))
                    continue;

                var rng = n.RefersToRange;
                if (rng == null || rng.Count != 1 || rng.Row != headerRow
                    || !string.Equals(rng.Worksheet.Name, sheetName, System.StringComparison.Ordinal))
                    continue;

                // Converts to a 1-based column within the header: header at column C with name at
                // E gives 3.
                var relative = rng.Column - headerColumn + 1;
                if (relative >= 1 && relative <= columnCount)
                    result.Add(new KeyValuePair<int, string>(relative, name));
            }
            catch (System.Exception ex)
            {
                ExceptionUtils.LogExceptionWarn(ex, "LegacyTableHeaderNames.Collect");
                // Null, not a partial list, tells the caller that the scan could not be completed.
                return null;
            }
        }

        return result;
    }

    /// <summary>
    /// Null counts as not broken. The match ignores case.
    /// </summary>
    public static bool IsBrokenReference(string refersTo)
        => refersTo != null && refersTo.IndexOf("#REF!", System.StringComparison.OrdinalIgnoreCase) >= 0;
}
