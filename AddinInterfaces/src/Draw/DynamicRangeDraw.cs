/*
 * Draws dynamic ranges in an Excel workbook and keeps them in shape. A dynamic range is a pair of
 * id-suffixed workbook names: a list band of data rows and an optional formula band.
 * RedrawDynamicRange validates the range, resizes both bands to the data row count, writes list
 * values in column batches, then drags or re-maps formulas; PostDraw stores the final ranges on
 * the schema. RemoveDynamicRangeAbsoluteRows later plans zero-suppression deletes for every range
 * and then deletes the rows with an upward shift while calculation is manual. A short-lived
 * per-sheet cache of band column spans is shared by the structural-column helpers used when
 * resizing and deleting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Interfaces.ForecastModule;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Comparer;
using AddinInterfaces.Models.DynamicRanges;
using AddinInterfaces.Models.Errors;
using AddinInterfaces.Models.ForecastModule;
using AddinInterfaces.Models.Performance;
using AddinInterfaces.Models.Refresh;
using Talvezo.DotNet.Infra.Constants;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Models.DynamicRanges;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.Models;
using ExcelExtensions;
using FeatureFlags = ExcelExtensions.FeatureFlags;
using Microsoft.Office.Interop.Excel;
using Workbook = Microsoft.Office.Interop.Excel.Workbook;
using Worksheet = Microsoft.Office.Interop.Excel.Worksheet;

namespace AddinInterfaces.Draw
{
    /// <summary>
    /// The band-span cache is the only field that changes after construction, so redraws made
    /// through the same instance share it.
    /// </summary>
    public class DynamicRangeDraw
    {
            private readonly ICalculationModeSwitcher _calculationModeSwitcher;
            private readonly IDynamicRangeNameRangesService _dynamicRangeNameRangesService;
            private readonly IForecastModuleDesignHandler _forecastModuleDesignHandler;
            private readonly ControlObjects _ctrl;
            /// <summary>
            /// Span lists younger than this many seconds are reused. For example, a sheet swept at
            /// t=0 is served from the cache at t=14.9 and swept again at t=15.
            /// </summary>
            private const int BandSpansCacheTtlSeconds = 15;

            /// <summary>
            /// Key is "&lt;workbook full name&gt;::&lt;sheet name&gt;", compared
            /// case-insensitively. Value is the UTC sweep time plus one (first column, last column)
            /// pair for each list or formula name found on that sheet.
            /// </summary>
            private readonly Dictionary<string, (DateTime sweptAt, List<(int first, int last)> spans)> _sheetBandSpans =
                new Dictionary<string, (DateTime sweptAt, List<(int first, int last)> spans)>(StringComparer.OrdinalIgnoreCase);

        public DynamicRangeDraw(IDynamicRangeNameRangesService dynamicRangeNameRangesService, IForecastModuleDesignHandler forecastModuleDesignHandler, ControlObjects ctrl)
        {
            _dynamicRangeNameRangesService = dynamicRangeNameRangesService;
            _forecastModuleDesignHandler = forecastModuleDesignHandler;
            _ctrl = ctrl;
            // The switcher is read from ctrl once, so ctrl must be non-null here, and a switcher
            // ctrl exposes later is not seen by this instance.
            _calculationModeSwitcher = _ctrl.CalculationModeSwitcher;
        }

        /// <summary>
        /// Names the selected list and formula ranges after the schema id, refreshes the name-range
        /// service and the stored metadata, and returns false if any step throws (the exception is
        /// logged). A null range is skipped, not renamed.
        /// </summary>
        public bool CreateDynamicRange(ICallContext context, DynamicRangeSchema schema,
            SelectedRange listRange, SelectedRange formulaRange)
        {
            try
            {
                // Every other lookup in this class rebuilds these names as prefix plus id, so this
                // naming scheme must stay the same everywhere.
                listRange?.Rename($"{DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST}{schema.Id}");
                formulaRange?.Rename($"{DynamicRangeConstants.DR_DYNAMIC_RANGE_FORMULA}{schema.Id}");
                _dynamicRangeNameRangesService?.UpdateDynamicRangeNameRanges(context, schema);
                // This runs even when the name-range service is null, because that call is
                // null-conditional.
                UpdateDynamicRangeMetadataWithForecastModule(context, schema);
                return true;
            }
            catch (System.Exception ex)
            {
                ex.LogExceptionError(nameof(CreateDynamicRange));
            }

            return false;
        }

        /// <summary>
        /// Pushes the forecast module metadata first. Then, if storage already has an entry for
        /// this id, rewrites it with the schema's name and forecast metadata while carrying the
        /// stored user settings forward. When there is no stored entry, nothing is written.
        /// </summary>
        private void UpdateDynamicRangeMetadataWithForecastModule(ICallContext context, DynamicRangeSchema schema)
        {
            _forecastModuleDesignHandler.UpdateForecastModuleMetadata(schema.ForecastModuleSchema);
            var existing = _ctrl.DataStorage.GetDynamicRange(context.RunningApp.Document.AsWorkbook(), schema.Id);

            if (existing != null)
            {
                // A new storage object replaces the old one, so every setting must be copied here
                // explicitly; a field left out of the initializer is lost.
                _ctrl.DataStorage.UpdateDynamicRange(context.RunningApp.Document, new DynamicRangeStorage
                {
                    Id = schema.Id,
                    Name = schema.Name,
                    SuppressZeros = existing.SuppressZeros,
                    DisableCategoryUpdate = existing.DisableCategoryUpdate,
                    ForecastModule = schema.ForecastModuleSchema?.Metadata,
                    DisablePlanningMode = existing.DisablePlanningMode,
                    PreserveStaticValues = existing.PreserveStaticValues,
                    AdditionalData = existing.AdditionalData,
                });
            }
        }

        /// <summary>
        /// Looks up the two named ranges for the id and wraps them for the caller. Returns false
        /// when the id has no list name or the list name resolves to nothing.
        /// </summary>
        public bool GetDynamicRangeInfo(ICallContext context, int id, ref SelectedRange selectedListRange, ref SelectedRange selectedFormulaRange)
        {
            try
            {
                // Both outputs are reset before any check, so an early false never leaves the
                // caller's previous ranges in place.
                selectedListRange = null;
                selectedFormulaRange = null;
                if (!IsDynamicRangeExists(context, id))
                    return false;

                var app = context.RunningApp.App.AsExcelApp();


                var listRange = app.GetCellByNamedRange($"{DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST}{id}");
                var formulaRange = app.GetCellByNamedRange($"{DynamicRangeConstants.DR_DYNAMIC_RANGE_FORMULA}{id}");

                if (listRange.IsNullOrEmpty())
                    return false;

                // The formula range may be null or empty; it is wrapped anyway, since a dynamic
                // range can exist without a formula band.
                selectedListRange = new SelectedRange(listRange);
                selectedFormulaRange = new SelectedRange(formulaRange);
            }
            catch (System.Exception ex)
            {
                ex.LogExceptionError(nameof(GetDynamicRangeInfo));
            }

            return true;
        }

        public void UpdateForecastModuleNameRanges(ICallContext context, DynamicRangeSchema drSchema, Range formulaRange)
        {
            _forecastModuleDesignHandler.UpdateForecastModuleNameRanges(context, drSchema, formulaRange);
        }

        public ForecastModuleSchema GetForecastModuleInfo(ICallContext context, int dynamicRangeId)
        {
            return _forecastModuleDesignHandler.GetForecastModuleInfo(context, dynamicRangeId);
        }

        /// <summary>
        /// Always returns a DynamicRangeData with Id set. It holds the current list rows when the
        /// range exists, and no rows when it does not or when reading fails.
        /// </summary>
        public DynamicRangeData GetExistingDynamicRangeData(ICallContext context, int id)
        {
            DynamicRangeData dr= new DynamicRangeData();
            try
            {
                dr.Id = id;
                if (!IsDynamicRangeExists(context, id))
                    return dr;

                var listRange = context.RunningApp.App.AsExcelApp().GetCellByNamedRange($"{DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST}{id}");
                return GetExistingDynamicRangeData(listRange, id, dr);
            }
            catch (System.Exception ex)
            {
                ex.LogExceptionError(nameof(GetExistingDynamicRangeData));
            }

            return dr;
        }

        /// <summary>
        /// Reads the list band top to bottom, so entry i of the result holds the values of band row
        /// i + 1. A null or empty range gives an object with no rows.
        /// </summary>
        public DynamicRangeData GetExistingDynamicRangeData(Range listRange, int id, DynamicRangeData dynamicRangeData = null)
        {
            if (dynamicRangeData == null)
                dynamicRangeData = new DynamicRangeData()
                {
                    Id = id
                };

            try
            {
                if (listRange.IsNullOrEmpty()) return dynamicRangeData;

                // Rows.Count is read on each pass, which means one COM call per row on top of the
                // cell reads.
                for (var r = 1; r <= listRange.Rows.Count; r++)
                {
                    var dataObjectList = GetDataObjectListFromRow(listRange, r);
                    dynamicRangeData.Add(dataObjectList);
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(GetExistingDynamicRangeData));
            }

            return dynamicRangeData;
        }

        /// <summary>
        /// Builds one row's values from its 1-based row index within the range, in column order.
        /// </summary>
        public DataObjectList GetDataObjectListFromRow(Range listRange, int row)
        {
            var dataObjectList = new DataObjectList();
            for (var i = 1; i <= listRange.Columns.Count; i++)
            {
                var cell = (Range)listRange[row, i];
                // A blank cell becomes "", so blank cells and empty strings give equal row keys
                // when rows are compared for the formula mapping.
                dataObjectList.Add(cell?.Value2 ?? "");
            }

            return dataObjectList;
        }

        /// <summary>
        /// Captures one formula-band row as CellContent items, one per column. Formula text is
        /// recorded only for cells that hold a formula; the value is always recorded, with null
        /// turned into "". If a cell throws, the list built so far is returned.
        /// </summary>
        public List<CellContent> GetCellContentListFromRow(Range formulaRange, int row)
        {
            var cellContents = new List<CellContent>();
            try
            {
                for (var i = 1; i <= formulaRange.Columns.Count; i++)
                {
                    var cell = (Range)formulaRange[(object)row, (object)i];
                    var cellContent = new CellContent();
                    if (cell.HasFormulaValue())
                    {
                        cellContent.FormulaR1C1 = cell.FormulaR1C1;
                        cellContent.Formula = cell.Formula;
                    }

                    cellContent.Value = cell.Value2 ?? "";
                    cellContents.Add(cellContent);
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError($"{GetType().Name}.{nameof(GetCellContentListFromRow)}, row = {row}");
            }

            return cellContents;
        }

        /// <summary>
        /// Main redraw. Validation decides the action: stop, no data, keep existing rows, or write
        /// new data. Hidden band rows may then be revealed; the bands are resized to the data
        /// count; list values are written; formulas are either dragged from a template row or, in
        /// forecast mode, restored per data key from a mapping taken before the resize. Protection
        /// is restored and PostDraw runs on every path after validation.
        /// </summary>
        public bool RedrawDynamicRange(ICallContext context, DynamicRangeSchema dynamicRangeSchema, bool isForecastMode)
        {
            LogHelper.Info($"RedrawDynamicRange entered, id={dynamicRangeSchema?.Id} name={dynamicRangeSchema?.Name} forecastMode ={isForecastMode}");
            var status = true;
            var sw = Stopwatch.StartNew();
            // This may be null when no summary exists for this id; every later use is
            // null-conditional.
            var performanceSummary = _ctrl.PerformanceManager.GetLastSummary(context)?.Refresh?.DynamicRangesRefreshSummary?.GetById(dynamicRangeSchema.Id);
            DynamicRangeData dynamicRangeData = null;
            DynamicRangeData existingData = null;
            Range listRange = null;
            Range formulaRange = null;
            string listNameRange = null;
            string formulaNameRange = null;

            // Fills every ref argument: the server data, the current sheet data, both ranges and
            // both name strings. The returned action drives all the branches below.
            var action = PreDrawPreparationsAndValidation(context, dynamicRangeSchema, ref dynamicRangeData,
                ref existingData,
                ref listRange, ref formulaRange, ref listNameRange, ref formulaNameRange);

            // This return happens before the try block, so neither reprotection nor PostDraw runs
            // on it.
            if (action == DynamicRangePostValidationAction.StopHandling)
            {
                LogHelper.Warn($"RedrawDynamicRange failed validation, forecastMode ={isForecastMode}");
                return false;
            }

            // Only the list band's sheet is unprotected here. A formula band on another sheet
            // keeps its protection state.
            var protectionHelper = new ProtectionHelper(listRange.TryGetParentSheet());
            try
            {
                protectionHelper.TryUnprotect();
                // When this flag is on, hidden rows inside the bands are made visible before any
                // rows are resized or written.
                if (FeatureFlags.DynamicRangeFeatureFlags.IsUnhideBandRowsBeforeSuppressEnabled)
                {
                    UnhideBandRows(listRange, formulaRange, dynamicRangeSchema.Id);
                }

                // With no data and data clearing enabled, the bands collapse to one row that shows
                // "No data available". The finally block still reprotects the sheet and runs
                // PostDraw.
                if (action == DynamicRangePostValidationAction.NoData)
                {
                    return DeleteAllButFirstRow(context, dynamicRangeSchema, listRange, listNameRange, formulaRange, formulaNameRange);
                }

                // The row count is captured before resizing, because DragFormulaRangeRows picks
                // its template row from it: with the flag off, one initial row means last-row
                // template, more than one means first-row template.
                var numOfInitialFormulaRows = formulaRange?.Rows.Count ?? 0;
                DynamicRangeDataToFormulasMapping dynamicRangeDataToFormulasMapping = null;
                // The mapping pairs each current list row with its current formula row before
                // resizing, so each data key's formulas can be re-applied after the rows are
                // rewritten in a new order.
                if (isForecastMode && formulaRange != null)
                {
                    dynamicRangeDataToFormulasMapping =
                        CreateDynamicRangeDataToFormulasMapping(listRange, formulaRange, dynamicRangeSchema.Id);
                }

                // DoNotCreateNewData is returned while the category is frozen. It leaves the list
                // rows and their values untouched, so only the formula handling below runs.
                if (action != DynamicRangePostValidationAction.DoNotCreateNewData)
                {
                    var (adjustedListRange, adjustedFormulaRange, successAdjustRows) =
                        AdjustDynamicRangesRows(context, listRange, formulaRange, dynamicRangeData, listNameRange, formulaNameRange);

                    // Cancellation during resizing also ends here, because AdjustDynamicRangesRows
                    // reports it as a failure.
                    if (!successAdjustRows)
                    {
                        LogHelper.Error($"RedrawDynamicRange failed adjusting rows for listRange and formulaRange, forecastMode ={isForecastMode}");
                        return false;
                    }

                    // The resized ranges replace the originals, so the fill and drag steps below,
                    // and PostDraw, all work on the new geometry.
                    listRange = adjustedListRange;
                    formulaRange = adjustedFormulaRange;

                    performanceSummary?.StartFillListData();
                    // Data is written only after the resize, so the list band has exactly as many
                    // rows as dynamicRangeData.
                    FillDynamicListDataBulkWrite(dynamicRangeData, listRange, dynamicRangeSchema?.Fields);
                    performanceSummary?.StopFillListData();
                    LogHelper.Info(
                        $"RedrawDynamicRange [{dynamicRangeSchema?.Id}] FillDynamicListDataBulkWrite took {performanceSummary?.FillListDataTime}s (rows={listRange?.Rows?.Count}, cols={listRange?.Columns?.Count})");
                }

                if (formulaRange != null)
                {
                    // True only for an anchor-floored band: both flags are on, new data was
                    // written, there is at most one data row, and both bands are exactly 2 rows.
                    // For example, a single server row drawn with its anchor buffer row gives
                    // 2-row bands, and this is true.
                    var isFormulaBandInMiddle = FeatureFlags.DynamicRangeFeatureFlags.IsStackedBandFixEnabled
                        && FeatureFlags.DynamicRangeFeatureFlags.IsAnchorRowEnabled
                        && action != DynamicRangePostValidationAction.DoNotCreateNewData
                        && (dynamicRangeData?.Count ?? 0) <= 1
                        && formulaRange.TryGetRowsCount() == 2
                        && listRange.TryGetRowsCount() == 2;

                    // Forecast mode drags only the formulas of the template row across the band,
                    // then overwrites each row from the key-to-formulas mapping taken before the
                    // resize.
                    if (isForecastMode)
                    {
                        if (!isFormulaBandInMiddle)
                        {
                            // The drag is skipped on an anchor-floored band, which would otherwise
                            // copy formulas into its buffer row.
                            DragFormulaRangeRows(formulaRange, numOfInitialFormulaRows, onlyFormulas: true,
                                clearContentForNonFilledColumns: true);
                        }

                        performanceSummary?.StartFillFormulasData();
                        FillDynamicFormulasDataBulkWrite(dynamicRangeDataToFormulasMapping, listRange, formulaRange);
                        performanceSummary?.StopFillFormulasData();
                        LogHelper.Info(
                            $"RedrawDynamicRange [{dynamicRangeSchema?.Id}] FillDynamicFormulasData took {performanceSummary?.FillFormulasDataTime}s");
                    }
                    else
                    {
                        // Outside forecast mode, an anchor-floored band is never dragged. It is
                        // only healed when its formulas sit on the second row.
                        if (isFormulaBandInMiddle)
                        {
                            // Offset 1 means the formulas are on the second row of the 2-row band.
                            // The last-row template is applied upward, and then the buffer row is
                            // cleared.
                            if (formulaRange.TryGetFirstFormulaRowOffset() == 1)
                            {
                                LogHelper.Info(
                                    $"RedrawDynamicRange [{dynamicRangeSchema?.Id}] healing inverted anchor-floored band");
                                formulaRange.ApplyLastRowFormattingToRange(false, false);
                                ClearAnchorBufferAfterCollapse(listRange, formulaRange);
                            }
                            else
                            {
                                LogHelper.Debug(
                                    $"RedrawDynamicRange [{dynamicRangeSchema?.Id}] skipping formula drag on anchor-floored band");
                            }
                        }
                        else
                            DragFormulaRangeRows(formulaRange, numOfInitialFormulaRows);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Any exception makes the result false, but the finally block still reprotects the
                // sheet and stores the current ranges through PostDraw.
                status = false;
                e.LogExceptionError($"RedrawDynamicRange, forecastMode ={isForecastMode}");
            }
            finally
            {
                protectionHelper.TryProtect();
                sw.Stop();
                LogHelper.Info($"RedrawDynamicRange forecastMode={isForecastMode} ended Elapsed-{sw.ElapsedMilliseconds}");
                // PostDraw receives whatever ranges the method reached. That is the resized ranges
                // after a successful adjustment, otherwise the ones read during validation.
                PostDraw(context, dynamicRangeSchema, listRange, formulaRange);
            }

            return status;
        }

        /// <summary>
        /// Collapses the dynamic range to a single row and writes the no-data text into it. It
        /// returns false when the no-data text cannot be set or when an exception is logged.
        /// </summary>
        public bool DeleteAllButFirstRow(ICallContext context, DynamicRangeSchema dynamicRangeSchema, Range listRange, string listNameRange, Range formulaRange, string formulaNameRange)
        {
            LogHelper.Info($"DeleteAllButFirstRow entered");
            try
            {
                // Resizing as one combined band is tried first. If the bands are not one combined
                // band, each band is shrunk on its own.
                if (!TryAdjustRowsAsCombinedBand(context, ref listRange, ref formulaRange, listNameRange,
                        formulaNameRange, 1, null))
                {
                    // A list band without a formula band is shrunk across the structural columns
                    // of the stacked bands on its sheet, rather than only its own columns.
                    if (formulaRange.IsNullOrEmpty())
                    {
                        var (structuralFirstCol, structuralLastCol) =
                            GetStackedStructuralColumns(context, listRange);
                        listRange = listRange.AdjustRangeRows(listNameRange, 1,
                            structuralFirstCol: structuralFirstCol, structuralLastCol: structuralLastCol) ?? listRange;
                    }
                    else
                    {
                        // When AdjustRangeRows returns null, the previous range object is kept so
                        // SetNoDataAvailable still has a target.
                        listRange = listRange.AdjustRangeRows(listNameRange, 1) ?? listRange;
                        formulaRange = formulaRange.AdjustRangeRows(formulaNameRange, 1) ?? formulaRange;
                    }
                }

                // After a combined-band adjust, listRange may be null, and SetNoDataAvailable then
                // returns false.
                return SetNoDataAvailable(listRange);
            }
            catch (System.Exception ex)
            {
                ex.LogExceptionError(nameof(DeleteAllButFirstRow));
            }

            return false;

        }

        /// <summary>
        /// Writes "No data available" into every cell of the band's first row, or of the whole
        /// range when it has a single row. Returns false only for an empty range or a missing first
        /// row; a cell that fails to take the text is logged and skipped.
        /// </summary>
        private bool SetNoDataAvailable(Range listRange)
        {
            if (listRange.IsNullOrEmpty())
            {
                LogHelper.Warn($"SetNoDataAvailable - listRange is empty");
                return false;
            }

            try
            {
                var firstRowRange = listRange.Rows.Count > 1 ?  listRange.Rows[1] as Range : listRange;

                if (firstRowRange == null)
                    return false;

                // The loop covers every cell in the first row, so each column of the list band
                // shows the text.
                foreach (Range cell in firstRowRange)
                {
                    try
                    {
                        cell.Value2 = "No data available";
                    }
                    catch (Exception ex)
                    {
                        ex.LogExceptionWarn("SetNoDataAvailable - Failed to set No data available value to cell = " +
                                            cell.TryGetAddress());
                    }
                }
            }
            catch (System.Exception ex)
            {
                ex.LogExceptionError(nameof(SetNoDataAvailable));
            }

            return true;
        }

        /// <summary>
        /// Copies a template row's formulas and formatting over the rest of the formula band.
        /// Nothing happens for a null band or when the band started with zero rows. Failures are
        /// logged, not thrown.
        /// </summary>
        private void DragFormulaRangeRows(Range formulaRange, int numOfInitialFormulaRows, bool onlyFormulas = false, bool clearContentForNonFilledColumns = false)
        {
            if (formulaRange == null || numOfInitialFormulaRows == 0)
                return;

            try
            {
                // With the stacked-band flag off, the template is inferred from the starting row
                // count alone.
                if (!FeatureFlags.DynamicRangeFeatureFlags.IsStackedBandFixEnabled)
                {
                    if (numOfInitialFormulaRows == 1)
                    {
                        formulaRange.ApplyLastRowFormattingToRange(onlyFormulas, clearContentForNonFilledColumns);
                    }
                    else
                    {
                        formulaRange.ApplyFirstRowFormattingToRange(onlyFormulas, clearContentForNonFilledColumns);
                    }

                    return;
                }

                /// Stacked-band fix: read the edge template row's actual formula offset instead of
                /// inferring it from the row count.

                if (onlyFormulas)
                {
                    // The forecast-mode drag always uses the first row as its template, whatever
                    // the formula offset.
                    formulaRange.ApplyFirstRowFormattingToRange(onlyFormulas, clearContentForNonFilledColumns);
                    return;
                }

                // Worked example: a 3-row band with formulas on its third row gives offset 2 and
                // lastRowOffset 2, so the last row is the template. Formulas on its second row
                // give offset 1, which is neither edge, so the drag is skipped.
                var offset = formulaRange.TryGetFirstFormulaRowOffset();
                var lastRowOffset = formulaRange.TryGetRowsCount() - 1;
                if (offset == 0)
                {
                    formulaRange.ApplyFirstRowFormattingToRange(onlyFormulas, clearContentForNonFilledColumns);
                }
                else if (offset == lastRowOffset && offset > 0)
                {
                    formulaRange.ApplyLastRowFormattingToRange(onlyFormulas, clearContentForNonFilledColumns);
                }
                else
                {
                    /// Inner-row formulas: dragging would fill the blank cells, so skip the drag.
                    LogHelper.Warn(
                        $"{GetType().Name}.{nameof(DragFormulaRangeRows)} - no edge template row with formulas " +
                        $"(offset={offset}, rows={lastRowOffset + 1}); skipping drag to avoid smearing blanks");
                }
            }
            catch (System.Exception ex)
            {
                ex.LogExceptionError(
                    $"{GetType().Name}.{nameof(DragFormulaRangeRows)} failed!, numOfInitialFormulaRows = {numOfInitialFormulaRows}");
            }
        }

        /// <summary>
        /// Resizes the bands to the data row count and returns the new ranges plus a success flag.
        /// Success is false if cancellation was requested or an exception was thrown; the ranges
        /// are returned either way.
        /// </summary>
        private (Range listRange, Range formulaRange, bool success) AdjustDynamicRangesRows(ICallContext context,
            Range listRange, Range formulaRange, DynamicRangeData dynamicRangeData, string listNameRange,
            string formulaNameRange)
        {
            try
            {
                var nListRows = listRange.Rows.Count;
                var nFormulaRows = formulaRange?.Rows.Count;
                // The tick callback is invoked by the resize code with an index. Every 20th index
                // (0, 20, 40, ...) it pumps UI events, and it returns false once cancellation is
                // requested.
                var tick = new RangeExtensions.TickControl(idx =>
                {
                    if (idx % 20 == 0)
                        context.UI.DoEvents();

                    return !context.Cts.IsCancellationRequested;
                });
                // Each band is resized only when its current row count differs from the data
                // count. A missing formula band is never resized.
                var shouldAdjustListRows = dynamicRangeData.Count != nListRows;
                var shouldAdjustFormulaRows = nFormulaRows != null && dynamicRangeData.Count != nFormulaRows;

                // The combined path is tried only when both bands need resizing. If the bands are
                // not one combined band, the method falls back to resizing each band on its own.
                if (!shouldAdjustListRows || !shouldAdjustFormulaRows ||
                    !TryAdjustRowsAsCombinedBand(context, ref listRange, ref formulaRange, listNameRange,
                        formulaNameRange, dynamicRangeData.Count, tick))
                {
                    // A lone list band is widened to its structural columns. With a formula band
                    // present, the list band is resized across its own columns only.
                    if (shouldAdjustListRows && formulaRange.IsNullOrEmpty())
                    {
                        var (structuralFirstCol, structuralLastCol) =
                            GetStackedStructuralColumns(context, listRange);
                        listRange = listRange.AdjustRangeRows(listNameRange, dynamicRangeData.Count, tick,
                            structuralFirstCol, structuralLastCol);
                    }
                    else if (shouldAdjustListRows)
                    {
                        listRange = listRange.AdjustRangeRows(listNameRange, dynamicRangeData.Count, tick);
                    }

                    if (shouldAdjustFormulaRows)
                    {
                        formulaRange = formulaRange.AdjustRangeRows(formulaNameRange, dynamicRangeData.Count, tick);
                    }
                }

                // Cancellation checked after the resize still reports failure, even when every row
                // change was already made.
                return context.Cts.IsCancellationRequested
                    ? (listRange, formulaRange, false)
                    : (listRange, formulaRange, true);
            }
            catch (System.Exception ex)
            {
                ex.LogExceptionError($"{GetType().Name}.{nameof(AdjustDynamicRangesRows)}");
                return (listRange, formulaRange, false);
            }
        }

        /// <summary>
        /// Returns the column spans of all dynamic-range names on one sheet, from the cache when it
        /// is younger than the TTL. Otherwise it sweeps every workbook name, groups the list and
        /// formula spans by the sheet they refer to, drops expired cache entries, and caches every
        /// swept sheet.
        /// </summary>
        private List<(int structuralFirstColumn, int structuralLastColumn)> GetSheetBandSpans(
            ICallContext context, string sheetName)
        {
            var workbook = context.RunningApp.Document.AsWorkbook();
            if (workbook == null)
            {
                // Without a workbook the empty result is not cached, so the next call tries again.
                return new List<(int, int)>();
            }

            // The key includes the workbook's full name, so sheets with the same name in different
            // workbooks do not share spans.
            var key = $"{workbook.FullName}::{sheetName}";
            if (_sheetBandSpans.TryGetValue(key, out var cached) &&
                (DateTime.UtcNow - cached.sweptAt).TotalSeconds < BandSpansCacheTtlSeconds)
            {
                return cached.spans;
            }

            var sheets = new Dictionary<string, List<(int first, int last)>>(StringComparer.OrdinalIgnoreCase);
            foreach (Name name in workbook.Names)
            {
                string displayed;
                try
                {
                    // A name whose Name property throws is skipped rather than aborting the whole
                    // sweep.
                    displayed = name.Name;
                }
                catch
                {
                    continue;
                }

                if (displayed.IsNullOrWhiteSpace())
                {
                    continue;
                }

                // Sheet-scoped names read as "Sheet!Name", so only the text after the last '!' is
                // matched against the prefixes.
                var bang = displayed.LastIndexOf('!');
                var bare = bang >= 0 ? displayed.Substring(bang + 1) : displayed;
                if (!bare.StartsWith(DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST, StringComparison.Ordinal) &&
                    !bare.StartsWith(DynamicRangeConstants.DR_DYNAMIC_RANGE_FORMULA, StringComparison.Ordinal))
                {
                    continue;
                }

                // Names that resolve to nothing, have no parent sheet, or lack first or last cells
                // are skipped and add no span.
                var range = name.SafeGetRange();
                if (range.IsNullOrEmpty())
                {
                    continue;
                }

                var sheetOfRange = range.TryGetParentSheetName();
                if (string.IsNullOrWhiteSpace(sheetOfRange))
                {
                    continue;
                }

                var first = range.FirstCell();
                var last = range.LastCell();
                if (first == null || last == null)
                {
                    continue;
                }

                if (!sheets.TryGetValue(sheetOfRange, out var spans))
                {
                    spans = new List<(int, int)>();
                    sheets[sheetOfRange] = spans;
                }

                // One pair per name: the column of its first cell and the column of its last cell.
                // A list band and a formula band therefore add two entries.
                spans.Add((first.Column, last.Column));
            }

            var now = DateTime.UtcNow;
            // Expiry is measured against the same instant used as the new sweep time, so entries
            // written below are never pruned in this same call.
            foreach (var stale in _sheetBandSpans
                         .Where(kv => (now - kv.Value.sweptAt).TotalSeconds >= BandSpansCacheTtlSeconds)
                         .Select(kv => kv.Key)
                         .ToList())
            {
                _sheetBandSpans.Remove(stale);
            }

            // Every sheet found in this sweep is cached, so later calls for other sheets within
            // the TTL skip the sweep.
            foreach (var sheet in sheets)
            {
                _sheetBandSpans[$"{workbook.FullName}::{sheet.Key}"] = (now, sheet.Value);
            }

            // A sheet with no dynamic-range names is cached with an empty list, so repeated calls
            // within the TTL do not sweep again.
            if (!sheets.TryGetValue(sheetName, out var forSheet))
            {
                forSheet = new List<(int, int)>();
                _sheetBandSpans[key] = (now, forSheet);
            }

            // The log lists at most the first 30 spans, as "first-last" column pairs.
            LogHelper.Info($"{nameof(DynamicRangeDraw)}.{nameof(GetSheetBandSpans)} - swept {sheets.Count} sheet(s); {sheetName}: " +
                           $"{forSheet.Count} DR band spans [{string.Join(",", forSheet.Select(b => $"{b.first}-{b.last}").Take(30))}]");
            return forSheet;
        }

        /// <summary>
        /// Returns the column pair that a stacked band should be widened to when rows are inserted
        /// or deleted. (0, 0) means no widening: the flag is off or the band has no cells. When the
        /// sheet name is unavailable or an exception occurs, it returns the band's own width.
        /// </summary>
        private (int structuralFirstColumn, int structuralLastColumn) GetStackedStructuralColumns(
            ICallContext context, Range band)
        {
            if (!FeatureFlags.DynamicRangeFeatureFlags.IsStackedBandFixEnabled)
            {
                return (0, 0);
            }

            var ownFirst = 0;
            var ownLast = 0;
            try
            {
                var first = band.FirstCell();
                var last = band.LastCell();
                if (first == null || last == null)
                {
                    return (0, 0);
                }

                ownFirst = first.Column;
                ownLast = last.Column;
                var sheetName = band.TryGetParentSheetName();
                if (string.IsNullOrWhiteSpace(sheetName))
                {
                    return (ownFirst, ownLast);
                }

                // The band's own columns and the span list of its sheet go to
                // DynamicRangeBandGeometry, which computes the final pair.
                return DynamicRangeBandGeometry.ExpandStructuralColumns(ownFirst, ownLast,
                    GetSheetBandSpans(context, sheetName));
            }
            catch (Exception e)
            {
                // If the exception happens after the own columns were read, those columns are
                // returned; before that point the result stays (0, 0).
                e.LogExceptionWarn($"{nameof(DynamicRangeDraw)}.{nameof(GetStackedStructuralColumns)} - degrading to own-band width");
            }

            return (ownFirst, ownLast);
        }

        /// <summary>
        /// Computes the widening columns for a list band and a formula band that are resized
        /// separately. Both pairs are (0, 0), meaning no widening, when a band lacks cells, has
        /// several areas, sits on another sheet than its partner, or an error occurs.
        /// </summary>
        private ((int first, int last) structuralListColumns, (int first, int last) structuralFormulaColumns)
            GetSeparateBandStructuralColumns(ICallContext context, Range listRange, Range formulaRange)
        {
            try
            {
                var listFirst = listRange.FirstCell();
                var listLast = listRange.LastCell();
                var formulaFirst = formulaRange.FirstCell();
                var formulaLast = formulaRange.LastCell();
                if (listFirst == null || listLast == null || formulaFirst == null || formulaLast == null)
                {
                    return ((0, 0), (0, 0));
                }

                // Multi-area bands are rejected because only first and last cell columns are
                // compared.
                if (listRange.Areas.Count > 1 || formulaRange.Areas.Count > 1)
                {
                    return ((0, 0), (0, 0));
                }

                var formulaSheetName = formulaRange.TryGetParentSheetName();
                var listSheetName = listRange.TryGetParentSheetName();
                if (string.IsNullOrWhiteSpace(formulaSheetName) ||
                    !string.Equals(listSheetName, formulaSheetName, StringComparison.OrdinalIgnoreCase))
                {
                    return ((0, 0), (0, 0));
                }

                // Both bands' column bounds go to DynamicRangeBandGeometry together with the span
                // list of their shared sheet.
                return DynamicRangeBandGeometry.ExpandSeparateBands(
                    listFirst.Column, listLast.Column, formulaFirst.Column, formulaLast.Column,
                    GetSheetBandSpans(context, formulaSheetName));
            }
            catch (Exception e)
            {
                e.LogExceptionWarn($"{nameof(DynamicRangeDraw)}.{nameof(GetSeparateBandStructuralColumns)} - degrading to own-band width");
                return ((0, 0), (0, 0));
            }
        }

        /// <summary>
        /// Returns a range with the band's rows and the union of its columns with the structural
        /// columns. Example: band C5:E9 with structural columns 2 to 6 gives B5:F9. The band is
        /// returned unchanged when no structural columns are given (first ≤ 0), when the band
        /// already covers them, or when the widening fails.
        /// </summary>
        private static Range WidenBandToStructuralColumns(Range band, int structuralFirstCol, int structuralLastCol)
        {
            if (structuralFirstCol <= 0)
            {
                return band;
            }

            try
            {
                var first = band.FirstCell();
                var last = band.LastCell();
                if (first == null || last == null)
                {
                    return band;
                }

                // A band that already spans the structural columns is returned as the same object,
                // not rebuilt.
                if (structuralFirstCol >= first.Column && structuralLastCol <= last.Column)
                {
                    return band;
                }

                return band.Worksheet.TryCreateRange(first.Row,
                    Math.Min(structuralFirstCol, first.Column),
                    last.Row,
                    Math.Max(structuralLastCol, last.Column)) ?? band;
            }
            catch (Exception e)
            {
                e.LogExceptionWarn($"{nameof(DynamicRangeDraw)}.{nameof(WidenBandToStructuralColumns)} - degrading to own-band width");
                return band;
            }
        }

        /// <summary>
        /// Returns the combined data+formula band bounding range for a dynamic range, or null when the two
        /// bands are not one combined band on a single sheet (the caller then keeps the per-band path).
        /// Read-only: no row add or delete is performed.
        /// </summary>
        private static Range TryGetCombinedBand(Range listRange, Range formulaRange)
        {
            // The combined range takes its rows from the list band and its columns from the
            // leftmost and rightmost of the two bands. Any column between two separated bands is
            // therefore included.
            try
            {
                if (listRange.IsNullOrEmpty() || formulaRange.IsNullOrEmpty())
                {
                    return null;
                }

                if (listRange.Areas.Count > 1 || formulaRange.Areas.Count > 1)
                {
                    return null;
                }

                var listSheetName = listRange.TryGetParentSheetName();
                var formulaSheetName = formulaRange.TryGetParentSheetName();
                if (string.IsNullOrWhiteSpace(listSheetName) ||
                    !string.Equals(listSheetName, formulaSheetName, StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                var listFirst = listRange.FirstCell();
                var listLast = listRange.LastCell();
                var formulaFirst = formulaRange.FirstCell();
                var formulaLast = formulaRange.LastCell();
                if (listFirst == null || listLast == null || formulaFirst == null || formulaLast == null)
                {
                    return null;
                }

                // Only a Combined verdict from DynamicRangeBandGeometry lets the bands be treated
                // as one; every other verdict leads back to the per-band path.
                var geometry = DynamicRangeBandGeometry.Evaluate(
                    listFirst.Row, listLast.Row, listFirst.Column, listLast.Column,
                    formulaFirst.Row, formulaLast.Row, formulaFirst.Column, formulaLast.Column);
                if (geometry != BandAdjustMode.Combined)
                {
                    return null;
                }

                var combined = listRange.Worksheet.TryCreateRange(listFirst.Row,
                    Math.Min(listFirst.Column, formulaFirst.Column),
                    listLast.Row,
                    Math.Max(listLast.Column, formulaLast.Column));
                return combined.IsNullOrEmpty() ? null : combined;
            }
            catch (Exception e)
            {
                e.LogExceptionWarn($"{nameof(DynamicRangeDraw)}.{nameof(TryGetCombinedBand)}");
                return null;
            }
        }

        /// <summary>
        /// Resizes the list and formula bands together as one combined range. Returns false without
        /// changing anything when the bands are not combined or their geometry cannot be read.
        /// Otherwise it rebuilds both ranges over the new rows, using the column bounds saved
        /// before the resize.
        /// </summary>
        private bool TryAdjustRowsAsCombinedBand(ICallContext context, ref Range listRange, ref Range formulaRange,
            string listNameRange, string formulaNameRange, int newRowsCount,
            RangeExtensions.TickControl tick)
        {
            var combined = TryGetCombinedBand(listRange, formulaRange);
            if (combined == null)
            {
                return false;
            }

            int rowsBeforeAdjust;
            int dataFirstCol;
            int dataLastCol;
            int formulaFirstCol;
            int formulaLastCol;
            int structuralFirstCol;
            int structuralLastCol;
            Worksheet worksheet;
            try
            {
                // Column bounds and the starting row count are read before resizing, because the
                // original range objects no longer describe the band afterwards.
                dataFirstCol = listRange.FirstCell().Column;
                dataLastCol = listRange.LastCell().Column;
                formulaFirstCol = formulaRange.FirstCell().Column;
                formulaLastCol = formulaRange.LastCell().Column;
                rowsBeforeAdjust = listRange.Rows.Count;
                worksheet = listRange.Worksheet;
                (structuralFirstCol, structuralLastCol) =
                    GetStackedStructuralColumns(context, combined);
                LogHelper.Info($"{GetType().Name}.{nameof(TryAdjustRowsAsCombinedBand)} - {listNameRange}: " +
                               $"combined {combined.TryGetAddress()} -> target rows {newRowsCount}, " +
                               $"structural cols {structuralFirstCol}-{structuralLastCol}");
            }
            catch (Exception e)
            {
                e.LogExceptionWarn($"{GetType().Name}.{nameof(TryAdjustRowsAsCombinedBand)} - geometry check failed");
                return false;
            }

            try
            {
                // A null name is passed, so the combined range is resized without any name being
                // tied to it. The individual names are handled below.
                combined = combined.AdjustRangeRows(null, newRowsCount, tick, structuralFirstCol, structuralLastCol);
                // An empty result means the band was removed entirely. Both refs become null and
                // the call still counts as handled.
                if (combined.IsNullOrEmpty())
                {
                    listRange = null;
                    formulaRange = null;
                    return true;
                }

                // The new list and formula ranges share the resized rows and keep their own saved
                // columns.
                var adjustedFirst = combined.FirstCell();
                var adjustedLast = combined.LastCell();
                listRange = worksheet.TryCreateRange(adjustedFirst.Row, dataFirstCol,
                    adjustedLast.Row, dataLastCol);
                formulaRange = worksheet.TryCreateRange(adjustedFirst.Row, formulaFirstCol,
                    adjustedLast.Row, formulaLastCol);

                // A band that grew from a single row gets its two names re-applied over the new
                // rows. Example: a 1-row band grown to 5 rows has both names reset to span all 5
                // rows.
                if (rowsBeforeAdjust == 1 && adjustedLast.Row > adjustedFirst.Row)
                {
                    if (!string.IsNullOrWhiteSpace(listNameRange) && !listRange.TrySetName(listNameRange))
                    {
                        LogHelper.Warn($"{GetType().Name}.{nameof(TryAdjustRowsAsCombinedBand)} - failed to re-apply {listNameRange}; name may span 1 row over a 2-row band");
                    }

                    if (!string.IsNullOrWhiteSpace(formulaNameRange) && !formulaRange.TrySetName(formulaNameRange))
                    {
                        LogHelper.Warn($"{GetType().Name}.{nameof(TryAdjustRowsAsCombinedBand)} - failed to re-apply {formulaNameRange}; name may span 1 row over a 2-row band");
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                e.LogExceptionError($"{GetType().Name}.{nameof(TryAdjustRowsAsCombinedBand)}");
                listRange = null;
                formulaRange = null;
                // Both refs are nulled before the rethrow, so a caller that passed its own
                // variables by ref and catches the exception sees null ranges.
                throw;
            }
        }

        /// <summary>
        /// Builds the data-to-formulas mapping from the current sheet: list row i is paired with
        /// formula row i and keyed by its values, using a string-content comparer. Returns null
        /// when there is no formula band, when the two row counts differ, or on error.
        /// </summary>
        private DynamicRangeDataToFormulasMapping CreateDynamicRangeDataToFormulasMapping(Range listRange,
            Range formulaRange, int id)
        {
            try
            {
                if (formulaRange == null)
                {
                    var msg_1 = GetType().Name +
                                ".DynamicRangeDataToFormulasMapping - formulaRange is null, return null";
                    LogHelper.Info(msg_1);
                    return null;
                }

                var listData = GetExistingDynamicRangeData(listRange, id);
                var formulaData = GetExistingDynamicRangeFormulasData(formulaRange, id);

                // A row-count mismatch would pair rows wrongly, so no mapping is built and the
                // forecast fill later logs and skips.
                if (listData.Count != formulaData.Count)
                {
                    var msg = $"{GetType().Name}.{nameof(CreateDynamicRangeDataToFormulasMapping)} " +
                              $"listData.Count={listData.Count} is different from formulaData.Count={formulaData.Count}";
                    LogHelper.Error(msg);
                    return null;
                }

                // With this comparer, keys whose cells have the same string content and type
                // match, so a row read back from the sheet finds its earlier formulas.
                var data2FormulasMap = new DynamicRangeDataToFormulasMapping(new ObjectContentAsStringTypeComparer())
                    { Id = id };
                for (var i = 0; i < listData.Count; i++)
                {
                    data2FormulasMap.Add(listData[i], formulaData[i]);
                }

                return data2FormulasMap;
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(GetType().Name + ".DynamicRangeDataToFormulasMapping");
            }

            return null;
        }

        /// <summary>
        /// Reads the formula band top to bottom into one CellContent list per row, with the same
        /// Id. An empty band gives an object with no rows.
        /// </summary>
        private DynamicRangeFormulasData GetExistingDynamicRangeFormulasData(Range formulaRange, int id)
        {
            var dr = new DynamicRangeFormulasData { Id = id };
            try
            {
                if (formulaRange.IsNullOrEmpty()) return dr;

                for (var r = 1; r <= formulaRange.Rows.Count; r++)
                {
                    var cellContentList = GetCellContentListFromRow(formulaRange, r);
                    dr.Add(cellContentList);
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(nameof(GetExistingDynamicRangeData));
            }

            return dr;
        }

        /// <summary>
        /// Checks that a redraw may run and loads everything it needs into the ref arguments.
        /// Returns StopHandling when refresh is disabled for the document, when the range does not
        /// exist, when the list name resolves to nothing, or on any exception. Otherwise the
        /// data-level checks decide the result.
        /// </summary>
        private DynamicRangePostValidationAction PreDrawPreparationsAndValidation(ICallContext context,
            DynamicRangeSchema dynamicRangeSchema,
            ref DynamicRangeData dynamicRangeData, ref DynamicRangeData existingData, ref Range listRange,
            ref Range formulaRange, ref string listNameRange, ref string formulaNameRange, bool initiatePerformance = true)
        {
            // DoNotStrip is the ordinary action, meaning that new data should be drawn.
            var retVal = DynamicRangePostValidationAction.DoNotStrip;
            try
            {
                if (!_ctrl.DataStorage.IsEnableDynamicRangeRefresh(context.RunningApp.Document))
                {
                    LogHelper.Info($"RefreshData for dynamic ranges is disabled");
                    return DynamicRangePostValidationAction.StopHandling;
                }

                // The redraw timer starts before the existence checks, so a range that is then
                // rejected still has a started timer.
                if (initiatePerformance)
                {
                    var refreshSummary = _ctrl.PerformanceManager.GetLastSummary(context)?.Refresh?.DynamicRangesRefreshSummary;
                    // The summary is registered under this id before its timer starts, so GetById
                    // below can find it.
                    refreshSummary?.AddOrUpdate(new DynamicRangePerformanceSummary()
                        {
                            Name = dynamicRangeSchema.Name,
                            Id = dynamicRangeSchema.Id,
                            NumOfColumns = dynamicRangeSchema?.Fields?.Count ?? 0,
                            NumOfRows = dynamicRangeSchema?.Data?.Count ?? 0
                        });
                    refreshSummary?.GetById(dynamicRangeSchema.Id)?.StartRedrawPerformance();
                }

                LogHelper.Info(
                    $"PreDrawPreparationsAndValidation entered id={dynamicRangeSchema?.Id} name={dynamicRangeSchema?.Name}");
                var app = context.RunningApp.App.AsExcelApp();

                if (!IsDynamicRangeExists(context, dynamicRangeSchema?.Id ?? 0))
                {
                    LogHelper.Debug($"PreDrawPreparationsAndValidation dynamic range does not exists");
                    return DynamicRangePostValidationAction.StopHandling;
                }

                // Both name strings are handed back to the caller, which uses them when it resizes
                // the bands.
                formulaNameRange = $"{DynamicRangeConstants.DR_DYNAMIC_RANGE_FORMULA}{dynamicRangeSchema.Id}";
                listNameRange = $"{DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST}{dynamicRangeSchema.Id}";

                listRange = app.GetCellByNamedRange(listNameRange);
                formulaRange = app.GetCellByNamedRange(formulaNameRange);
                if (listRange.IsNullOrEmpty())
                {
                    LogHelper.Warn(
                        $"PreDrawPreparationsAndValidation no list range for id={dynamicRangeSchema?.Id} name={dynamicRangeSchema?.Name} ");
                    return DynamicRangePostValidationAction.StopHandling;
                }

                // The schema's data may be null here; PrepareAndValidateDynamicRangeData treats
                // null like empty.
                dynamicRangeData = dynamicRangeSchema?.Data;
                retVal = PrepareAndValidateDynamicRangeData(context, dynamicRangeSchema, dynamicRangeData, listRange,
                    formulaRange,
                    ref existingData);
            }
            catch (System.Exception e)
            {
                e.LogExceptionError(nameof(PreDrawPreparationsAndValidation));
                retVal = DynamicRangePostValidationAction.StopHandling;
            }

            return retVal;
        }

        /// <summary>
        /// Runs the data-level checks in a fixed order. A frozen category returns first, even
        /// before the empty-data check. Then empty data, table membership, the read of current
        /// sheet data, and the column-count comparison follow. Example: server rows with 4 fields
        /// against a list band of 5 columns give StopHandling.
        /// </summary>
        private DynamicRangePostValidationAction PrepareAndValidateDynamicRangeData(ICallContext context,
            DynamicRangeSchema dynamicRangeSchema, DynamicRangeData dynamicRangeData, Range listRange,
            Range formulaRange,
            ref DynamicRangeData existingData)
        {
            if (ShouldFreezeCategory(context, dynamicRangeSchema))
                return DynamicRangePostValidationAction.DoNotCreateNewData;

            if (dynamicRangeData == null || dynamicRangeData.Count == 0)
            {
                return HandleEmptyData(context, dynamicRangeSchema, listRange);
            }

            // Ranges inside an Excel table (ListObject) are rejected before anything is written.
            if (listRange.ListObject != null || formulaRange?.ListObject != null)
            {
                LogHelper.Error(
                    $"PreDrawPreparationsAndValidation ranges are part of a table. Not supported. id={dynamicRangeSchema?.Id} name={dynamicRangeSchema?.Name} ");
                return DynamicRangePostValidationAction.StopHandling;
            }

            // This reads the range again through its list name, independent of the listRange
            // argument.
            existingData = GetExistingDynamicRangeData(context, dynamicRangeSchema.Id);
            if (existingData == null)
            {
                LogHelper.Error(
                    $"PreDrawPreparationsAndValidation failed to read existing data for id={dynamicRangeSchema?.Id} name={dynamicRangeSchema?.Name} ");
                return DynamicRangePostValidationAction.StopHandling;
            }

            // Only the first rows are compared: the width of the first sheet row against the width
            // of the first server row.
            if (dynamicRangeData.Count > 0 && existingData[0]?.Count != dynamicRangeData[0]?.Count)
            {
                LogHelper.Error(
                    $"PreDrawPreparationsAndValidation number of filed is not identical server={dynamicRangeData[0].Count} local={existingData[0].Count} id={dynamicRangeSchema?.Id} name={dynamicRangeSchema?.Name} ");
                return DynamicRangePostValidationAction.StopHandling;
            }

            return DynamicRangePostValidationAction.DoNotStrip;
        }

        private bool ShouldFreezeCategory(ICallContext context, DynamicRangeSchema dynamicRangeSchema)
        {
            // During DynamicRange creation, we need to refresh data to populate the new range
            // even though DisableCategoryUpdate was just set to true (by default)
            var refreshParams = context.Param as RefreshContextParams;
            if (refreshParams?.RefreshOrigin == "DynamicRangeCreation")
            {
                // Allow the refresh even if DisableCategoryUpdate was set
                return false;
            }

            var storageDynamicRange =
                _ctrl.DataStorage.GetDynamicRange(context.RunningApp.Document.AsWorkbook(),
                    dynamicRangeSchema.Id);
            // True only when storage has an entry for this id with DisableCategoryUpdate set. A
            // missing entry never freezes the range.
            return storageDynamicRange is {DisableCategoryUpdate: true};
        }

        /// <summary>
        /// Records an info-level emptyDynamicRange error that carries the sheet and first-cell
        /// address, whichever action follows. The feature flag then decides: without it the range
        /// is left untouched (StopHandling); with it the range is collapsed to the no-data row
        /// (NoData).
        /// </summary>
        private DynamicRangePostValidationAction HandleEmptyData(ICallContext context,
            DynamicRangeSchema dynamicRangeSchema,
            Range listRange)
        {
            // The flag is read on each call, so its value can change between redraws.
            var clearData = _ctrl.AddinManager.HasFeatureFlag("dynamic_range_clear_data");
            LogHelper.Info(
                $"{GetType().Name}.{nameof(HandleEmptyData)}, dynamicRangeId = {dynamicRangeSchema?.Id}, dynamicRangeName = {dynamicRangeSchema?.Name},  listRange = {listRange.TryGetAddresses()}, dynamic_range_clear_data = {clearData}");
            _ctrl.DataErrorsAPI.Add(new DynamicRangeDataError(DataErrorType.emptyDynamicRange, context.FilePath,
                dynamicRangeSchema?.Id.ToStringOrEmpty(), listRange.TryGetParentSheetName(),
                listRange.FirstCell().TryGetAddress())
            {
                Name = dynamicRangeSchema?.Name.ToStringOrEmpty(),
                Resolver = _ctrl.DataErrorsTester.GetByName("DynamicRangeEmptyDataInfo"),
                Severity = DataErrorSeverity.info,
                ClearData = clearData
            });

            if (clearData == false)
            {
                return DynamicRangePostValidationAction.StopHandling;
            }

            return DynamicRangePostValidationAction.NoData;
        }

        /// <summary>
        /// Stores the final ranges on the schema and stops the redraw timer. It always returns
        /// true, and it wraps the ranges even when they are null.
        /// </summary>
        private bool PostDraw(ICallContext context, DynamicRangeSchema dynamicRangeSchema, Range listRange,
            Range formulaRange)
        {
            dynamicRangeSchema.FormulaRange = new SelectedRange(formulaRange);
            dynamicRangeSchema.ListRange = new SelectedRange(listRange);

            _ctrl.PerformanceManager.GetLastSummary(context)?.Refresh?.DynamicRangesRefreshSummary?.GetById(
                dynamicRangeSchema.Id)?.StopRedrawPerformance();

            return true;
        }

        /// <summary>
        /// Id 0 is never treated as existing. Otherwise a range exists when its list name refers to
        /// a range; the formula name is not checked.
        /// </summary>
        public bool IsDynamicRangeExists(ICallContext context, int id)
        {
            var app = context.RunningApp.App.AsExcelApp();
            if (id == 0)
                return false;

            return app.IsNamedRangeRefersToRangeExists($"{DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST}{id}");
        }

        /// <summary>
        /// Redraws all dynamic ranges in the supplied <paramref name="dynamicRangesSchemas"/> collection.
        /// </summary>
        /// <param name="context">Current call context.</param>
        /// <param name="dynamicRangesSchemas">Dynamic ranges to redraw.</param>
        /// <returns>
        /// <see langword="false"/> as soon as cancellation is requested, otherwise <see langword="true"/>.
        /// Cancellation is observed at dynamic-range boundaries.
        /// </returns>
        public bool RedrawAllDynamicRanges(ICallContext context, DynamicRangesSchemas dynamicRangesSchemas)
        {
            // Results of the individual redraws are ignored, so this returns true whenever the
            // loop finishes without cancellation.
            foreach (var dynamicRangeSchema in dynamicRangesSchemas)
            {
                if (context.Cts.IsCancellationRequested)
                    return false;

                // Exceptions from a redraw are not caught here, unlike in the forecast-mode loop
                // below.
                RedrawDynamicRange(context, dynamicRangeSchema, false);
            }

            return true;
        }


        /// <summary>
        /// Redraws all dynamic ranges in forecast mode (which includes dynamic ranges with formulas and forecast module).
        /// Cancellation is observed at dynamic-range boundaries.
        /// </summary>
        public bool RedrawAllDynamicRangesForecastMode(ICallContext context, DynamicRangesSchemas dynamicRangesSchemas)
        {
            // Each redraw runs in its own try block, so one failing range does not stop the
            // others.
            foreach (var dynamicRangeSchema in dynamicRangesSchemas)
            {
                if (context.Cts.IsCancellationRequested)
                    return false;

                try
                {
                    RedrawDynamicRange(context, dynamicRangeSchema, true);
                }
                catch (Exception ex)
                {
                    ex.LogExceptionError($"RedrawAllDynamicRangesForecastMode failed  id={dynamicRangeSchema?.Id} name={dynamicRangeSchema?.Name}");
                }
            }

            return true;
        }

        /// <summary>
        /// Collects the row spans of every named band, grouped by sheet name. Each sheet is then
        /// handled once: one unprotect, one filter clear and then the unhiding. Schemas whose list
        /// name resolves to nothing are skipped.
        /// </summary>
        public void UnhideDynamicRangeRows(ICallContext context, DynamicRangesSchemas schemas)
        {
            var app = context.RunningApp.App.AsExcelApp();
            // Sheet names are grouped with the default, case-sensitive comparer.
            var spansBySheet = new Dictionary<string, (_Worksheet sheet, List<UnhideSpan> spans)>();
            foreach (var schema in schemas)
            {
                var listRange = app.GetCellByNamedRange($"{DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST}{schema.Id}");
                if (listRange.IsNullOrEmpty())
                {
                    continue;
                }

                var formulaRange =
                    app.GetCellByNamedRange($"{DynamicRangeConstants.DR_DYNAMIC_RANGE_FORMULA}{schema.Id}");
                try
                {
                    // BandSpans is lazy, so an error while computing a span is raised inside this
                    // loop and is logged per schema.
                    foreach (var span in BandSpans(listRange, formulaRange, schema.Id))
                    {
                        if (!spansBySheet.TryGetValue(span.SheetName, out var grouped))
                        {
                            grouped = (span.Sheet, new List<UnhideSpan>());
                            spansBySheet[span.SheetName] = grouped;
                        }

                        grouped.spans.Add(span);
                    }
                }
                catch (Exception e)
                {
                    e.LogExceptionWarn($"{GetType().Name}.{nameof(UnhideDynamicRangeRows)} - schemaId = {schema.Id}");
                }
            }

            // An error on one sheet is logged and the remaining sheets are still processed.
            foreach (var grouped in spansBySheet.Values)
            {
                var sheet = grouped.sheet;
                var spans = grouped.spans;
                try
                {
                    UnhideSheetSpans(sheet, spans);
                }
                catch (Exception e)
                {
                    e.LogExceptionWarn($"{GetType().Name}.{nameof(UnhideDynamicRangeRows)} - sheet {spans[0].SheetName}");
                }
            }
        }

        /// <summary>
        /// One row interval on one sheet. The probe column letter names a single column whose
        /// visible cells show whether any of the rows is hidden.
        /// </summary>
        private readonly struct UnhideSpan
        {
            public UnhideSpan(_Worksheet sheet, string sheetName, int first, int last, string probeColumn,
                int schemaId)
            {
                Sheet = sheet;
                SheetName = sheetName;
                First = first;
                Last = last;
                ProbeColumn = probeColumn;
                SchemaId = schemaId;
            }

            public _Worksheet Sheet { get; }

            public string SheetName { get; }

            public int First { get; }

            public int Last { get; }

            public string ProbeColumn { get; }

            public int SchemaId { get; }
        }

        /// <summary>
        /// Yields the row spans of one dynamic range. The formula band is merged into the list span
        /// when it is on the same sheet and overlaps or touches the list rows; otherwise it gets
        /// its own span. Example: list rows 5-9 and formula rows 10-14 on one sheet pass both tests
        /// (10 ≤ 10 and 5 ≤ 15), so a single span is built from both.
        /// </summary>
        private static IEnumerable<UnhideSpan> BandSpans(Range listRange, Range formulaRange, int schemaId)
        {
            var listSheet = listRange.TryGetParentSheet();
            var listSheetName = listRange.TryGetParentSheetName();
            // A list band without a resolvable sheet yields nothing, and then its formula band is
            // not checked either.
            if (listSheet == null || listSheetName == null)
            {
                yield break;
            }


            /// The formula band joins the list span only when it is on the same sheet and on or adjacent to
            /// the list band; otherwise it gets a span of its own.
            var formulaSheetName = formulaRange.IsNullOrEmpty() ? null : formulaRange.TryGetParentSheetName();
            // Range.Row is the band's first row, so the last row is first + count − 1. For
            // example, rows 5..9 give 5 + 5 − 1 = 9.
            var listFirst = listRange.Row;
            var listLast = listFirst + listRange.Rows.Count - 1;
            // Without a formula band both formula bounds are 0; the sheet-name test below then
            // fails, because the formula sheet name is null.
            var formulaFirst = formulaSheetName == null ? 0 : formulaRange.Row;
            var formulaLast = formulaSheetName == null ? 0 : formulaFirst + formulaRange.Rows.Count - 1;
            // The sheet names here are compared with ordinal, case-sensitive equality, unlike the
            // case-insensitive comparisons elsewhere in this class.
            var separateGeometry = formulaSheetName == listSheetName &&
                                   formulaFirst <= listLast + 1 && listFirst <= formulaLast + 1;

            // BandRowSpan may return null, and then no list span is yielded.
            var listSpan = DynamicRangeZeroSuppression.BandRowSpan(listFirst, listLast,
                separateGeometry ? formulaFirst : (int?) null,
                separateGeometry ? formulaLast : (int?) null);
            if (listSpan != null)
            {
                yield return new UnhideSpan(listSheet, listSheetName, listSpan.Value.Item1, listSpan.Value.Item2,
                    DynamicRangeZeroSuppression.ColumnLetter(listRange.Column), schemaId);
            }

            if (formulaSheetName == null || separateGeometry)
            {
                yield break;
            }

            var formulaSheet = formulaRange.TryGetParentSheet();
            // A formula band on its own gets a span computed from its own rows only.
            var formulaSpan = DynamicRangeZeroSuppression.BandRowSpan(formulaRange.Row,
                formulaRange.Row + formulaRange.Rows.Count - 1, null, null);
            if (formulaSheet != null && formulaSpan != null)
            {
                yield return new UnhideSpan(formulaSheet, formulaSheetName, formulaSpan.Value.Item1,
                    formulaSpan.Value.Item2, DynamicRangeZeroSuppression.ColumnLetter(formulaRange.Column),
                    schemaId);
            }
        }

        /// <summary>
        /// Reports whether any row of the span is hidden. It compares the count of visible cells in
        /// a one-column probe with the span's row count. Example: rows 5-9 with two hidden rows
        /// give 3 visible cells, and 3 &lt; 5 means hidden.
        /// </summary>
        private static bool AnyRowHidden(UnhideSpan span)
        {
            // A one-row span is read directly rather than through SpecialCells.
            if (span.First == span.Last)
            {
                return AnyRowHiddenRowByRow(span);
            }

            var probe = span.Sheet.Range[$"{span.ProbeColumn}{span.First}", $"{span.ProbeColumn}{span.Last}"];
            try
            {
                Range visible;
                try
                {
                    // SpecialCells raises an error when no cell matches, for instance when every
                    // probed row is hidden. The fallback then reads the rows one by one.
                    visible = probe.SpecialCells(XlCellType.xlCellTypeVisible);
                }
                catch (Exception e)
                {
                    LogHelper.Debug(
                        $"{nameof(AnyRowHidden)} - SpecialCells declined for {span.First}:{span.Last} ({e.GetType().Name}); reading rows");
                    return AnyRowHiddenRowByRow(span);
                }

                try
                {
                    // The probe is one column wide, so the visible cell count equals the count of
                    // visible rows.
                    return visible.Count < span.Last - span.First + 1;
                }
                finally
                {
                    // Both COM objects are released in nested finally blocks, so they are released
                    // even when Count throws.
                    Release(visible);
                }
            }
            finally
            {
                Release(probe);
            }
        }

        /// <summary>
        /// Checks each row's Hidden flag in turn and stops at the first hidden row. A value that is
        /// not a bool is counted as hidden.
        /// </summary>
        private static bool AnyRowHiddenRowByRow(UnhideSpan span)
        {
            for (var row = span.First; row <= span.Last; row++)
            {
                // The "row:row" address selects the entire worksheet row.
                var probe = span.Sheet.Range[$"{row}:{row}", $"{row}:{row}"];
                Range probeRow = null;
                try
                {
                    probeRow = probe.EntireRow;
                    if (!(probeRow.Hidden is bool isHidden) || isHidden)
                    {
                        return true;
                    }
                }
                finally
                {
                    Release(probeRow);
                    Release(probe);
                }
            }

            return false;
        }

        /// <summary>
        /// Decrements the runtime wrapper's reference count for a COM object. The object must not
        /// be used again after this call; non-COM values and null are ignored.
        /// </summary>
        private static void Release(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }

        /// <summary>
        /// Makes every row of the span visible and logs the rows that were unhidden.
        /// </summary>
        private void UnhideRows(UnhideSpan span)
        {
            /// Filtered sheets reveal row by row - toggling Hidden on a whole filtered range would also flip
            /// the rows the filter deliberately hides.
            if (span.Sheet.TryGetFilterMode())
            {
                // Each row is unhidden with its own call, one per row.
                for (var row = span.First; row <= span.Last; row++)
                {
                    SetRowsVisible(span.Sheet, row, row);
                }
            }
            else
            {
                // Without a filter, the whole span is unhidden in a single call.
                SetRowsVisible(span.Sheet, span.First, span.Last);
            }

            LogHelper.Info(
                $"{GetType().Name}.{nameof(UnhideDynamicRangeRows)} - schemaId = {span.SchemaId}: unhid rows {span.First}:{span.Last}");
        }

        /// <summary>
        /// Redraw-time variant: every band span with hidden rows gets its own filter clear and
        /// unhide. Protection is not handled here; the redraw has already unprotected the list
        /// sheet. Any failure is logged and not rethrown.
        /// </summary>
        private void UnhideBandRows(Range listRange, Range formulaRange, int schemaId)
        {
            try
            {
                foreach (var span in BandSpans(listRange, formulaRange, schemaId))
                {
                    // Spans without hidden rows are left alone, so their filters stay in place.
                    if (AnyRowHidden(span))
                    {
                        ClearFilter(span.Sheet, new[] { span });
                        UnhideRows(span);
                    }
                }
            }
            catch (Exception e)
            {
                e.LogExceptionWarn($"{GetType().Name}.{nameof(UnhideBandRows)} - schemaId = {schemaId}");
            }
        }

        /// <summary>
        /// Unhides the hidden spans of one sheet under a single unprotect and reprotect. A sheet
        /// with no hidden spans is left untouched, and is not even unprotected.
        /// </summary>
        private void UnhideSheetSpans(_Worksheet sheet, List<UnhideSpan> spans)
        {
            var hiddenSpans = spans.Where(AnyRowHidden).ToList();
            if (hiddenSpans.Count == 0)
            {
                return;
            }

            // The sheet is unprotected only after the hidden spans have been found.
            var protectionHelper = new ProtectionHelper(sheet);
            protectionHelper.TryUnprotect();

            // Reprotection is skipped on this return, since the sheet was never unprotected.
            if (sheet.TryGetIsProtected())
            {
                /// Unprotect is best-effort: skip a sheet that is still protected - its ranges stay as-is.
                LogHelper.Warn($"{GetType().Name}.{nameof(UnhideDynamicRangeRows)} - sheet is still protected, {hiddenSpans.Count} range(s) keep their hidden rows");
                return;
            }

            try
            {
                /// One AutoFilter clear per sheet.
                ClearFilter(sheet, hiddenSpans);
                // The filter is cleared before unhiding, because rows hidden by an AutoFilter
                // would otherwise stay hidden.
                foreach (var span in hiddenSpans)
                {
                    UnhideRows(span);
                }
            }
            finally
            {
                // The sheet is reprotected even when unhiding throws.
                protectionHelper.TryProtect();
            }
        }

        /// <summary>
        /// A filtered sheet keeps rows hidden, so unhiding alone does not reveal them. Remove the AutoFilter
        /// only when its rows overlap one of the ranges.
        /// </summary>
        private void ClearFilter(_Worksheet sheet, IReadOnlyCollection<UnhideSpan> spans)
        {
            // An unfiltered sheet returns immediately.
            if (!sheet.TryGetFilterMode())
            {
                return;
            }

            // When the filter's rows cannot be read, the filter is cleared anyway.
            var filterRows = sheet.TryGetAutoFilterRows();
            // Overlap test: span [First, Last] overlaps filter rows [a, b] when First ≤ b and a ≤
            // Last. Example: a filter on rows 1-100 and a span on rows 120-130 do not overlap, so
            // the filter is kept.
            if (filterRows != null && !spans.Any(s => s.First <= filterRows.Value.Item2 && filterRows.Value.Item1 <= s.Last))
            {
                LogHelper.Info($"{GetType().Name}.{nameof(UnhideDynamicRangeRows)} - sheet is filtered outside the ranges, filter kept");
                return;
            }

            // ShowAllData shows every filtered row and leaves the AutoFilter in place.
            var shown = sheet.TryShowAllData();
            LogHelper.Info($"{GetType().Name}.{nameof(UnhideDynamicRangeRows)} - sheet is filtered, {spans.Count} range(s) with hidden rows: filter cleared={shown}");
        }

        /// <summary>
        /// Sets Hidden to false on every sheet row from first to last inclusive, then releases both
        /// COM objects.
        /// </summary>
        private static void SetRowsVisible(_Worksheet sheet, int first, int last)
        {
            var rows = sheet.Range[$"{first}:{first}", $"{last}:{last}"];
            Range entireRows = null;
            try
            {
                entireRows = rows.EntireRow;
                entireRows.Hidden = false;
            }
            finally
            {
                Release(entireRows);
                Release(rows);
            }
        }

        /// <summary>
        /// Run only after FillDynamicListDataBulkWrite for this DR range (same redraw / refresh path).
        /// </summary>
        public bool RemoveDynamicRangeAbsoluteRows(ICallContext context,
            DynamicRangesSchemas schemas, Dictionary<int, HashSet<int>> idToRowsToDeleteMap, IReadOnlyDictionary<int, HashSet<int>> idToDrawnRowsMap)
        {
            var status = true;
            
            // Calculation mode is switched once for all the deletes below.
            var zeroszerosSuppressCalculationStateSwitched = false;
            // The app reference is used only after the deletes, to read the moved addresses of the
            // list names.
            var app = context.RunningApp.App.AsExcelApp();
            try
            {
                // Calculation is set to manual once for every delete below and is restored in the
                // finally block.
                _calculationModeSwitcher.SwitchToManualMode(context, _ctrl?.PerformanceManager?.GetLastSummary(context)?.Refresh,
                    $"{nameof(DynamicRangeDraw)}.{nameof(RemoveDynamicRangeAbsoluteRows)}", true);
                zeroszerosSuppressCalculationStateSwitched = true;
                // Per range id, the planned delete ranges, the list and formula ranges read while
                // planning, the action, the suppressed row count, and the optional kept anchor.
                var rangesByIdToDelete = new Dictionary<int, (List<Range> rangesToDelete,Range listRange, Range formulaRange, DynamicRangePostValidationAction action, int suppressedRowsCount, DynamicRangeZeroSuppression.AnchorKeep? anchorKeep)>();
                // ToDictionary throws on duplicate ids, and the catch below then logs the
                // exception.
                var schemasById = schemas.ToDictionary(s => s.Id, s => s);
                // Pass 1 plans every range's deletes before any row is deleted. Ids without rows
                // or with an empty row set are skipped.
                foreach (var schema in schemas)
                {
                    if (idToRowsToDeleteMap.TryGetValue(schema.Id, out var rows) && !rows.IsNullOrEmpty())
                    {
                        // drawnRows stays null when the id has no entry in the drawn-rows map.
                        idToDrawnRowsMap.TryGetValue(schema.Id, out var drawnRows);
                        var rangesToDelete =
                            RetrieveRangesToDeleteFromDynamicRange(context, schema, rows, drawnRows);
                        rangesByIdToDelete.Add(schema.Id, rangesToDelete);
                    }
                }

                // Pass 2 deletes the planned ranges, in the order of the planning dictionary.
                foreach (var entry in rangesByIdToDelete)
                {
                    if (schemasById.TryGetValue(entry.Key, out var schema))
                    {
                        idToDrawnRowsMap.TryGetValue(entry.Key, out var drawnRows);
                        var toDelete = entry.Value;
                        status = DeleteRangesFromDynamicRange(context, schema, toDelete.rangesToDelete, toDelete.listRange,
                            toDelete.formulaRange, toDelete.action, toDelete.suppressedRowsCount, toDelete.anchorKeep,
                            drawnRows?.Count ?? 0);
                    }
                }

                // Deletes shift rows up, so the address of each affected emptyDynamicRange error
                // is reset to the current first cell of its list name.
                var emptyDynamicRangesErrors = _ctrl.DataErrorsAPI.Get(context.FilePath)
                    .GetByType(DataErrorType.emptyDynamicRange);
                if (emptyDynamicRangesErrors != null && emptyDynamicRangesErrors.Any())
                {
                    foreach (var entry in rangesByIdToDelete)
                    {
                        var schemaId = entry.Key;
                        var schemaIdAsString = schemaId.ToStringOrEmpty();
                        if (schemaIdAsString.IsNullOrWhiteSpace())
                            continue;

                        // Errors are matched by the id as a string, so an empty id string is
                        // skipped above.
                        var emptyDynamicRangesError =
                            emptyDynamicRangesErrors.Values.FirstOrDefault(e => e.Id == schemaIdAsString);
                        if (emptyDynamicRangesError != null && schemasById.TryGetValue(schemaId, out var schema))
                        {
                            var rangeName = $"{DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST}{schemaId}";
                            var cell = app.GetCellByNamedRange(rangeName);
                            if (cell != null)
                            {
                                emptyDynamicRangesError.Address = cell.FirstCell().TryGetAddress();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Error($"{GetType().Name}.{nameof(RetrieveRangesToDeleteFromDynamicRange)} {e.Message}");
            }
            finally
            {
                // The previous calculation mode is restored only when the switch to manual
                // succeeded.
                if (zeroszerosSuppressCalculationStateSwitched)
                {
                    // Return-zero-when-missing mode is turned on only while the previous
                    // calculation mode is restored, and turned off right after.
                    _ctrl.Functions.ReturnZeroWhenMissingMode(true);
                    _calculationModeSwitcher.SwitchToPreviousMode(context, _ctrl?.PerformanceManager?.GetLastSummary(context)?.Refresh, $"{nameof(DynamicRangeDraw)}.{nameof(RemoveDynamicRangeAbsoluteRows)}");
                    _ctrl.Functions.ReturnZeroWhenMissingMode(false);
                }
            }

            return status;
        }

        /// <summary>
        /// Deletes one range's planned rows with an upward shift, then finishes any kept anchor and
        /// the no-data case. Interactive mode, alerts and, for batched deletes, screen updating are
        /// turned off and restored afterwards. The affected sheets are unprotected and reprotected,
        /// and the schema's ranges are refreshed on every exit path.
        /// </summary>
        private bool DeleteRangesFromDynamicRange(ICallContext context,
            DynamicRangeSchema schema, List<Range> rangesToDelete, Range listRange, Range formulaRange, 
            DynamicRangePostValidationAction action, int suppressedRowsCount,
            DynamicRangeZeroSuppression.AnchorKeep? anchorKeep = null, int drawnRowsCount = 0)
        {
            LogHelper.Info($"{GetType().Name}.{nameof(DeleteRangesFromDynamicRange)}, schemaId = {schema?.Id}, schemaName = {schema?.Name}");
            var performanceSummary = _ctrl.PerformanceManager.GetLastSummary(context)?.Refresh?.DynamicRangesRefreshSummary;
            // The summary row count is the count of drawn rows, not the schema's data count.
            performanceSummary?.AddOrUpdate(new DynamicRangePerformanceSummary()
            {
                Name = schema?.Name,
                Id = schema?.Id,
                NumOfColumns = schema?.Fields?.Count ?? 0,
                NumOfRows = drawnRowsCount,
                ZeroSuppressionNumOfRowsToDelete = suppressedRowsCount
            });

            /// Nothing to delete: only refresh the schema ranges.
            if (rangesToDelete.Count == 0 && action != DynamicRangePostValidationAction.NoData && anchorKeep == null)
            {
                if (schema != null)
                {
                    schema.FormulaRange = new SelectedRange(formulaRange);
                    schema.ListRange = new SelectedRange(listRange);
                }

                return true;
            }

            // The suppression timer is started only after the no-op return above, so that path
            // records no timing.
            var drRangeInfo = performanceSummary?.GetById(schema?.Id ?? 0);
            drRangeInfo?.StartSuppressZerosPerformance();


            var deleteSucceeded = true;
            var app = context.RunningApp.App.AsExcelApp();

            // These getters return null when a value cannot be read. A null value is neither
            // changed nor restored below.
            var archivedAlerts = app.SafeGetAlerts();
            var archivedInteractive = app.SafeGetInteractive();

            // Ranges are deleted with an upward shift; a batched delete is used only when the bands can be
            // deleted together on one sheet.
            var isFormulaRangeEmpty = formulaRange.IsNullOrEmpty();
            // Deletes happen on the formula band's sheet, or on the list band's sheet when there
            // is no formula band.
            var deleteSheet = isFormulaRangeEmpty ? listRange.TryGetParentSheet() : formulaRange.TryGetParentSheet();
            var canBatchBands = DynamicRangeZeroSuppression.CanBatchBands(isFormulaRangeEmpty,
                listRange.TryGetParentSheetName(), formulaRange.TryGetParentSheetName());
            // Batching needs its flag, the CanBatchBands verdict and a resolved sheet; otherwise
            // each range is deleted on its own.
            var batched = FeatureFlags.DynamicRangeFeatureFlags.IsBatchedZeroSuppressionDeleteEnabled && canBatchBands
                && deleteSheet != null;
            // Screen updating is read, and later changed, only for batched deletes.
            var archivedScreenUpdating = batched ? app.SafeGetScreenUpdating() : null;
            // This helper covers the sheet on which the deletes run.
            var tailoredProtection =
                new ProtectionHelper(deleteSheet);
            // A second helper is created only when the list band sits on a different sheet from
            // the formula band, so neither sheet is handled twice.
            var listProtection = isFormulaRangeEmpty ||
                                 string.Equals(listRange.TryGetParentSheetName(), formulaRange.TryGetParentSheetName(),
                                     StringComparison.OrdinalIgnoreCase)
                ? null
                : new ProtectionHelper(listRange.TryGetParentSheet());
            try
            {
                if (archivedInteractive != null)
                {
                    app.SafeSetInteractive(false);
                }

                if (archivedAlerts != null)
                {
                    app.SafeSetAlerts(false);
                }

                if (archivedScreenUpdating != null)
                {
                    app.SafeEnableScreenUpdating(false);
                }

                tailoredProtection.TryUnprotect();
                listProtection?.TryUnprotect();

                var removalLog = new StringBuilder();
                var addresses = batched
                    ? rangesToDelete.Select(r => r.TryGetAddress()).ToList()
                    : null;
                // PlanBatchedDeletes groups indexes into the address list, with 250 passed as its
                // limit. Each group is deleted as one multi-area range.
                var plannedBatches = batched
                    ? DynamicRangeZeroSuppression.PlanBatchedDeletes(addresses, 250)
                    : null;
                if (plannedBatches != null && plannedBatches.Count > 0)
                {
                    foreach (var batch in plannedBatches)
                    {
                        // Example: addresses "A5:F7" and "A10:F10" join into "A5:F7,A10:F10",
                        // which is deleted in one call.
                        var address = string.Join(",", batch.Select(i => addresses[i]));
                        var deleted = deleteSheet.TryCreateMultiAreaRange(address)
                            .TryDeleteRange(XlDeleteShiftDirection.xlShiftUp);
                        // Only a failed batch with more than one range is retried range by range.
                        // A failed single-range batch is just logged as failed below.
                        if (!deleted && batch.Count > 1)
                        {
                            /// Whole-batch fallback: retry per range.
                            deleted = true;
                            foreach (var i in batch)
                            {
                                var retryRangeDeleted = rangesToDelete[i].TryDeleteRange(XlDeleteShiftDirection.xlShiftUp);
                                removalLog.Append(removalLog.Length > 0 ? ", " : string.Empty)
                                    .Append(addresses[i])
                                    .Append("(retry)->")
                                    .Append(retryRangeDeleted);
                                if (!retryRangeDeleted)
                                {
                                    deleted = false;
                                }
                            }

                            if (!deleted)
                            {
                                deleteSucceeded = false;
                            }
                        }
                        else
                        {
                            removalLog.Append(removalLog.Length > 0 ? ", " : string.Empty)
                                .Append(address)
                                .Append("->")
                                .Append(deleted);
                            if (!deleted)
                            {
                                deleteSucceeded = false;
                            }
                        }
                    }
                }
                else
                {
                    // Without batching, each range is deleted on its own, and one failure does not
                    // stop the rest.
                    foreach (var range in rangesToDelete)
                    {
                        var rangeAddress = range.TryGetAddress() ?? "(address unavailable)";
                        var rangeDeleted = range.TryDeleteRange(XlDeleteShiftDirection.xlShiftUp);
                        removalLog.Append(removalLog.Length > 0 ? ", " : string.Empty)
                            .Append(rangeAddress)
                            .Append("->")
                            .Append(rangeDeleted);
                        if (!rangeDeleted)
                        {
                            deleteSucceeded = false;
                        }
                    }
                }


                if (removalLog.Length > 0)
                {
                    LogHelper.Info(
                        $"{GetType().Name}.{nameof(DeleteRangesFromDynamicRange)} - schemaId = {schema?.Id}: deleted {removalLog}");
                }

                // A kept anchor is finished only when every delete succeeded. Otherwise the zero
                // row stays, and a warning is logged.
                if (anchorKeep != null)
                {
                    if (deleteSucceeded && FinishKeptAnchor(listRange, formulaRange, anchorKeep.Value.Inverted))
                    {
                        LogHelper.Info(
                            $"{GetType().Name}.{nameof(DeleteRangesFromDynamicRange)} - schemaId = {schema?.Id}: " +
                            $"kept zero row is the anchor now (healed={anchorKeep.Value.Inverted})");
                    }
                    else
                    {
                        LogHelper.Warn(
                            $"{GetType().Name}.{nameof(DeleteRangesFromDynamicRange)} - schemaId = {schema?.Id}: " +
                            $"kept zero row {anchorKeep.Value.AnchorRow} was not cleared (deleteSucceeded={deleteSucceeded}); the band keeps a zero row");
                    }
                }

                // if NoData,
                // Set "no data" - "SetNoDataAvailable" will do it for listRange
                // after that, we won't change anything
                if (action == DynamicRangePostValidationAction.NoData)
                {
                    // In the no-data case the anchor buffer row is cleared only when the deletes
                    // succeeded and the stacked-band flag is on. The no-data text is then written,
                    // and its result becomes the return value.
                    if (deleteSucceeded &&
                        FeatureFlags.DynamicRangeFeatureFlags.IsStackedBandFixEnabled)
                    {
                        ClearAnchorBufferAfterCollapse(listRange, formulaRange);
                    }

                    return SetNoDataAvailable(listRange);
                }

                return deleteSucceeded;
            }
            catch (Exception e)
            {
                LogHelper.Error(
                    $"{GetType().Name}.{nameof(DeleteRangesFromDynamicRange)} - schemaId = {schema?.Id} {e.Message}");
                return false;
            }
            finally
            {
                // The application settings are restored before the schema is updated and before
                // the sheets are reprotected.
                if (archivedInteractive != null)
                {
                    app.SafeSetInteractive(archivedInteractive.Value);
                }

                if (archivedAlerts != null)
                {
                    app.SafeSetAlerts(archivedAlerts.Value);
                }

                if (archivedScreenUpdating != null)
                {
                    app.SafeEnableScreenUpdating(archivedScreenUpdating.Value);
                }

                /// Refresh the schema ranges whichever return path executed.
                if (schema != null)
                {
                    // The range objects stored on the schema are the ones read during planning,
                    // after Excel has applied the deletes to them.
                    schema.FormulaRange = new SelectedRange(formulaRange);
                    schema.ListRange = new SelectedRange(listRange);
                }

                drRangeInfo?.StopSuppressZerosPerformance();
                
                // Reprotection runs in reverse order of unprotection.
                listProtection?.TryProtect();
                tailoredProtection.TryProtect();
            }
        }

        /// <summary>
        /// Clears the second (anchor buffer) row of a 2-row band across the list and formula columns.
        /// Declines when the anchor row is disabled, the bands are not 2 rows starting on the same row,
        /// or the formula band holds its formulas on the second row.
        /// </summary>
        private static bool ClearAnchorBufferAfterCollapse(Range listRange, Range formulaRange)
        {
            // Declines quietly when the anchor flag is off or the list band is missing. Example:
            // list B5:C6 and formula E5:G6 clear B6:G6, including the column between the bands.
            // Only contents are cleared; formats stay.
            try
            {
                if (!FeatureFlags.DynamicRangeFeatureFlags.IsAnchorRowEnabled || listRange.IsNullOrEmpty())
                {
                    return false;
                }

                // Only a 2-row list band has a buffer row.
                if (listRange.Rows.Count != 2)
                {
                    return false;
                }

                var listFirst = listRange.FirstCell();
                var listLast = listRange.LastCell();
                if (listFirst == null || listLast == null)
                {
                    return false;
                }

                var firstColumn = listFirst.Column;
                var lastColumn = listLast.Column;
                if (!formulaRange.IsNullOrEmpty())
                {
                    var formulaFirst = formulaRange.FirstCell();
                    var formulaLast = formulaRange.LastCell();
                    if (formulaFirst == null || formulaLast == null)
                    {
                        return false;
                    }

                    // The formula band must start on the list's first row and also be 2 rows, or
                    // the clear is declined.
                    if (formulaFirst.Row != listFirst.Row || formulaRange.Rows.Count != 2)
                    {
                        return false;
                    }

                    // Offset 1 means the formulas sit on the second row, which is the buffer row,
                    // so clearing it would remove them.
                    if (formulaRange.TryGetFirstFormulaRowOffset() == 1)
                    {
                        return false;
                    }

                    firstColumn = Math.Min(firstColumn, formulaFirst.Column);
                    lastColumn = Math.Max(lastColumn, formulaLast.Column);
                }

                // The buffer row is always the row directly below the list band's first row.
                var bufferRow = listFirst.Row + 1;
                var bufferRange = listRange.Worksheet.TryCreateRange(bufferRow, firstColumn, bufferRow, lastColumn);
                if (bufferRange == null)
                {
                    return false;
                }

                bufferRange.ClearContents();
                return true;
            }
            catch (Exception e)
            {
                e.LogExceptionWarn($"{nameof(DynamicRangeDraw)}.{nameof(ClearAnchorBufferAfterCollapse)}");
            }

            return false;
        }

        /// <summary>
        /// Finishes a kept anchor after the deletes: for an inverted band the bottom row is first moved up
        /// (formulas, then list values), then the anchor buffer row is cleared. Returns false on any mismatch.
        /// </summary>
        internal static bool FinishKeptAnchor(Range listRange, Range formulaRange, bool inverted)
        {
            // For an inverted band the formulas move first and the list values second. If either
            // move fails, nothing is cleared and the result is false.
            try
            {
                if (inverted)
                {
                    if (!MoveBottomRowUp(formulaRange, true) || !MoveBottomRowUp(listRange, false))
                    {
                        return false;
                    }
                }

                // The buffer clear decides the result; a declined clear yields false.
                return ClearAnchorBufferAfterCollapse(listRange, formulaRange);
            }
            catch (Exception e)
            {
                e.LogExceptionWarn($"{nameof(DynamicRangeDraw)}.{nameof(FinishKeptAnchor)}");
                return false;
            }
        }

        /// <summary>
        /// Copies the bottom row of a 2-row band onto its top row (formulas or values). No-op for an empty
        /// range; fails closed on anything but a 2-row band.
        /// </summary>
        private static bool MoveBottomRowUp(Range band, bool formulas)
        {
            // A missing band counts as success, so a list band without a formula band can still
            // move its values.
            if (band.IsNullOrEmpty())
            {
                return true;
            }

            if (band.Rows.Count != 2)
            {
                return false;
            }

            if (!(band.Rows[1] is Range top) || !(band.Rows[2] is Range bottom))
            {
                return false;
            }

            if (formulas)
            {
                // R1C1 text keeps relative references as row and column offsets, so a formula
                // copied up one row points at cells relative to its new row.
                top.FormulaR1C1 = bottom.FormulaR1C1;
            }
            else
            {
                // Values are copied as one array from the bottom row to the top row.
                top.Value2 = bottom.Value2;
            }

            return true;
        }
        
        /// <summary>
        /// Returns the list of ranges to delete rows from. if data bands are on the same sheets and next to each other - send one big range instead of 2 split ranges
        /// </summary>
        private (List<Range> rangesToDelete, Range listRange, Range formulaRange, 
            DynamicRangePostValidationAction action, int suppressedRowsCount,
            DynamicRangeZeroSuppression.AnchorKeep? anchorKeep) RetrieveRangesToDeleteFromDynamicRange(ICallContext context,
            DynamicRangeSchema schema,
            HashSet<int> absoluteRowsToDelete, HashSet<int> drawnRows)
        {
            // Plans the deletes for one dynamic range from its absolute sheet rows. It drops rows
            // outside the current band, handles the buffer-only and all-zero cases, and may keep
            // one zero row as the anchor. Consecutive rows are grouped into ranges across the
            // band, the combined band or the widened bands, and the suppressed data row count is
            // returned with them.
            var rangesToDelete = new List<Range>();
            var app = context.RunningApp.App.AsExcelApp();
            // The formatted row list is used only in the log messages.
            var rowsToDelete = DynamicRangeZeroSuppression.FormatRows(absoluteRowsToDelete);
            
            LogHelper.Info(
                $"{GetType().Name}.{nameof(RetrieveRangesToDeleteFromDynamicRange)} - schemaId = {schema.Id}, rowsToDelete = {rowsToDelete}");
            var formulaNameRange = $"{DynamicRangeConstants.DR_DYNAMIC_RANGE_FORMULA}{schema.Id}";
            var listNameRange = $"{DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST}{schema.Id}";
            // The names are resolved again here, so planning uses the bands as they are now, after
            // any earlier redraw resize.
            var listRange = app.GetCellByNamedRange(listNameRange);
            var formulaRange = app.GetCellByNamedRange(formulaNameRange);
            var action = DynamicRangePostValidationAction.DoNotStrip;
            try
            {
                var listFirstCell = listRange.FirstCell();
                var listLastCell = listRange.LastCell();
                if (listFirstCell == null || listLastCell == null)
                {
                    // Without list cells nothing is planned, and DoNotStrip with no ranges leads
                    // to the no-op path when deleting.
                    return (rangesToDelete, listRange, formulaRange, action, 0, null);
                }

                var formulaFirstCell = formulaRange.IsNullOrEmpty() ? null : formulaRange.FirstCell();
                var formulaLastCell = formulaRange.IsNullOrEmpty() ? null : formulaRange.LastCell();

                // The extent follows the formula band when there is one, the list band otherwise.
                var extentFirstRow = formulaFirstCell?.Row ?? listFirstCell.Row;
                var extentLastRow = formulaLastCell?.Row ?? listLastCell.Row;

                // Rows outside the current extent were collected for an older geometry; they are
                // split off and only logged.
                var (batchDeleteRows, staleRows) =
                    DynamicRangeZeroSuppression.FilterToCurrentExtent(absoluteRowsToDelete, extentFirstRow, extentLastRow);
                if (staleRows.Count > 0)
                {
                    LogHelper.Warn($"{GetType().Name}.{nameof(RetrieveRangesToDeleteFromDynamicRange)} - schemaId = {schema.Id}: " +
                                   $"dropping stale zero-suppression rows [{DynamicRangeZeroSuppression.FormatRows(staleRows)}] " +
                                   $"outside current formula extent {extentFirstRow}-{extentLastRow}");
                }

                if (batchDeleteRows.Count == 0)
                {
                    // StopHandling with no ranges makes the delete step just refresh the schema
                    // ranges and return true.
                    return (rangesToDelete, listRange, formulaRange, DynamicRangePostValidationAction.StopHandling, 0, null);
                }

                var templateCount = listRange.Rows.Count;
                // The data row count comes from DataRowsCountForGates. It is given the anchor-keep
                // flag, the drawn rows, the extent and the schema's data count.
                var dataRows = DynamicRangeZeroSuppression.DataRowsCountForGates(
                    FeatureFlags.DynamicRangeFeatureFlags.IsZeroSuppressionKeepsAnchorEnabled,
                    drawnRows, extentFirstRow, extentLastRow, schema.Data?.Count ?? 0);
                var isStackedBandFixEnabled = FeatureFlags.DynamicRangeFeatureFlags.IsStackedBandFixEnabled;
                var isAnchorRowEnabled = FeatureFlags.DynamicRangeFeatureFlags.IsAnchorRowEnabled;

                /// Only the anchor buffer row is to be suppressed: clear it instead of deleting.
                if (isStackedBandFixEnabled
                    && DynamicRangeZeroSuppression.IsBufferOnlySuppress(
                        isAnchorRowEnabled, 2, templateCount, dataRows, batchDeleteRows.Count,
                        batchDeleteRows.Contains(extentLastRow) && extentLastRow != extentFirstRow))
                {
                    // Here the suppressed row is only the anchor buffer row, so it is cleared
                    // instead of deleted. If the clear declines, the row is left as it is.
                    if (ClearAnchorBufferAfterCollapse(listRange, formulaRange))
                    {
                        LogHelper.Info(
                            $"{GetType().Name}.{nameof(RetrieveRangesToDeleteFromDynamicRange)} - schemaId = {schema.Id}: " +
                            $"cleared contaminated anchor buffer row {extentLastRow} instead of deleting");
                    }
                    else
                    {
                        LogHelper.Warn(
                            $"{GetType().Name}.{nameof(RetrieveRangesToDeleteFromDynamicRange)} - schemaId = {schema.Id}: " +
                            $"contaminated anchor buffer row {extentLastRow} detected but the clear declined (desynced or inverted band); leaving as-is");
                    }

                    // After a clear, or a declined clear, nothing is deleted for this range.
                    return (rangesToDelete, listRange, formulaRange, DynamicRangePostValidationAction.StopHandling, 0, null);
                }

                // The extent row count is inclusive. For example, rows 5 through 12 give 12 − 5 +
                // 1 = 8.
                var totalRows = extentLastRow - extentFirstRow + 1;
                var isAllZeros = DynamicRangeZeroSuppression.ShouldTreatAsEmptyData(
                    isAnchorRowEnabled && isStackedBandFixEnabled,
                    2, totalRows, dataRows, batchDeleteRows.Count,
                    batchDeleteRows.Contains(extentFirstRow));
                LogHelper.Info($"{GetType().Name}.{nameof(RetrieveRangesToDeleteFromDynamicRange)} - schemaId = {schema.Id}: " +
                               $"extent {extentFirstRow}-{extentLastRow}, namedRows={templateCount}, dataRows={dataRows}, " +
                               $"flooredAllZero={isAllZeros}, suppressRows=[{DynamicRangeZeroSuppression.FormatRows(batchDeleteRows)}]");
                // When every data row is suppressed, HandleEmptyData records the empty-range error
                // and returns NoData or StopHandling. StopHandling then makes
                // RetrieveRangesToDelete plan nothing.
                if (isAllZeros)
                {
                    action = HandleEmptyData(context, schema, listRange);
                }

                // Stays null unless every anchor flag is on and TryPlanAnchorKeep finds a zero row
                // to keep.
                DynamicRangeZeroSuppression.AnchorKeep? anchorKeep = null;
                if (!isAllZeros
                    && isAnchorRowEnabled
                    && isStackedBandFixEnabled
                    && FeatureFlags.DynamicRangeFeatureFlags.IsZeroSuppressionKeepsAnchorEnabled
                    && DynamicRangeZeroSuppression.TryPlanAnchorKeep(
                        extentFirstRow, extentLastRow, batchDeleteRows, out var keptAnchor))
                {
                    // The kept row is removed from the delete set, so it survives the deletes and
                    // FinishKeptAnchor can turn it into the anchor.
                    batchDeleteRows.Remove(keptAnchor.AnchorRow);
                    anchorKeep = keptAnchor;
                    LogHelper.Info($"{GetType().Name}.{nameof(RetrieveRangesToDeleteFromDynamicRange)} - " +
                                   $"schemaId = {schema.Id}: keeping zero row {keptAnchor.AnchorRow} as the anchor " +
                                   $"of data row {keptAnchor.SurvivorRow} (inverted={keptAnchor.Inverted})");
                }

                // Each inner list becomes one range, running from its first row to its last row.
                var sequences = batchDeleteRows.ToList().FindConsecutiveSequences();

                /// Combined-band path: the whole data+formula band is deleted in one go.
                var combinedBand = isStackedBandFixEnabled
                    ? TryGetCombinedBand(listRange, formulaRange)
                    : null;
                // The band shape chooses the target: one combined range, a lone list band widened
                // to its structural columns, or each of two separate bands widened on its own
                // sheet.
                List<Range> rangesToDel;
                if (combinedBand != null)
                {
                    /// Delete only the structural columns owned by this range's bands.
                    var (structuralFirstCol, structuralLastCol) =
                        GetStackedStructuralColumns(context, combinedBand);
                    // Widening makes the deletes cover every structural column this band owns on
                    // the sheet, not only its own columns.
                    combinedBand = WidenBandToStructuralColumns(
                        combinedBand, structuralFirstCol, structuralLastCol);
                    rangesToDel = RetrieveRangesToDelete(combinedBand, sequences, action);
                }
                else if (formulaRange.IsNullOrEmpty())
                {
                    var (structuralFirstCol, structuralLastCol)
                        = GetStackedStructuralColumns(context, listRange);
                    var listTargetRange = listRange;
                    // The list band is widened only when structural columns exist and lie outside
                    // its own column bounds.
                    if (structuralFirstCol > 0 && listFirstCell != null && listLastCell != null
                        && (structuralFirstCol < listFirstCell.Column || structuralLastCol > listLastCell.Column))
                    {
                        listTargetRange = listRange.Worksheet.TryCreateRange(
                            listFirstCell.Row, Math.Min(structuralFirstCol, listFirstCell.Column),
                            listLastCell.Row, Math.Max(structuralLastCol, listLastCell.Column))
                            ?? listRange;
                    }

                    rangesToDel = RetrieveRangesToDelete(listTargetRange, sequences, action);
                }
                else
                {
                    /// Separate bands: each band is widened to the structural columns of its own sheet.
                    var (separateListColumns, separateFormulaColumns) =
                        GetSeparateBandStructuralColumns(context, listRange, formulaRange);
                    // The log is written only when at least one band received structural columns.
                    if (separateListColumns.first > 0 || separateFormulaColumns.first > 0)
                    {
                        LogHelper.Info($"{GetType().Name}.{nameof(RetrieveRangesToDeleteFromDynamicRange)} - " +
                                       $"schemaId = {schema.Id}: separate-band structural columns list " +
                                       $"{separateListColumns.first}-{separateListColumns.last}, " +
                                       $"formula {separateFormulaColumns.first}-{separateFormulaColumns.last}");
                    }

                    var formulaTargetRange = WidenBandToStructuralColumns(
                        formulaRange, separateFormulaColumns.first, separateFormulaColumns.last);
                    var listTargetRange = WidenBandToStructuralColumns(
                        listRange, separateListColumns.first, separateListColumns.last);

                    // Separate bands give one range per row run in each band, formula ranges first
                    // and list ranges after.
                    rangesToDel = RetrieveRangesToDelete(formulaTargetRange, sequences, action);
                    rangesToDel.AddRange(RetrieveRangesToDelete(listTargetRange, sequences, action));
                }

                LogHelper.Info(
                    $"{GetType().Name}.{nameof(RetrieveRangesToDeleteFromDynamicRange)}, schemaId - {schema?.Id}, schemaName = {schema?.Name}, combinedBand={combinedBand != null}, ranges to delete: {string.Join(",", rangesToDel.Select(r => r.TryGetAddress()))}");
                rangesToDelete.AddRange(rangesToDel);
                // Separate bands delete every data row twice, once in each band, so the summed row
                // count is halved. Example: rows 5-7 and 10 give 3 + 1 rows per band, 8 in total,
                // and 8 / 2 = 4 suppressed rows.
                var rowsDeletedInPlaceOfFormulas = combinedBand != null || formulaRange.IsNullOrEmpty() ? 1 : 2;
                var rowsDeletedCount = rangesToDel.Sum(r => r.TryGetRowsCount());
                // Math.Max keeps the divisor at least 1.
                return (rangesToDelete, listRange, formulaRange, action, rowsDeletedCount / Math.Max(1,rowsDeletedInPlaceOfFormulas),
                    anchorKeep);
            }
            catch (Exception e)
            {
                LogHelper.Error(
                    $"{GetType().Name}.{nameof(RetrieveRangesToDeleteFromDynamicRange)} - schemaId = {schema.Id}, rowsToDelete = {rowsToDelete} {e.Message}");
                return (rangesToDelete, listRange, formulaRange, action, 0, null);
            }
        }

        private List<Range> RetrieveRangesToDelete(Range mainRange,
            List<List<int>> consecutiveSeqs, DynamicRangePostValidationAction action)
        {
            // Converts row runs into sheet ranges that span mainRange's columns. Nothing is
            // returned for StopHandling or when there are no runs.
            var ranges = new List<Range>();
            if (action == DynamicRangePostValidationAction.StopHandling ||
                !consecutiveSeqs.Any())
            {
                return ranges;
            }

            var worksheet = mainRange?.Worksheet;
            if (worksheet == null)
            {
                return ranges;
            }

            var mainRangeFirstCol = mainRange.FirstCell().Column;
            var mainRangeLastCol = mainRange.LastCell().Column;
            // In the no-data case the runs are ignored; the whole band below the kept rows is
            // deleted as one range.
            if (action == DynamicRangePostValidationAction.NoData)
            {
                // A single run of one row leaves nothing to delete, since that row is the one that
                // stays.
                if (consecutiveSeqs.Count == 1 &&
                    consecutiveSeqs.First().Count == 1)
                {
                    return ranges; //only one row to delete - no more rows to delete
                }

                // With both anchor flags on, two rows are kept, the first row and the buffer row.
                // Otherwise one row is kept. Example: band rows 5-12 with offset 2 delete rows
                // 7-12.
                var anchorOffset = FeatureFlags.DynamicRangeFeatureFlags.IsAnchorRowEnabled
                                   && FeatureFlags.DynamicRangeFeatureFlags.IsStackedBandFixEnabled
                    ? 2
                    : 1;
                var startRow = mainRange.FirstCell().Row + anchorOffset;
                var endRow = mainRange.LastCell().Row;
                if (startRow > endRow)
                {
                    return ranges;
                }

                Range range = worksheet.Range[
                    worksheet.Cells[startRow, mainRangeFirstCol],
                    worksheet.Cells[endRow, mainRangeLastCol]
                ];
                ranges.Add(range);
                return ranges;
            }

            // Outside the no-data case, every run becomes one range from its first to its last row
            // across the band's columns.
            foreach (var consecutivelyRow in consecutiveSeqs)
            {
                var firstRow = consecutivelyRow.First();
                var lastRow = consecutivelyRow.Last();
                Range range = worksheet.Range[
                    worksheet.Cells[firstRow, mainRangeFirstCol],
                    worksheet.Cells[lastRow, mainRangeLastCol]
                ];
                ranges.Add(range);
            }

            return ranges;
        }

        private void FillDynamicListDataBulkWrite(DynamicRangeData dynamicRangeData, Range dynTableListRange,
            AxisList fields)
        {
            // Writes the list data column by column, in row batches of at most this size. A failed
            // batch is written again cell by cell. Example: 1200 rows with a limit of 500 give 3
            // batches per column, covering rows 0-499, 500-999 and 1000-1199.
            var maxBatchSize = DynamicRangeConstants.REFRESH_DYNAMIC_RANGE_LIST_BATCH_SIZE;
            var rowCount = dynamicRangeData.Count;
            // The column count comes from the first data row; every row is assumed to be at least
            // that wide.
            var columnCount = rowCount > 0 ? dynamicRangeData[0].Count : 0;

            if (rowCount == 0 || columnCount == 0)
            {
                LogHelper.Warn($"FillDynamicListDataBulkWrite - No data to fill");
                return;
            }

            var optimalBatchSize = Math.Min(rowCount, maxBatchSize);
            // Ceiling makes the last, shorter batch count. Example: 1200 / 500 = 2.4, which
            // becomes 3.
            var totalBatches = (int)Math.Ceiling((double)rowCount / optimalBatchSize);

            var isNullAsBlank = FeatureFlags.DynamicRangeFeatureFlags.IsNullAsBlankEnabled;
            LogHelper.Debug(
                $"FillDynamicListDataBulkWrite - Starting: {rowCount} rows × {columnCount} cols, {totalBatches} batches per column, nullAsBlank={isNullAsBlank}");

            var totalBatchesProcessed = 0;
            var batchesSucceeded = 0;
            var batchesFailed = 0;

            // An unexpected error skips only the current column; the other columns are still
            // written.
            for (var colIndex = 0; colIndex < columnCount; colIndex++)
            {
                try
                {
                    var columnRange = (Range)dynTableListRange.Columns[colIndex + 1];
                    // The number format is read from the column's first cell and put back on each
                    // batch after writing.
                    var columnFormat = ((Range)columnRange.Cells[1, 1]).NumberFormat;
                    // Null replacement is decided per column from its field. Columns past the end
                    // of the field list get "".
                    var nullFill = GetListNullReplacement(
                        fields != null && colIndex < fields.Count ? fields[colIndex] : null,
                        isNullAsBlank);

                    for (var batchIndex = 0; batchIndex < totalBatches; batchIndex++)
                    {
                        var startRow = batchIndex * optimalBatchSize;
                        var endRow = Math.Min(startRow + optimalBatchSize, rowCount);
                        var batchRowCount = endRow - startRow;

                        totalBatchesProcessed++;

                        try
                        {
                            var batchValues = new object[batchRowCount, 1];
                            for (var i = 0; i < batchRowCount; i++)
                            {
                                var cellValue = dynamicRangeData[startRow + i][colIndex];

                                // String values are HTML-decoded before writing; other types are
                                // written as they are.
                                if (cellValue is string stringValue)
                                {
                                    cellValue = StringUtils.HtmlDecode(stringValue);
                                }

                                // A null entry gets the column's null replacement (see GetListNullReplacement).
                                batchValues[i, 0] = cellValue ?? nullFill;
                            }

                            // The offset is counted from the column's first cell, so batch rows
                            // are 0-based data indexes.
                            var batchRange = columnRange.Offset[startRow, 0].Resize[batchRowCount, 1];
                            // Text format is applied before the write so Excel stores the strings
                            // as text rather than converting them to numbers or dates. The
                            // column's own format is put back afterwards.
                            batchRange.NumberFormat = RangeExtensions.TEXT_FORMAT;
                            batchRange.Value2 = batchValues;
                            batchRange.NumberFormat = columnFormat;
                            batchesSucceeded++;
                        }
                        catch (System.Exception ex)
                        {
                            batchesFailed++;
                            ex.LogExceptionError(
                                $"FillDynamicListDataBulkWrite - Column {colIndex + 1} Batch {batchIndex + 1}/{totalBatches} FAILED (rows {startRow + 1}-{endRow}), using cell-by-cell fallback");
                            // The fallback writes only this batch's rows, from startRow up to but
                            // not including endRow.
                            FillBatchCellByCell(dynamicRangeData, columnRange, colIndex, startRow, endRow, nullFill);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    ex.LogExceptionError(
                        $"FillDynamicListDataBulkWrite - Column {colIndex + 1}/{columnCount}: Unexpected error, skipping column");
                }
            }

            LogHelper.Info(
                $"FillDynamicListDataBulkWrite - COMPLETE: Total batches={totalBatchesProcessed}, Succeeded={batchesSucceeded}, Failed={batchesFailed}");
        }

        /// <summary>
        /// Value written to a cell whose store entry is null: null (a blank cell) for a numeric field when
        /// <paramref name="nullAsBlank"/> is set, otherwise an empty string.
        /// </summary>
        public static object GetListNullReplacement(Axis field, bool nullAsBlank)
        {
            // Example: with nullAsBlank set, a numeric field gives null, so the cell ends up
            // blank. A text field, a null field, or nullAsBlank off gives "".
            if (!nullAsBlank || field is not { DataType: DataType.Numeric })
            {
                return "";
            }

            return null;
        }

        /// <summary>
        /// Cell-by-cell fallback for a batch that failed
        /// </summary>
        private static void FillBatchCellByCell(DynamicRangeData dynamicRangeData, Range columnRange,
            int colIndex, int startRow, int endRow, object nullFill)
        {
            // r is a 0-based data index, so its cell is r + 1 in the 1-based column. A failing
            // cell is logged, and the next row is still written.
            for (var r = startRow; r < endRow; r++)
            {
                try
                {
                    var cellValue = dynamicRangeData[r][colIndex];
                    if (cellValue is string stringValue)
                    {
                        cellValue = StringUtils.HtmlDecode(stringValue);
                    }

                    var cell = (Range)columnRange.Cells[r + 1, 1];
                    SetValueToCellFromDynamicRange(cell, cellValue ?? nullFill);
                }
                catch (System.Exception ex)
                {
                    ex.LogExceptionError($"FillBatchCellByCell - Row {r + 1}, Column {colIndex + 1} failed");
                }
            }
        }

        /// <summary>
        /// Cell-by-cell formula fill, the fallback for the bulk write. Each formula row looks up
        /// the values of its list row in the mapping. A row without a match gets null content, so
        /// its cells are cleared unless they already hold a formula.
        /// </summary>
        private void FillDynamicFormulasData(DynamicRangeDataToFormulasMapping dataToFormulasMapping,
            Range listRange, Range formulaRange)
        {
            try
            {
                if (dataToFormulasMapping == null)
                {
                    LogHelper.Error(GetType().Name + ".FillDynamicFormulasData - dataToFormulasMapping is null, " +
                                    $"cannot fill formulas data");
                    return;
                }

                // The list is read again after the resize and data write, so the lookup uses the
                // new row order.
                var existingListData = GetExistingDynamicRangeData(listRange, dataToFormulasMapping.Id);
                var rowCount = formulaRange.Rows.Count;
                var colCount = formulaRange.Columns.Count;

                for (var iRow = 1; iRow <= rowCount; iRow++)
                {
                    // Formula row i is paired with list row i. Fewer list rows than formula rows
                    // raises an exception, which is caught and logged below.
                    var listData = existingListData[iRow - 1];
                    var hasMapping = dataToFormulasMapping.TryGetValue(listData, out var formulasCellContents);
                    for (var iColumn = 1; iColumn <= colCount; iColumn++)
                    {
                        Range cell = formulaRange.Cells[iRow, iColumn];
                        var cellContent = hasMapping ? formulasCellContents[iColumn - 1] : null;
                        SetValueToCellFromFormulaRange(cell, cellContent);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(GetType().Name + ".FillDynamicFormulasData");
            }
        }

        /// <summary>
        /// Bulk formula fill. It resolves each row's contents once, then writes each column in
        /// batches of runs that share the same operation. Any exception falls back to the
        /// cell-by-cell fill over the whole band.
        /// </summary>
        private void FillDynamicFormulasDataBulkWrite(DynamicRangeDataToFormulasMapping dataToFormulasMapping,
            Range listRange, Range formulaRange)
        {
            try
            {
                if (dataToFormulasMapping == null)
                {
                    LogHelper.Error(GetType().Name +
                                    ".FillDynamicFormulasDataBulkWrite - dataToFormulasMapping is null, cannot fill formulas data");
                    return;
                }

                // This returns the new list rows in sheet order; the mapping is then looked up per
                // row.
                var existingListData = GetExistingDynamicRangeData(listRange, dataToFormulasMapping.Id);
                if (existingListData == null)
                {
                    LogHelper.Error(GetType().Name + ".FillDynamicFormulasDataBulkWrite - existingListData is null");
                    return;
                }

                var rowCount = formulaRange.Rows.Count;
                var colCount = formulaRange.Columns.Count;

                if (rowCount == 0 || colCount == 0)
                {
                    LogHelper.Warn(GetType().Name +
                                   ".FillDynamicFormulasDataBulkWrite - No formulas range to fill");
                    return;
                }

                // Row lookups are resolved once here, and every column reuses them.
                var rowsCellContents = BuildRowsCellContents(dataToFormulasMapping, existingListData, rowCount);

                var maxBatchSize = DynamicRangeConstants.REFRESH_DYNAMIC_RANGE_LIST_BATCH_SIZE;
                // Example: 120 rows with a limit of 500 make one batch of 120 rows.
                var optimalBatchSize = rowCount < maxBatchSize ? rowCount : maxBatchSize;
                var totalBatches = (int)Math.Ceiling((double)rowCount / optimalBatchSize);

                LogHelper.Info(
                    $"{GetType().Name}.{nameof(FillDynamicFormulasDataBulkWrite)} - Starting: {rowCount} rows × {colCount} cols, {totalBatches} batches per column");

                for (var colIndex = 0; colIndex < colCount; colIndex++)
                {
                    ApplyFormulasAndValuesForColumn(formulaRange, colIndex, rowCount, optimalBatchSize, totalBatches,
                        rowsCellContents);
                }

                LogHelper.Info(
                    $"{GetType().Name}.{nameof(FillDynamicFormulasDataBulkWrite)} - COMPLETE: rows={rowCount}, cols={colCount}");
            }
            catch (Exception ex)
            {
                ex.LogExceptionError(GetType().Name +
                                     ".FillDynamicFormulasDataBulkWrite - Unexpected error, falling back to cell-by-cell");
                FillDynamicFormulasData(dataToFormulasMapping, listRange, formulaRange);
            }
        }

        /// <summary>
        /// Entry i holds the mapped cell contents for formula row i + 1, or null when the list row
        /// has no match in the mapping.
        /// </summary>
        private static List<List<CellContent>> BuildRowsCellContents(DynamicRangeDataToFormulasMapping mapping,
            DynamicRangeData existingListData, int rowCount)
        {
            var list = new List<List<CellContent>>(rowCount);
            for (var iRow = 1; iRow <= rowCount; iRow++)
            {
                List<CellContent> cellContents = null;
                var listData = existingListData[iRow - 1];
                // An unmatched row is stored as null, which later means clear or keep the cell.
                if (!mapping.TryGetValue(listData, out cellContents))
                {
                    cellContents = null;
                }

                list.Add(cellContents);
            }

            return list;
        }

        /// <summary>
        /// Writes one column of the formula range in batches: each batch decides per row whether to write a
        /// formula, a value, clear the cell or leave it, then flushes contiguous segments of the same operation.
        /// </summary>
        private void ApplyFormulasAndValuesForColumn(Range formulaRange, int colIndex, int rowCount,
            int batchSize, int totalBatches, List<List<CellContent>> rowsCellContents)
        {
            // Each batch decides an operation per row first and then writes runs of the same
            // operation, so contiguous cells are written with one COM call.
            var formulaColumnRange = (Range)formulaRange.Columns[colIndex + 1];
            // The column's format is read from its first cell and put back after each value write.
            var columnFormat = ((Range)formulaColumnRange.Cells[1, 1]).NumberFormat;
            for (var batchIndex = 0; batchIndex < totalBatches; batchIndex++)
            {
                var startRow = batchIndex * batchSize;
                var endRow = Math.Min(startRow + batchSize, rowCount);
                var batchRowCount = endRow - startRow;

                // These arrays are indexed by the row's position within the batch.
                var kinds = new FormulaOperationKind[batchRowCount];
                var formulaToWrite = new object[batchRowCount];
                var valueToWrite = new object[batchRowCount];
                DecideRowOperationsForBatch(formulaColumnRange, colIndex, startRow, batchRowCount, rowsCellContents,
                    kinds, formulaToWrite, valueToWrite);
                FlushSegmentsForBatch(formulaColumnRange, columnFormat, startRow, batchRowCount, kinds, formulaToWrite,
                    valueToWrite);
            }
        }

        /// <summary>
        /// Fills kinds and the write buffers for one batch. A cell that already holds a formula is
        /// never overwritten or cleared. Mapped formulas go into empty cells, empty or missing
        /// content clears cells, and any other mapped value is written as a value.
        /// </summary>
        private void DecideRowOperationsForBatch(Range columnRange, int colIndex, int startRow, int batchRowCount,
            List<List<CellContent>> rowsCellContents,
            FormulaOperationKind[] kinds, object[] formulaToWrite, object[] valueToWrite)
        {
            for (var i = 0; i < batchRowCount; i++)
            {
                // iRow is the 0-based row within the band. Its cell is iRow + 1, and its contents
                // are at index iRow.
                var iRow = startRow + i;

                // Read the existing formula state from the cell
                var hasExistingFormula = ((Range)columnRange.Cells[iRow + 1, 1]).HasFormulaValue();

                var rowContent = rowsCellContents[iRow];
                CellContent cellContent = null;
                if (rowContent != null && colIndex < rowContent.Count)
                {
                    cellContent = rowContent[colIndex];
                }

                // A mapped formula is written only when the cell has no formula of its own.
                if (cellContent != null && cellContent.HasFormula)
                {
                    if (!hasExistingFormula)
                    {
                        kinds[i] = FormulaOperationKind.WriteFormula;
                        formulaToWrite[i] = cellContent.FormulaR1C1;
                    }
                    else
                    {
                        // Preserve user's existing formula
                        kinds[i] = FormulaOperationKind.None;
                    }
                }
                else if (cellContent == null || cellContent.StringValue.IsNullOrWhiteSpace())
                {
                    if (!hasExistingFormula)
                    {
                        kinds[i] = FormulaOperationKind.Clear;
                    }
                    else
                    {
                        // Preserve formula when store value is empty/unavailable
                        kinds[i] = FormulaOperationKind.None;
                    }
                }
                else
                {
                    // A non-empty mapped value is written even over a cell that holds a formula.
                    kinds[i] = FormulaOperationKind.WriteValue;
                    valueToWrite[i] = cellContent.Value;
                }
            }
        }

        /// <summary>
        /// Groups consecutive rows with the same operation into runs and flushes each run. The loop
        /// goes one step past the end, with a None sentinel, so the last run is flushed. Example:
        /// kinds [W, W, C, None, V] give a formula write on rows 0-1, a clear on row 2, and a value
        /// write on row 4.
        /// </summary>
        private void FlushSegmentsForBatch(Range columnRange, string columnFormat, int batchStartRow, int batchRowCount,
            FormulaOperationKind[] kinds, object[] formulaToWrite, object[] valueToWrite)
        {
            var currentKind = FormulaOperationKind.None;
            var currentSegmentStart = -1;

            for (var i = 0; i <= batchRowCount; i++)
            {
                var thisKind = i < batchRowCount ? kinds[i] : FormulaOperationKind.None;

                // A change of kind ends the current run, and runs of None are never flushed.
                if (thisKind != currentKind)
                {
                    FlushSegment(currentKind, columnRange, columnFormat, batchStartRow, currentSegmentStart, i,
                        formulaToWrite, valueToWrite);
                    if (thisKind != FormulaOperationKind.None)
                    {
                        currentKind = thisKind;
                        currentSegmentStart = i;
                    }
                    else
                    {
                        currentKind = FormulaOperationKind.None;
                        currentSegmentStart = -1;
                    }
                }
            }
        }

        private void FlushSegment(FormulaOperationKind kind, Range columnRange, string columnFormat,
            int batchStartRow, int segStart, int segEnd,
            object[] formulaToWrite, object[] valueToWrite)
        {
            // segEnd is exclusive, so the run covers rows segStart up to segEnd − 1 of the batch.
            if (kind == FormulaOperationKind.None || segStart < 0 || segEnd <= segStart)
            {
                return;
            }

            var segLen = segEnd - segStart;
            // The offset counts from the column's top cell and adds the batch start to the run
            // start.
            var segRange = columnRange.Offset[batchStartRow + segStart, 0].Resize[segLen, 1];

            switch (kind)
            {
                case FormulaOperationKind.WriteFormula:
                {
                    var arr = new object[segLen, 1];
                    for (var k = 0; k < segLen; k++)
                    {
                        arr[k, 0] = formulaToWrite[segStart + k];
                    }

                    // Assigning a 2-D array writes one formula per cell in a single call.
                    segRange.FormulaR1C1 = arr;
                    break;
                }
                case FormulaOperationKind.Clear:
                    segRange.ClearContents();
                    break;
                case FormulaOperationKind.WriteValue:
                {
                    var valueArray = new object[segLen, 1];
                    for (var k = 0; k < segLen; k++)
                    {
                        valueArray[k, 0] = valueToWrite[segStart + k];
                    }

                    // Same text-format step as the list write: the values are stored as text, then
                    // the column's format is put back.
                    segRange.NumberFormat = RangeExtensions.TEXT_FORMAT;
                    segRange.Value2 = valueArray;
                    segRange.NumberFormat = columnFormat;
                    break;
                }
            }
        }

        /// <summary>
        /// Cell-by-cell form of the decision rules in DecideRowOperationsForBatch. A formula cell
        /// is kept unless a non-empty value is mapped to it.
        /// </summary>
        private static void SetValueToCellFromFormulaRange(Range cell, CellContent cellContent)
        {
            if (cellContent != null && cellContent.HasFormula)
            {
                if (!cell.HasFormulaValue())
                {
                    cell.FormulaR1C1 = cellContent.FormulaR1C1;
                }
            }
            else if (cellContent == null || cellContent.StringValue.IsNullOrWhiteSpace())
            {
                if (!cell.HasFormulaValue())
                {
                    cell.ClearContents();
                }
            }
            else
            {
                SetValueToCellFromDynamicRange(cell, cellContent.Value);
            }
        }

        /// <summary>
        /// Writes one value under a temporary text format and restores the cell's previous format.
        /// Failures are logged and swallowed.
        /// </summary>
        private static void SetValueToCellFromDynamicRange(Range cell, object item)
        {
            try
            {
                // Preserve existing number format instead of setting xlGeneral
                var orgFormat = cell.NumberFormat;
                // With text format set first, strings are kept as text and not converted by Excel.
                cell.NumberFormat = RangeExtensions.TEXT_FORMAT;
                cell.Value = item;
                cell.NumberFormat = orgFormat;
            }
            catch (System.Exception ex)
            {
                ex.LogExceptionError(nameof(SetValueToCellFromDynamicRange));
            }
        }

        /// <summary>
        /// Deletes the list name and the formula name of an id, then the forecast module names. The
        /// result is the AND of the two name deletes; a missing name counts as success, and the
        /// forecast removal does not affect the result.
        /// </summary>
        public bool RemoveDynamicRange(ICallContext context, int id)
        {
            var app = context.RunningApp.App.AsExcelApp();
            bool r = true;
            var nameRange = app.GetNamedRange($"{DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST}{id}");
            if (nameRange != null)
                r = _ctrl.NameRangesManager.SafeDelete(context.RunningApp.Document.AsWorkbook(), nameRange);

            nameRange = app.GetNamedRange($"{DynamicRangeConstants.DR_DYNAMIC_RANGE_FORMULA}{id}");
            if (nameRange != null)
                r &= _ctrl.NameRangesManager.SafeDelete(context.RunningApp.Document.AsWorkbook(), nameRange);

            // The forecast names are removed even when a name delete failed.
            _forecastModuleDesignHandler.RemoveForecastModuleNameRanges(context, id);

            return r;
        }

        /// <summary>
        /// Removes a range's names found on the schema's own sheet, then the forecast module on
        /// that sheet. When the forecast removal is reached, its result is returned. r is returned
        /// only after an exception, and a missing sheet sets it to false first.
        /// </summary>
        public bool RemoveDetachedDynamicRange(ICallContext context, DynamicRangeSchema schema)
        {
            bool r = true;
            try
            {
                if (schema == null)
                    return false;

                var workbook = context.RunningApp.Document.AsWorkbook();
                // The sheet is looked up by the schema's stored name, not through workbook-level
                // names.
                var sheet = workbook.TryGetWorksheetByName(schema.WorksheetName);
                if (sheet == null)
                {
                    r = false;
                    throw new Exception("failed to find sheet");
                }

                var nameRange = sheet.TryGetNamedValue($"{DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST}{schema.Id}");
                if (nameRange != null)
                    r = _ctrl.NameRangesManager.SafeDelete(workbook, nameRange);

                nameRange = sheet.TryGetNamedValue($"{DynamicRangeConstants.DR_DYNAMIC_RANGE_FORMULA}{schema.Id}");
                if (nameRange != null)
                    r &= _ctrl.NameRangesManager.SafeDelete(workbook, nameRange);

                return _forecastModuleDesignHandler.RemoveDetachedForecastModule(context, sheet, schema.Id);
            }
            catch (System.Exception ex)
            {
                ex.LogExceptionError(nameof(RemoveDetachedDynamicRange));
            }

            return r;
        }

        /// <summary>
        /// Rebuilds schemas from the names in the workbook, for every sheet when sheetName is null,
        /// otherwise for that one sheet. An error is logged, and the schemas found so far are
        /// returned.
        /// </summary>
        public DynamicRangesSchemas GetLocalSheetDynamicRanges(ICallContext context, string sheetName = null)
        {
            var schemas = new DynamicRangesSchemas();
            LogHelper.Info("GetLocalSheetDynamicRanges entered");
            try
            {
                var workbook = context.RunningApp.Document.AsWorkbook();

                if (sheetName == null)
                {
                    foreach (_Worksheet sheet in workbook.Sheets)
                    {
                        schemas.AddRange(GetLocalSheetDynamicRanges(context, workbook, sheet).ToArray());
                    }
                }
                else
                {
                    LogHelper.Info($"GetLocalSheetDynamicRanges for {sheetName}");
                    var sheet = workbook.GetSheet(sheetName);
                    schemas.AddRange(GetLocalSheetDynamicRanges(context, workbook, sheet).ToArray());
                }
            }
            catch (System.Exception ex)
            {
                ex.LogExceptionError(nameof(GetLocalSheetDynamicRanges));
            }

            LogHelper.Info(
                $"GetLocalSheetDynamicRanges for {sheetName} ended # of local schemas found {schemas.Count}");
            return schemas;
        }

        /// <summary>
        /// Builds one schema per list name on the sheet: the id comes from the name's suffix, the
        /// display name from storage ("Unknown" when there is none), and the formula range and
        /// forecast module are added when available.
        /// </summary>
        private DynamicRangesSchemas GetLocalSheetDynamicRanges(ICallContext context, Workbook workbook, _Worksheet sheet)
        {
            var schemas = new DynamicRangesSchemas();
            // A sheet without a names collection contributes nothing.
            if (sheet?.Names == null)
                return schemas;

            var names = _ctrl.NameRangesManager.GetWorksheetNamesByPrefix(workbook, sheet,
                DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST);
            foreach (Name name in names)
            {
                try
                {
                    var displayed = name.Name;
                    if (displayed.IsNullOrWhiteSpace())
                        continue;

                    LogHelper.Info($"GetLocalSheetDynamicRanges found {displayed} {sheet.Name}");

                    var schema = new DynamicRangeSchema();
                    
                    var dynIdx = displayed.IndexOf(DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST,
                        StringComparison.Ordinal);
                    // The id is the text after the prefix. For example, a name ending in the
                    // prefix followed by "12" gives 12. A non-numeric suffix throws, and that name
                    // is skipped.
                    var id = Convert.ToInt32(
                        displayed.Substring(dynIdx + DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST.Length));
                    // The schema is added before its remaining fields are set, so an exception
                    // later in this pass leaves it in the result with only the fields filled so
                    // far.
                    schemas.Add(schema);
                    schema.Id = id;
                    schema.WorksheetName = sheet.Name;
                    schema.ListRange = new SelectedRange(name.SafeGetRange());

                    // Storage is read with the document, not the workbook object the overview
                    // passes elsewhere.
                    var storageDynamicRange = _ctrl.DataStorage.GetDynamicRange(context.RunningApp.Document, id);
                    schema.Name = storageDynamicRange?.Name ?? "Unknown";
                    
                    var formulaName =
                        sheet.Names.Item(
                            $"{DynamicRangeConstants.DR_DYNAMIC_RANGE_FORMULA}{id}");
                    if (formulaName != null)
                        schema.FormulaRange = new SelectedRange(formulaName.SafeGetRange());

                    schema.ForecastModuleSchema = _forecastModuleDesignHandler.GetLocalSheetForecastModule(context, sheet, storageDynamicRange);
                }
                catch (Exception ex)
                {
                    ex.LogExceptionError(nameof(GetLocalSheetDynamicRanges) + " failed to parse name range");
                }
            }

            return schemas;
        }

        /// <summary>
        /// Re-aligns formula range names whose rows are offset from their list range on the same sheet.
        /// See DynamicRangeNameAlignment.Evaluate for the predicate.
        /// </summary>
        public void RealignFormulaRangeNames(ICallContext context, string sheetName)
        {
            try
            {
                var workbook = context.RunningApp.Document.AsWorkbook();

                var listPrefix = DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST;
                var formulaPrefix = DynamicRangeConstants.DR_DYNAMIC_RANGE_FORMULA;

                // Keys are the raw suffix strings, so list and formula names match only when their
                // suffix text is identical.
                var listNamesById = new Dictionary<string, List<Name>>();
                var formulaNamesById = new Dictionary<string, List<Name>>();

                foreach (Name name in workbook.Names)
                {
                    string displayed;
                    try
                    {
                        displayed = name.Name;
                    }
                    catch
                    {
                        continue;
                    }

                    if (displayed.IsNullOrWhiteSpace())
                        continue;

                    // Sheet-scoped names read as "Sheet!Name"; the prefix tests use the part after
                    // the last '!'.
                    var bang = displayed.LastIndexOf('!');
                    var bare = bang >= 0 ? displayed.Substring(bang + 1) : displayed;

                    // The list prefix is tested before the formula prefix; a name matching both is
                    // filed only as a list name.
                    if (bare.StartsWith(listPrefix, StringComparison.Ordinal))
                    {
                        AddNameForId(listNamesById, bare.Substring(listPrefix.Length), name);
                    }
                    else if (bare.StartsWith(formulaPrefix, StringComparison.Ordinal))
                    {
                        AddNameForId(formulaNamesById, bare.Substring(formulaPrefix.Length), name);
                    }
                }

                foreach (var kv in listNamesById)
                {
                    if (!formulaNamesById.TryGetValue(kv.Key, out var formulaNames)) continue;
                    foreach (var listName in kv.Value)
                    {
                        try
                        {
                            var listRng = listName.SafeGetRange();
                            if (listRng.IsNullOrEmpty()) continue;

                            var sheetOfRange = listRng.TryGetParentSheetName();
                            if (sheetOfRange.IsNullOrWhiteSpace()) continue;
                            // With a sheet name given, list names on other sheets are skipped.
                            if (!sheetName.IsNullOrWhiteSpace() &&
                                !string.Equals(sheetOfRange, sheetName, StringComparison.OrdinalIgnoreCase))
                                continue;

                            Name formulaNameWorksheet = null;
                            Range formulaRng = null;
                            // The first formula name of the same id whose range lies on the list's
                            // sheet is the one realigned.
                            foreach (var candidateName in formulaNames)
                            {
                                var candidate = candidateName.SafeGetRange();
                                if (candidate.IsNullOrEmpty()) continue;
                                if (string.Equals(candidate.TryGetParentSheetName(), sheetOfRange,
                                        StringComparison.OrdinalIgnoreCase))
                                {
                                    formulaNameWorksheet = candidateName;
                                    formulaRng = candidate;
                                    break;
                                }
                            }

                            if (formulaRng == null) continue;
                            // Multi-area ranges are skipped, since only first and last cells are
                            // compared.
                            if (listRng.Areas.Count > 1 || formulaRng.Areas.Count > 1) continue;

                            var listFirst = listRng.FirstCell();
                            var listLast = listRng.LastCell();
                            var formFirst = formulaRng.FirstCell();
                            var formLast = formulaRng.LastCell();
                            if (listFirst == null || listLast == null || formFirst == null || formLast == null)
                                continue;

                            var alignment = DynamicRangeNameAlignment.Evaluate(
                                listFirst.Row, listLast.Row, formFirst.Row, formLast.Row);
                            if (alignment == FormulaNameAlignment.Aligned) continue;

                            // Differing row counts suggest the data itself moved, so the name is
                            // left alone rather than shifted.
                            if (alignment == FormulaNameAlignment.DataShiftSuspected)
                            {
                                LogHelper.Warn(
                                    $"{nameof(RealignFormulaRangeNames)} skipping {formulaPrefix}{kv.Key} - " +
                                    $"row counts differ (list {listFirst.Row}-{listLast.Row}, formula {formFirst.Row}-{formLast.Row}); data shift suspected");
                                continue;
                            }

                            // ProtectionHelper unprotects the whole sheet, so it is used only when the name is rewritten.
                            var ws = formulaRng.TryGetParentSheet();
                            if (ws == null) continue;

                            // Example: list rows 5-9 and formula rows 7-11 give an offset of −2.
                            // Offset keeps the range's size, so the name moves to rows 5-9.
                            var rowOffset = listFirst.Row - formFirst.Row;
                            var newFormulaRng = formulaRng.Offset[rowOffset, 0];

                            // The sheet is unprotected only when a name is actually rewritten, and
                            // it is reprotected in finally.
                            var protectionHelper = new ProtectionHelper(ws);
                            try
                            {
                                protectionHelper.TryUnprotect();
                                LogHelper.Info(
                                    $"{nameof(RealignFormulaRangeNames)} realigning {formulaPrefix}{kv.Key}: rows {formFirst.Row}-{formLast.Row} -> {listFirst.Row}-{listLast.Row}");
                                formulaNameWorksheet.RefersTo = newFormulaRng;
                            }
                            finally
                            {
                                protectionHelper.TryProtect();
                            }
                        }
                        catch (Exception ex)
                        {
                            ex.LogExceptionWarn(
                                $"{nameof(RealignFormulaRangeNames)} - failed for {listPrefix}{kv.Key}");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError($"{GetType().Name}.{nameof(RealignFormulaRangeNames)}");
            }
        }

        /// <summary>
        /// Appends a name to the list for its id, creating that list on first use, so several names
        /// can share one id.
        /// </summary>
        private static void AddNameForId(Dictionary<string, List<Name>> map, string id, Name name)
        {
            if (!map.TryGetValue(id, out var list))
            {
                list = new List<Name>();
                map[id] = list;
            }

            list.Add(name);
        }

        /// <summary>
        /// Deletes every name on the sheet whose text contains either dynamic-range prefix
        /// anywhere, not only at the start. Failures are logged for each name and do not stop the
        /// rest.
        /// </summary>
        public void RemoveLocalSheetDynamicRangesNames(ICallContext context, string sheetName)
        {
            try
            {
                LogHelper.Info($"{nameof(RemoveLocalSheetDynamicRangesNames)} for {sheetName} entered");
                var workbook = context.RunningApp.Document.AsWorkbook();
                var sheet = workbook.GetSheet(sheetName);
                // A missing sheet or names collection ends the call with nothing removed.
                if (sheet?.Names == null)
                    return;

                //dynamic range
                List<string> names2Delete = new List<string>();
                // All matching names are collected before any deletion, so the enumeration is
                // finished before the collection changes.
                foreach (Name name in _ctrl.NameRangesManager.GetWorksheetNamesByPredicate(workbook, sheet,
                             (value) =>
                                 value.Contains(DynamicRangeConstants.DR_DYNAMIC_RANGE_LIST) ||
                                 value.Contains(DynamicRangeConstants.DR_DYNAMIC_RANGE_FORMULA)))
                {
                    try
                    {
                        names2Delete.Add(name.Name);
                    }
                    catch { }
                }

                // Each name is looked up again on the sheet by its stored text before it is
                // deleted.
                foreach (var name in names2Delete)
                {
                    try
                    {
                        var name2Delete = sheet.Names.Item(name);
                        LogHelper.Info($"Remove {name2Delete.Name} in {sheetName}");

                        //delete dynamic range name
                        _ctrl.NameRangesManager.SafeDelete(workbook, name2Delete);
                    }
                    catch (System.Exception ex1)
                    {
                        ex1.LogExceptionError(nameof(RemoveLocalSheetDynamicRangesNames) +
                                              " delete name range");
                    }
                }
            }
            catch (System.Exception ex)
            {
                ex.LogExceptionError(nameof(RemoveLocalSheetDynamicRangesNames));
            }
        }

        /// <summary>
        /// Operation chosen for one formula-band cell during a bulk write. None leaves the cell
        /// alone and also acts as the sentinel that ends a run.
        /// </summary>
        private enum FormulaOperationKind
        {
            None = 0,
            WriteFormula = 1,
            Clear = 2,
            WriteValue = 3,
        }
    }
}
