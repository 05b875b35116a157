/*
 * Contract for drawing widgets and maintaining dynamic ranges, with ICallContext as the first
 * argument of every member. Redraw takes a Widgets collection and returns a list of WidgetDraw.
 * Draw takes one Widget with a sheet name and address and returns one WidgetDraw.
 */
using System;
using System.Collections.Generic;
using AddinInterfaces.Draw;
using AddinInterfaces.Models;
using AddinInterfaces.Models.DynamicRanges;
using AddinInterfaces.Models.ForecastModule;
using AddinInterfaces.Models.Widgets;

namespace AddinInterfaces.Interfaces;

public interface IDrawManager
{
    List<WidgetDraw> Redraw(ICallContext context, Widgets widgets);
    WidgetDraw Draw(ICallContext context, Widget widget, string sheet, string address);
    
    /// <summary>
    /// Both dynamic-range redraws take the same DynamicRangesSchemas input, one for forecast mode
    /// and one regular.
    /// </summary>
    void RedrawDynamicRangesForecastMode(ICallContext context, DynamicRangesSchemas schemas);
    void RedrawDynamicRanges(ICallContext context, DynamicRangesSchemas schemas);

    void RealignFormulaRangeNames(ICallContext context, string sheetName);
    bool IsDynamicRangeExists(ICallContext context, int id);
    ForecastModuleSchema GetForecastModuleInfo(ICallContext context, int dynamicRangeId);
    /// <summary>
    /// Takes a raw Excel interop Range for the formula cells, written fully qualified instead of
    /// imported.
    /// </summary>
    void UpdateForecastModuleNameRanges(ICallContext context, DynamicRangeSchema drSchema, Microsoft.Office.Interop.Excel.Range formulaRange);
    bool RemoveDynamicRange(ICallContext context, int id);
    bool RemoveDetachedDynamicRange(ICallContext context, DynamicRangeSchema schema);
    /// <summary>
    /// sheetName is optional and defaults to null.
    /// </summary>
    DynamicRangesSchemas GetLocalSheetDynamicRanges(ICallContext context, string sheetName = null);

    void RemoveLocalSheetDynamicRangesNames(ICallContext context, string sheetName);
    
    DynamicRangeData GetExistingDynamicRangeData(ICallContext context, int id);
    /// <summary>
    /// Both maps go from an int id to a set of int rows. The rows-to-delete map is a mutable
    /// Dictionary, while the drawn-rows map is read-only.
    /// </summary>
    bool RemoveDynamicRangeAbsoluteRows(ICallContext context, DynamicRangesSchemas schemas, Dictionary<int, HashSet<int>> idToRowsToDeleteMap, IReadOnlyDictionary<int, HashSet<int>> idToDrawnRowsMap);

    void UnhideDynamicRangeRows(ICallContext context, DynamicRangesSchemas schemas);
}
