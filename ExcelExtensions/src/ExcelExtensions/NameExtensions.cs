/*
 * Helpers for workbook defined names. They delete a name without throwing, and check from its
 * RefersTo text whether it points to a given sheet or to a sheet that no longer exists. Each
 * returns false on null input or after a logged exception.
 */
using System;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using Microsoft.Office.Interop.Excel;
using static Talvezo.DotNet.Utils.ExceptionUtils;

namespace ExcelExtensions
{
    public static class NameExtensions
    {
        /// <summary>
        /// Excel's error text, which replaces the sheet part of a reference whose sheet was
        /// deleted.
        /// </summary>
        private const string DeletedSheetName = "#REF!";

        /// <summary>
        /// True only when a non-null name was deleted; false for null or after a logged failure.
        /// </summary>
        public static bool SafeDelete(this Name name)
        {
            try
            {
                if (name != null)
                {
                    LogHelper.Info($"Try to delete named range {name.Name}");
                    name.Delete();
                    return true;
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(SafeDelete));
            }

            return false;
        }

        public static bool ContainsSheetName(this Name name, string sheetName)
        {
            try
            {
                string refersToString = name?.RefersTo?.ToString() as string;
                // A sheet name is quoted in a reference when it needs quoting, so both forms are
                // checked; each check includes the separator after the name, so "Sheet1" does not
                // match references to "Sheet10".
                return !string.IsNullOrEmpty(refersToString) &&
                       (refersToString.StartsWith("='" + sheetName + "'!") || refersToString.StartsWith("=" + sheetName + "!") || refersToString.StartsWith("=" + sheetName + ":"));
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(ContainsSheetName));
            }

            return false;
        }

        /// <summary>
        /// Matches RefersTo text that starts with "=#REF!", as in a name whose target sheet was
        /// removed.
        /// </summary>
        public static bool ContainsDeletedSheetName(this Name name)
        {
            try
            {
                string refersToString = name?.RefersTo?.ToString() as string;
                return !string.IsNullOrEmpty(refersToString) &&
                       refersToString.StartsWith("=" + DeletedSheetName);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(ContainsSheetName));
            }

            return false;
        }
    }
}
