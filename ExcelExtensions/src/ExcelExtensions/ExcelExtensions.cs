/*
 * Extension helpers over the Excel interop object model and parsed formulas. The formula helpers
 * scan an ExcelFormula's token list and pair each matching function token with the value of the
 * token right after it. The sheet helpers walk the 1-based Sheets collection and pass worksheet
 * names to a shared WorksheetsNamesProvider to pick a unique name. The chart and range helpers
 * wrap single COM calls in try/catch, log any exception and return null or false instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TalveZo.DotNet.Infra.Services;
using ExcelFormulaParser;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using Microsoft.Office.Interop.Excel;
using static Talvezo.DotNet.Utils.ExceptionUtils;

namespace ExcelExtensions
{
    public static class ExcelExtensions
    {
        /// <summary>
        /// One provider instance is shared by every GetNextSheetName call, so it is created once
        /// with the class.
        /// </summary>
        private static readonly WorksheetsNamesProvider _worksheetNamesProvider = new WorksheetsNamesProvider();

        /// <summary>
        /// Picks the function argument separator from the current thread's culture. A comma decimal
        /// separator gives ";" so that arguments do not collide with decimals, and any other
        /// decimal separator gives ",". For example, with a culture whose decimal separator is ","
        /// the method returns ";".
        /// </summary>
        public static string GetFunctionsSeparator()
        {
            return (Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",") ? ";" : ",";
        }

        public static List<ExcelFormulaToken> GetOperands(this ExcelFormula excelFormula)
        {
            return excelFormula.Where(b => b.Type == ExcelFormulaTokenType.Operand).ToList();
        }

        public static ExcelFormulaToken FirstFunctionByName(this ExcelFormula excelFormula, string name)
        {
            return excelFormula.FirstOrDefault(b => b.Type == ExcelFormulaTokenType.Function && b.Value.CmpNoCase(name));
        }

        /// <summary>
        /// Returns the first function token whose value matches name, together with the value of
        /// the token directly after it. The second item is null when the match is the last token,
        /// and both items are null when nothing matches.
        /// </summary>
        public static Tuple<ExcelFormulaToken, string> FirstFunctionByNameNextValue(this ExcelFormula excelFormula, string name)
        {
            for (int i = 0; i < excelFormula.Count; i++)
            {
                ExcelFormulaToken token = excelFormula[i];
                if (token.Type == ExcelFormulaTokenType.Function && token.Value.CmpNoCase(name))
                {
                    int nextIndex = i + 1;
                    return new Tuple<ExcelFormulaToken, string>(token, nextIndex < excelFormula.Count ? excelFormula[nextIndex].Value : null);
                }
            }
            return new Tuple<ExcelFormulaToken, string>(null, null);
        }

        /// <summary>
        /// Concatenates the per-name results in the order of names, so the list is grouped by name
        /// rather than by position in the formula. A name given twice yields its matches twice.
        /// </summary>
        public static FunctionExtractResultList AllFunctionsByNames(this ExcelFormula excelFormula, IEnumerable<string> names)
        {
            FunctionExtractResultList result = new FunctionExtractResultList() { Formula = excelFormula };

            foreach (var name in names)
            {
                result.AddRange(AllFunctionsByName(excelFormula, name));
            }
            return result;
        }

        /// <summary>
        /// Unlike FirstFunctionByNameNextValue, this keeps every match in formula order. It stores
        /// the following token's value as FirstParam, or null when the match is at the end of the
        /// formula.
        /// </summary>
        public static FunctionExtractResultList AllFunctionsByName(this ExcelFormula excelFormula, string name)
        {
            FunctionExtractResultList result = new FunctionExtractResultList() { Formula = excelFormula };

            for (int i = 0; i < excelFormula.Count; i++)
            {
                ExcelFormulaToken token = excelFormula[i];
                if (token.Type == ExcelFormulaTokenType.Function && token.Value.CmpNoCase(name))
                {
                    int nextIndex = i + 1;
                    result.Add(new FunctionExtractResult() { Token = token, FirstParam = nextIndex < excelFormula.Count ? excelFormula[nextIndex].Value : null });
                }
            }
            return result;
        }

        /// <summary>
        /// Lazily yields the names of worksheets only; sheets that are not a Worksheet, such as
        /// chart sheets, fail the cast and are skipped. sheets.Count is re-read on each pass of the
        /// loop.
        /// </summary>
        public static IEnumerable<string> GetAllSheetNames(this Sheets sheets)
        {
            for (int i = 1; i <= sheets.Count; i++)// get sheet name by index (start from 1)
            {
                Worksheet innerTemplateSheet = sheets[i] as Worksheet;
                if (innerTemplateSheet != null)
                {
                    yield return innerTemplateSheet.Name;
                }
            }
        }

        /// <summary>
        /// Same walk as GetAllSheetNames, but yields the Worksheet objects whose name starts with
        /// templatePrefix, using the culture-sensitive, case-sensitive string.StartsWith. Nothing
        /// runs until the result is enumerated.
        /// </summary>
        public static IEnumerable<Worksheet> GetSheetsStartWithString(this Sheets sheets, string templatePrefix)
        {
            for (int i = 1; i <= sheets.Count; i++)// get sheet name by index (start from 1)
            {
                Worksheet innerTemplateSheet = sheets[i] as Worksheet;
                if (innerTemplateSheet != null && innerTemplateSheet.Name.StartsWith(templatePrefix))
                {
                    yield return innerTemplateSheet;
                }
            }
        }

        public static string GetNextSheetName(this Sheets sheets, string prefix, bool addCounter = true)
        {
            // The lazy name sequence is turned into a list before the provider sees it; prefix and
            // addCounter are passed through unchanged.
            var allNames = GetAllSheetNames(sheets);
            return _worksheetNamesProvider.GetUniqueSheetName(allNames.ToList(), prefix, addCounter);
        }

        /// <summary>
        /// Reads the name of the ChartObject that contains the chart. Returns null for a null
        /// chart, and also when reading fails, in which case the exception is logged.
        /// </summary>
        public static string TryGetName(this Chart chart)
        {
            try
            {
                if (chart == null)
                {
                    return null;
                }

                return (chart.Parent as ChartObject).Name;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryGetName));
            }
            return null;
        }

        /// <summary>
        /// Assigns name to the containing ChartObject and returns the name read back afterwards, so
        /// callers can compare it with what they asked for. A null result means a null chart or a
        /// logged failure.
        /// </summary>
        public static string TryRenameChart(this Chart chart, string name)
        {
            try
            {
                if (chart == null)
                {
                    return null;
                }

                ChartObject obj = chart.Parent as ChartObject;
                obj.Name = name;
                return obj.Name;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError($"{nameof(TryRenameChart)} {name}");
            }
            return null;
        }

        public static string TryGetChartTitle(this Chart chart)
        {
            try
            {
                // HasTitle is checked before ChartTitle is touched, so a chart without a title
                // returns null instead of going through the catch.
                if (chart == null || !chart.HasTitle || chart.ChartTitle == null)
                {
                    return null;
                }

                return chart.ChartTitle.Text;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryGetChartTitle));
            }
            return null;
        }

        /// <summary>
        /// Activates the containing ChartObject when the parent is one, and logs any failure. Every
        /// path returns null.
        /// </summary>
        public static string TrySelect(this Chart chart)
        {
            try
            {
                ChartObject obj = chart.Parent as ChartObject;
                obj?.Activate();
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TrySelect));
            }
            return null;
        }

        /// <summary>
        /// Selects the chart once, then tries CopyPicture up to retires times and stops at the
        /// first success. Each failed try is logged as a warning and followed by a 100 ms pause;
        /// with the default of 3, a chart that never copies costs three tries and about 300 ms,
        /// then returns false. A retires value of 0 or less makes no attempt and returns false.
        /// </summary>
        public static bool TryCopyAsPicture(this ChartObject chart, int retires = 3)
        {
            bool copied = false;
            try
            {
                if (chart == null)
                {
                    return false;
                }

                chart.Select();

                for (int i = 0; i < retires; i++)
                {
                    try
                    {
                        chart.CopyPicture(XlPictureAppearance.xlScreen, XlCopyPictureFormat.xlPicture);
                        copied = true;
                        break;
                    }
                    catch (Exception ex)
                    {
                        ex.LogExceptionWarn(nameof(TryCopyAsPicture));
                    }

                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryCopyAsPicture));
            }
            return copied;
        }

        /// <summary>
        /// Looks up a range from address text such as "A1" via get_Range. Any failure, including an
        /// address that cannot be parsed, is logged and gives null.
        /// </summary>
        public static Range TryGetRange(this Worksheet worksheet, string cellId)
        {
            try
            {
                return worksheet.get_Range(cellId);
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(TryGetRange));
            }

            return null;
        }
    }
}
