/*
 * Deletes one conditional format without throwing, reporting success as a bool and logging any
 * failure.
 */
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;

namespace ExcelExtensions
{
    public static class ConditionalFormattingExtensions
    {
        public static bool TryDelete(this Microsoft.Office.Interop.Excel.FormatCondition format)
        {
            try
            {
                // A null format returns false without logging. A Delete that throws is logged and
                // also returns false.
                if (format == null)
                {
                    return false;
                }
                format.Delete();
                return true;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, $"{nameof(TryDelete)} FormatCondition");
            }
            return false;
        }
    }
}
