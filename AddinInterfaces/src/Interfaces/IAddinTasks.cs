/*
 * Declares the worksheet tasks of the add-in over Excel interop Range objects: gathering
 * DrillWidgetsInfo for a file and range, writing formatted filter name and value cells, pulling
 * out or rerunning formulas that call a given function, collecting relevant cells and clearing
 * conditional formatting. Each filter-cell writer comes as a pair of overloads, and one overload
 * of each pair takes an explicit name.
 */
using System.Collections.Generic;
using System.Drawing;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Filters;
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.Interfaces;

public interface IAddinTasks
{
    IWidgetDataProvider WP { get; set; }

    /// <summary>
    /// max defaults to 10 and includeMetrics to false, so a call with only file and cells uses
    /// those values.
    /// </summary>
    DrillWidgetsInfo GetCurrentWidgets(string file, Range cells, int max = 10, bool includeMetrics = false);

    Range CreateAndFormatFilterNameCell(FilterBase filter, string filterFunction, string controlNameRange, Color fontColor, string name, Range cell);
    Range CreateAndFormatFilterNameCell(FilterBase filter, string filterFunction, string controlNameRange, Color fontColor, Range cell);

    Range CreateAndFormatFilterValueCell(FilterBase filter, string filterFunction, string controlNameRange, string name, Range cell);
    Range CreateAndFormatFilterValueCell(FilterBase filter, string filterFunction, string controlNameRange, Range cell);

    Range CreateAndFormatCell(string formula, string value, string format, string namedRange, Color fontColor, Range cell, bool isBold);

    /// <summary>
    /// Each of these function helpers has two overloads, one taking a Range and one taking formula
    /// text, so callers that already hold the text need no Range.
    /// </summary>
    List<string> GetTalveZoFunctionsList(Range cell, string functionName);

    List<string> GetTalveZoFunctionsList(string formulas, string functionName);

    List<object> RunNewDrFunctionAsObjectList(Range cell, Application app, string oldFunction, string newFunction);

    List<object> RunNewDrFunctionAsObjectList(string formula, Application app, string oldFunction, string newFunction);

    CellSelections GetRelevantCells(ICallContext context, Range range, int iteration = 1, bool lookInPrecedents = true);

    CellSelections GetRelevantCellsAcrossSheets(ICallContext context, Application app, Range range, int iteration = 1, bool lookInPrecedents = true, bool includeMetrics = false);

    void ClearConditionalFormatting(_Worksheet sh, string formulaContained);
}
