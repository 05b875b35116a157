using System;
using Talvezo.DotNet.Infra;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils.WinForms;
using Microsoft.Office.Interop.Excel;

namespace ExcelExtensions
{
    /// <summary>
    /// Extension methods for tearing down a SelectionHelper without letting a failure reach the
    /// caller.
    /// </summary>
    public static class SelectionHelpers
    {
        /// <summary>
        /// Safely closes the SelectionHelper object by invoking its Clear method.
        /// Catches and logs any exceptions that occur during the Clear operation.
        /// </summary>
        /// <param name="helper">The SelectionHelper instance to close. Can be null.</param>
        public static void SafeClose(this SelectionHelper helper)
        {
            if (helper == null)
            {
                return;
            }
            try
            {
                helper.Clear();
            }
            catch (Exception e)
            {
                // A failing Clear is logged and swallowed, so the caller never sees the exception.
                ExceptionUtils.LogExceptionError(e);
            }
        }
    }
}
