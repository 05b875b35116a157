/*
 * Finds a widget's start and end cells through its defined names and clears the cells, the list
 * object and the filter cells that belong to it. Init must run first and return true, because
 * Clear reads Start and End without checking them for null. When the start name is missing, Init
 * recovers the start cell from the list object named by the widget. Filter cells are found through
 * names built from the widget key and each filter id.
 */
using System;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Filters;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Utils.Logging;
using ExcelExtensions;
using Microsoft.Office.Interop.Excel;
using Filter = AddinInterfaces.Models.Filters.Filter;

namespace AddinInterfaces.Draw;

public class WidgetClear
{
    public Widget Widget { get; set; }

    public Application App { get; set; }

    public Range Start { get; private set; }

    public Range End { get; private set; }

    public Workbook Workbook { get; set; }

    public bool Init()
    {
        // Both cells come from workbook-level names; either lookup may yield null when the name is
        // missing.
        Start = App.GetCellByNamedRange(Widget.StartWidgetNamedRange);
        End = App.GetCellByNamedRange(Widget.EndWidgetNamedRange);

        if (Start == null)
        {
            LogHelper.Info("Start widget not found -> try to recover " + Widget.StartWidgetNamedRange);
            // Recovery path: the list object's header top-left cell becomes the start, and the
            // name is written back so that later lookups find it directly.
            var listObject = Workbook.GetListObjectByName(Widget.ListName);
            if (listObject != null)
            {
                Start = listObject.HeaderRowRange.FirstCell();
                LogHelper.Info("Start widget found -> " + Start.TryGetAddress());
                Start?.TrySetName(Widget.StartWidgetNamedRange);
            }
        }

        // For table-version widgets without an end name, the end is taken from the list object's
        // own range, so only a recovered or named start is needed.
        if (Start?.ListObject != null && End == null &&
            Widget.Config.IsAnyTableVersion() && Start.ListObject != null)
        {
            End = Start.ListObject.Range.GetEnd();
        }

        // True only when both cells are known; callers should skip Clear on false.
        return Start != null && End != null;
    }

    public void Clear(bool doClearTables, bool clearFilters)
    {
        if (doClearTables)
        {
            LogHelper.Info(
                $"Try to clear from {Start.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing]} to {End.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing]}");
            // Start.Parent is the start cell's sheet, so this clears the whole rectangle spanned
            // by the two cells, for example A5 to D20.
            RangeExtensions.TryClear(Start.Parent.Range[Start, End]);
        }

        // The list object is deleted only in table mode and only when tables are cleared, after
        // its cells have already been emptied.
        if (Widget.Config?.TableMode == true && Start.ListObject != null)
        {
            if (doClearTables)
            {
                LogHelper.Info("Try to delete list object.");
                Start.ListObject.SafeDeleteListObject();
            }
        }

        if (clearFilters)
        {
            LogHelper.Info($"Try to clear filters from widget {Widget.Key}. Total count={Widget.Schema.Filters.Count}");

            foreach (var filter in Widget.Schema.Filters)
            {
                // The value cell and the name cell are looked up separately, and either one is
                // skipped when its name no longer resolves.
                var cell = App.GetCellByNamedRange(Filter.GenerateValueNamedRange(Widget.Key, filter.Id));
                if (cell != null)
                {
                    LogHelper.Info(
                        $"Try to clear address of filter value {cell.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing]}");

                    cell.TryClear();
                }

                var nameCell = App.GetCellByNamedRange(Filter.GenerateNameNamedRange(Widget.Key, filter.Id));
                if (nameCell != null)
                {
                    LogHelper.Info(
                        $"Try to clear address of filter name {nameCell.Address[Type.Missing, Type.Missing, XlReferenceStyle.xlA1, Type.Missing, Type.Missing]}");

                    nameCell.TryClear();
                }
            }
        }
    }
}
