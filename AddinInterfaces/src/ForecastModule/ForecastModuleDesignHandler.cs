/*
 * Maintains workbook defined names that tie a forecast module to its dynamic range, using the
 * patterns fm_{id}_month_{n}, fm_{id}_param_… and fm_{id}_formula. Updating deletes every name
 * carrying the schema's prefixes, then names each month's column inside the formula range and
 * stores the normalized formula as a named expression. Reading back builds a ForecastModuleSchema
 * from stored metadata plus the column letters recovered from the twelve month names. The workbook
 * is resolved from the call context. Name operations go through _ctrl.NameRangesManager, and
 * failures in individual steps are mostly logged and skipped rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AddinInterfaces.Interfaces.ForecastModule;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models;
using AddinInterfaces.Models.DynamicRanges;
using AddinInterfaces.Models.ForecastModule;
using Microsoft.Office.Interop.Excel;
using ExcelRange = Microsoft.Office.Interop.Excel.Range;
using ExcelExtensions;
using Talvezo.DotNet.Infra.Abstracts;
using Talvezo.DotNet.Models.ForecastModule;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using static Talvezo.DotNet.Utils.ExceptionUtils;

namespace AddinInterfaces.ForecastModule
{
    /// <summary>
    /// <see cref="ForecastModuleDesignHandler"/> handles adding and removal of forecast modules in an Excel workbook.
    /// It greatly helps in design and schema upgrades for working with forecast modules
    /// </summary>
    public partial class ForecastModuleDesignHandler : IForecastModuleDesignHandler
    {
        /// <summary>
        /// Prepended to the normalized formula so the name refers to an expression, e.g. a
        /// normalized 'SUM(x)' is stored as '=SUM(x)'.
        /// </summary>
        const string FormulaPrefix = "=";
        /// <summary>
        /// Normalizes raw formulas and parameter text before they become part of a defined name or
        /// its definition.
        /// </summary>
        readonly IForecastModuleFunctionParser _functionParser;
        /// <summary>
        /// Supplies data storage, the name-range manager and the UI used by the methods below.
        /// </summary>
        readonly ControlObjects _ctrl;

        /// <summary>
        /// Initializes a new instance of the <see cref="ForecastModuleDesignHandler"/> class.
        /// </summary>
        /// <param name="functionParser">The function parser.</param>
        /// <param name="ctrl">The control objects.</param>
        public ForecastModuleDesignHandler(IForecastModuleFunctionParser functionParser, ControlObjects ctrl)
        {
            _functionParser = functionParser;
            _ctrl = ctrl;
        }

        /// <inheritdoc />
        public void UpdateForecastModuleMetadata(ForecastModuleSchema schema)
        {
            // A null schema is ignored. Otherwise only a missing Metadata is filled with an empty
            // instance, and existing metadata is left as it is.
            if (schema == null)
            {
                return;
            }
            schema.Metadata ??= new ForecastModuleMetadata();
        }

        /// <inheritdoc />
        public void UpdateForecastModuleNameRanges(ICallContext context, DynamicRangeSchema drSchema, ExcelRange formulaRange)
        {
            // Order matters. All names for the schema id are deleted first, so months dropped from
            // the schema or a changed formula leave no stale names. Then the month names and the
            // formula name are recreated.
            var wb = GetWorkbook(context);
            RemoveForecastModuleNameRanges(wb, drSchema.Id);
            AddForecastModuleMonthNameRanges(wb, drSchema, formulaRange);
            AddForecastModuleFormulaNameRange(context, wb, drSchema);
        }

        /// <inheritdoc />
        public void RemoveForecastModuleNameRanges(ICallContext context, int schemaId)
        {
            var wb = GetWorkbook(context);
            RemoveForecastModuleNameRanges(wb, schemaId);
        }

        /// <inheritdoc />
        public ForecastModuleSchema GetForecastModuleInfo(ICallContext context, int dynamicRangeId)
        {
            var wb = GetWorkbook(context);
            // Metadata can be null when storage has no entry for the id. The result then has null
            // Metadata but still gets the columns read from the workbook names.
            var metadata = _ctrl.DataStorage.GetDynamicRange(wb, dynamicRangeId);

            var fmSchema = new ForecastModuleSchema
            {
                Metadata = metadata?.ForecastModule,
                Columns = GetForecastModuleColumnsFromWorkbook(wb, dynamicRangeId),
            };

            return fmSchema;
        }

        /// <inheritdoc />
        public bool RemoveDetachedForecastModule(ICallContext context, _Worksheet sheet, int dynamicRangeId)
        {
            try
            {
                // The month, parameter and formula prefixes for this id are all passed. Any
                // exception is logged and reported as false instead of propagating.
                var wb = context.RunningApp.Document.AsWorkbook();
                // The names names that are deleted are the ones in the detached region, which means only if the scope isn't specified
                _ctrl.NameRangesManager.TryDeleteNames(wb, sheet, $"fm_{dynamicRangeId}_month");
                _ctrl.NameRangesManager.TryDeleteNames(wb, sheet, $"fm_{dynamicRangeId}_param");
                _ctrl.NameRangesManager.TryDeleteNames(wb, sheet, $"fm_{dynamicRangeId}_formula");
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(GetType().Name + ".RemoveDetachedForecastModule");
                return false;
            }

            return true;
        }

        /// <inheritdoc />
        public ForecastModuleSchema GetLocalSheetForecastModule(ICallContext context, _Worksheet sheet, DynamicRangeStorage drMetadata)
        {
            // Without stored metadata there is no module to describe, so null is returned instead
            // of an empty schema.
            if (drMetadata == null)
            {
                return null;
            }
            var fm = new ForecastModuleSchema
            {
                Metadata = drMetadata?.ForecastModule,
                Columns = GetForecastModuleColumnsFromWorksheet(sheet, drMetadata.Id),
            };

            return fm;
        }
        /// <summary>
        /// Looks up fm_{id}_month_1 through fm_{id}_month_12 through the supplied lookup, so the
        /// same scan serves different name sources. A month whose name is missing, spans more than
        /// one column or yields a blank letter is skipped. A failure on one month is logged and the
        /// loop continues. The list therefore keeps month order but can be shorter than twelve,
        /// e.g. names for months 1, 2 and 4 give three letters.
        /// </summary>
        private List<string> GetForecastModuleColumns(Func<string, Name> getNameRangeFunc, int dynamicRangeId)
        {
            var columns = new List<string>();
            for (int month = 1; month <= 12; month++)
            {
                try
                {
                    var curName = $"fm_{dynamicRangeId}_month_{month}";
                    var nameRange = getNameRangeFunc.Invoke(curName)?.SafeGetRange();
                    if (nameRange == null || nameRange.Columns.Count != 1)
                    {
                        continue;
                    }
                    var column = nameRange.GetFirstColumnLetter();
                    if (!string.IsNullOrWhiteSpace(column))
                    {
                        columns.Add(column);
                    }
                }
                catch (Exception ex)
                {
                    ex.LogExceptionError($"{GetType().Name}.GetForecastModuleColumns, month = {month}");
                }
            }

            return columns;
        }

        /// <summary>
        /// Every matching name is gathered first and then deleted in a single manager call as a
        /// set.
        /// </summary>
        private void RemoveForecastModuleNameRanges(Microsoft.Office.Interop.Excel.Workbook wb, int schemaId)
        {
            var namesToDelete = GetAllSchemaNames(wb, schemaId);
            _ctrl.NameRangesManager.DeleteNameRanges(wb, namesToDelete.ToHashSet());
        }

        private void AddForecastModuleMonthNameRanges(Microsoft.Office.Interop.Excel.Workbook wb,
            DynamicRangeSchema drSchema, ExcelRange formulaRange)
        {
            // Without a formula range or a forecast module schema, no month names are applied.
            if (formulaRange == null)
            {
                return;
            }
            var fm = drSchema.ForecastModuleSchema;
            if (fm == null)
            {
                return;
            }
            var schemaId = drSchema.Id;
            // Columns are used in list order, so entry n becomes month n+1. E.g. index 0 holding
            // 'C' names the part of formulaRange in column C, as returned by
            // ColumnIntersectionWithRange, fm_{id}_month_1.
            for (var monthIndex = 0; monthIndex < fm.Columns.Count; monthIndex++)
            {
                var column = fm.Columns[monthIndex];
                var monthDimension = formulaRange.ColumnIntersectionWithRange(wb.Application, column);
                var nameRange = $"fm_{schemaId}_month_{monthIndex + 1}";
                monthDimension.TryApplyNameToRange(wb.Application, nameRange);
            }
        }

        private void AddForecastModuleFormulaNameRange(ICallContext context, Microsoft.Office.Interop.Excel.Workbook wb,
            DynamicRangeSchema drSchema)
        {
            // The UI operation is ended before anything else, even when the method then returns
            // without adding a name.
            _ctrl.UI.EndOperation();
            var rawFormula = drSchema.ForecastModuleSchema?.Metadata?.RawFunction;
            if (string.IsNullOrWhiteSpace(rawFormula))
            {
                return;
            }

            var nameRange = $"fm_{drSchema.Id}_formula";
            // A raw function that normalizes to blank is logged as an error and produces no
            // formula name.
            var normalized = _functionParser.NormalizeFormula(rawFormula);
            if (string.IsNullOrWhiteSpace(normalized))
            {
                LogHelper.Error($"{nameof(AddForecastModuleFormulaNameRange)} RawFunction is empty after normalization for dynamicRangeId={drSchema.Id}");
                return;
            }

            var formula = $"{FormulaPrefix}{normalized}";
            // The name refers to formula text rather than a cell range, and an existing name with
            // this text is updated.
            _ctrl.NameRangesManager.AddOrUpdateNamedRefersTo(wb, nameRange, formula);
        }

        /// <summary>
        /// Names a row-kind parameter for one month. Its stored address is moved into the month's
        /// column, and the resulting range gets a month-specific name. A missing value, a null name
        /// or an address that yields no range all end quietly.
        /// </summary>
        private void HandleRowRangeParam(Microsoft.Office.Interop.Excel.Workbook wb, Microsoft.Office.Interop.Excel.Worksheet worksheet,
            FormulaParamAndValue param, int dynamicRangeId, string column, int monthIndex)
        {
            if (param?.ParamValue == null)
            {
                return;
            }

            var nameRange = GetForecastModuleParamNameRange(param, dynamicRangeId, monthIndex);
            if (nameRange.IsNullOrWhiteSpace())
            {
                return;
            }

            var adaptedAddress = ReplaceColumnInAddress(param.ParamValue.Value, column);
            var range = worksheet.TryCreateRangeFromAddress(adaptedAddress);
            if (range == null)
            {
                return;
            }

            range.TryApplyNameToRange(wb.Application, nameRange);
        }

        /// <summary>
        /// Column-kind parameters use the stored address unchanged and get one name per schema,
        /// with no month part.
        /// </summary>
        private void HandleColumnRangeParam(Microsoft.Office.Interop.Excel.Workbook wb, Microsoft.Office.Interop.Excel.Worksheet worksheet,
            FormulaParamAndValue param, int dynamicRangeId)
        {
            if (param?.ParamValue == null)
            {
                return;
            }

            var nameRange = GetForecastModuleParamNameRange(param, dynamicRangeId);
            if (nameRange.IsNullOrWhiteSpace())
            {
                return;
            }

            var range = worksheet.TryCreateRangeFromAddress(param.ParamValue.Value);
            if (range == null)
            {
                return;
            }

            range.TryApplyNameToRange(wb.Application, nameRange);
        }

        /// <summary>
        /// The name depends on the parameter kind. 'columnNameRange' gives fm_{id}_param_{p}_col.
        /// 'rowNameRange' with a month index above zero gives fm_{id}_month_{m}_param_{p}_row, e.g.
        /// id 7, month 3 and normalized text 'rate' give fm_7_month_3_param_rate_row. Any other
        /// kind, a null or zero month, or an exception leaves null, which the callers treat as
        /// nothing to name.
        /// </summary>
        private string GetForecastModuleParamNameRange(FormulaParamAndValue param, int schemaId, int? monthIndex = null)
        {
            string nameRange = null;
            try
            {
                var paramValue = param.ParamValue;
                var normalized = _functionParser.NormalizeParamForNameRange(param.Param);
                switch (paramValue?.FormulaParamValueKind)
                {
                    case "columnNameRange":
                        nameRange = $"fm_{schemaId}_param_{normalized}_col";
                        break;
                    case "rowNameRange" when monthIndex > 0:
                        nameRange = $"fm_{schemaId}_month_{monthIndex}_param_{normalized}_row";
                        break;
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(GetType().Name + ".GetForecastModuleParamNameRange");
            }

            return nameRange;
        }

        /// <summary>
        /// Runs three case-insensitive containment searches, one per prefix. An entry matching more
        /// than one prefix is returned only once because of Distinct.
        /// </summary>
        private IEnumerable<string> GetAllSchemaNames(Microsoft.Office.Interop.Excel.Workbook wb, int schemaId)
        {
            var monthNameRanges =
                _ctrl.NameRangesManager.GetNameValuesByPredicate(wb,
                        value => value.ContainsAnyNoCase($"fm_{schemaId}_month")).ToList();

            var paramRanges =
                _ctrl.NameRangesManager.GetNameValuesByPredicate(wb,
                        value => value.ContainsAnyNoCase($"fm_{schemaId}_param")).ToList();
            var formulaRanges =
                _ctrl.NameRangesManager.GetNameValuesByPredicate(wb,
                        value => value.ContainsAnyNoCase($"fm_{schemaId}_formula")).ToList();

            return monthNameRanges.Concat(paramRanges).Concat(formulaRanges).Distinct();
        }

        /// <summary>
        /// Every run of capital letters is replaced with the new column, e.g. 'B5:B9' with 'F'
        /// becomes 'F5:F9'.
        /// </summary>
        private string ReplaceColumnInAddress(string address, string newColumn)
        {
            string colPattern = @"[A-Z]+";
            return Regex.Replace(address, colPattern, newColumn);
        }

        /// <summary>
        /// Resolves the workbook from the running application's document held by the call context.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Workbook GetWorkbook(ICallContext context)
        {
            return context.RunningApp.Document.AsWorkbook();
        }
    }
}
