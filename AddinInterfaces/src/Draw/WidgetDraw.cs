/*
 * Base class for drawing a widget onto the sheet held by the running context. The constructor
 * takes the sheet, workbook and application from the context arguments. Create is the only
 * factory, and it builds WidgetDrawTableNew solely for new tables using newImpl, throwing
 * otherwise. InitDraw sets the pivot cell, then draws headers, then checks for cancellation, then
 * builds filters. SetWidgetStart and SetWidgetEnd write the start and end names that WidgetClear
 * later reads through the same Widget properties.
 */
using System;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Interfaces.NameRanges;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Utils.Logging;
using ExcelExtensions;
using Microsoft.Office.Interop.Excel;
using System.Threading;
using Talvezo.DotNet.Utils;

namespace AddinInterfaces.Draw;

public abstract class WidgetDraw
{
    /// <summary>
    /// Formula mode chosen by the caller of Create and passed on unchanged.
    /// </summary>
    protected bool _newFormula;

    protected readonly INameRangesManager NameRangesManager;

    protected IUIContext _ui;

    protected readonly Application _app;

    protected readonly _Worksheet _worksheet;
    protected readonly Workbook _workbook;

    /// <summary>
    /// Number of rows the first cell sits above the given range for widgets that are not new
    /// tables. GetPivotCell and IsValidForWidgetDraw both depend on this value.
    /// </summary>
    public const int DefaultInitialActiveCellOffset = 4;

    // Cached pivot cell location during initialization
    protected Range _pivotCell;

    public abstract bool Draw();
    protected abstract void DrawHeader();

    public string EmptyRowValue => "No data available";

    public int DrawHeaderCycles { get; protected set; }

    /// <summary>
    /// Returns null when no table of that name exists; otherwise returns the header row's top-left
    /// cell.
    /// </summary>
    public static Range GetFirstTableCellIfExists(Workbook wb, string tableName)
    {
        var table = wb.GetListObjectByName(tableName);
        return table?.HeaderRowRange.Cells[1, 1];
    }

    public static Range GetFirstTableCellIfExists(_Worksheet ws, string tableName)
    {
        var listObjectByName = ws.ListObjects.GetListObjectByName(tableName);
        return listObjectByName?.HeaderRowRange.Cells[1, 1];
    }

    public static WidgetDraw Create(IUIContext ui, ICustomFunctions csf, IRunningAppContextArgs contextArgs,
        IAddinTasks tasks, IDataStorage storage, INameRangesManager nameRangesManager, bool newFormula, bool newTable, TableVersion tableVersion)
    {
        // Any other combination of flags throws, so callers must pass newTable with
        // TableVersion.newImpl.
        return newTable && tableVersion == TableVersion.newImpl
            ? new WidgetDrawTableNew(ui, csf, contextArgs, tasks, storage, nameRangesManager, newFormula)
            : throw new Exception("WidgetDraw -> unrecognized implementation");
    }

    protected WidgetDraw(IUIContext ui, ICustomFunctions csf, IRunningAppContextArgs contextArgs, IAddinTasks tasks, IDataStorage storage, INameRangesManager nameRangesManager, bool newFormula)
    {
        _ui = ui;
        _customFunctions = csf;
        _contextArgs = contextArgs;
        _addinTasks = tasks;
        // _contextArgs is assigned above, so the sheet, workbook and application can be read from
        // it here; reordering these lines would dereference null.
        _worksheet = _contextArgs.Sh.AsWorksheet();
        _workbook = _contextArgs.Document.AsWorkbook();
        _app = _contextArgs.App.AsExcelApp();
        _newFormula = newFormula;
        _storage = storage;
        // One header pass by default; subclasses may raise this through the protected setter.
        DrawHeaderCycles = 1;
        NameRangesManager = nameRangesManager;
    }

    protected IAddinTasks _addinTasks { get; }
    protected IRunningAppContextArgs _contextArgs { get; }

    protected ICustomFunctions _customFunctions { get; }

    protected IDataStorage _storage { get; }

    public Widget Widget { get; set; }

    public RibbonFilters RibbonFilters { get; set; }

    public CancellationTokenSource Cts { get; set; }
    
    public bool DoDrawFilters { get; set; } = true;

    public bool DoDrawHeaders { get; set; } = true;

    public int ColRowStartOffset { get; set; }

    public virtual int InitialActiveCellOffset { get; set; } = DefaultInitialActiveCellOffset;

    /// <summary>
    /// New-table widgets start at the given range; others start the default offset rows above it.
    /// </summary>
    public static Range GetPivotCell(Widget widget, Range range)
        => widget.Config.IsNewTable() ? range : range.Offset[-DefaultInitialActiveCellOffset, 0];

    /// <summary>
    /// No-op by default, so a subclass without filters draws nothing when DoDrawFilters is true.
    /// </summary>
    protected virtual void BuildFilters() { }

    /// <summary>
    /// InitDraw reads _pivotCell.Address right after calling this, so an override must set
    /// _pivotCell before InitDraw runs.
    /// </summary>
    protected virtual void InitPivotCell()
    {
    }

    /// <summary>
    /// Run user related logic at the start of drawing
    /// </summary>
    protected bool InitDraw()
    {
        LogHelper.Info("InitDraw->start");
        InitPivotCell();
        // Cts must be set before InitDraw, because its cancellation state is read after the
        // headers are drawn.
        LogHelper.Info($"InitDraw->start, pivotCell={_pivotCell.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing]}, worksheet={_worksheet.Name}");

        // draw widget headers
        if (DoDrawHeaders)
        {
            DrawHeader();
        }

        // canceled
        if (Cts.IsCancellationRequested)
        {
            // Cancellation is checked only once, between headers and filters; on false, the
            // headers are already on the sheet and no filters are built.
            return false;
        }

        // draw widget filters
        if (DoDrawFilters)
        {
            LogHelper.Info("Build filters");
            BuildFilters();
            LogHelper.Info($"End Build filters");
        }

        LogHelper.Info("InitDraw->end");

        return true;
    }

    /// <summary>
    /// The control cell is written first, because the named-range search starts from it. The start
    /// name is written only when a pivot cell exists.
    /// </summary>
    protected void SetWidgetStart()
    {
        // write widget control cell - the widget start reference
        // named range search start with this cell
        Widget.SetWidgetControl(_contextArgs, NameRangesManager);

        // write named range of widget start cell
        if (_pivotCell != null)
        {
            NameRangesManager.SetCellByNamedRange(_workbook, (Worksheet)_worksheet,
                Widget.StartWidgetNamedRange, _pivotCell);
        }
    }

    /// <summary>
    /// Failures are logged as warnings and not rethrown, so a missing end name does not abort
    /// drawing.
    /// </summary>
    protected void SetWidgetEnd(Range cell)
    {
        try
        {
            LogHelper.Info($"Setting {cell.TryGetAddress()} of {Widget.EndWidgetNamedRange}");
            cell.TrySetName(Widget.EndWidgetNamedRange);
        }
        catch (Exception e)
        {
            e.LogExceptionWarn($"SetWidgetEnd->End named range = {Widget.EndWidgetNamedRange}");
        }
    }

    /// <summary>
    /// The cell must leave room for the default offset above it. For example, row 5 gives 5 - 4 = 1
    /// and is valid, while row 4 gives 0 and is not, which keeps GetPivotCell's Offset[-4, 0] on
    /// the sheet.
    /// </summary>
    public static bool IsValidForWidgetDraw(Range cell) =>
        cell.Row - WidgetDraw.DefaultInitialActiveCellOffset >= 1;
}
