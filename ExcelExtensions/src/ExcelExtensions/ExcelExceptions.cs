/*
 * Tests an exception's HResult against the NAME_NOT_FOUND code that the named-range lookups use to
 * recognize a missing name.
 */
using System;

namespace ExcelExtensions
{
    public static class ExcelExceptions
    {
        #region Microsoft.Office.Interop.Excel
        public const int NAME_NOT_FOUND = (-2146827284);

        public static bool IsNameNotFound(this Exception e)
        {
            return e.HResult == NAME_NOT_FOUND;
        }

        #endregion
    }
}
