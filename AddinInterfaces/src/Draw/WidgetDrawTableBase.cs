/*
 * Creates or reuses an Excel table for a widget's worksheet range. The table is looked up in a
 * fixed order: first the cached field, then a table on the sheet that carries the widget's list
 * name, and only then a new table built over the range. AddOrGetTable handles one specific COM
 * error from Excel. In that case it replaces an existing table that overlaps the range and whose
 * name shares a prefix with the widget's list name. A newly created table gets named and styled,
 * and each of its header cells is passed with its ordered field to an overridable hook.
 */
using System;
using System.CodeDom;
using System.Runtime.InteropServices;
using AddinInterfaces.Interfaces;
using AddinInterfaces.Interfaces.NameRanges;
using AddinInterfaces.Models;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Models.Filters;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using ExcelExtensions;
using Microsoft.Office.Interop.Excel;
using Range = Microsoft.Office.Interop.Excel.Range;

namespace AddinInterfaces.Draw;

public abstract class WidgetDrawTableBase  : WidgetDraw
{
    /// <summary>
    /// Cached table; when it is set, GetOrCreateListForWidgetRange returns it without looking at
    /// the sheet.
    /// </summary>
    protected ListObject _table;
    protected int _numberOfManagedCols;
    protected int _totalCols;
    protected WidgetDrawTableBase(IUIContext ui, ICustomFunctions csf, IRunningAppContextArgs contextArgs, IAddinTasks tasks, IDataStorage storage, INameRangesManager NameRangesManager, bool newFormula) : base(ui, csf, contextArgs, tasks, storage, NameRangesManager, newFormula)
    {
        ColRowStartOffset = -1;
    }
    
     protected virtual ListObject GetOrCreateListForWidgetRange(Range widgetRange)
    {
       
        if (_table != null)
            return _table;
        var table= _worksheet.ListObjects.GetListObjectByName(Widget.ListName);
        if (table != null)
            return table;
        LogHelper.Info($"Adding new table to range {Widget.Key}, widgetRange={widgetRange.TryGetAddress()}");
        
        // A null result means Excel refused the add and no overlapping, same-prefix table could be
        // replaced, so naming and header setup are skipped.
        table = AddOrGetTable(_worksheet, widgetRange);
        if (table == null)
            return null;

        table.Name= Widget.ListName;
        table.TableStyle = "TableStyleMedium6";
        // Header cells are 1-based, so field i goes to column i + 1; the first ordered field lands
        // in the header's first cell.
        for (int i = 0; i < Widget.WidgetDataForTable.OrderedFields.Count; i++)
        {
            SetColumnNamedRange(table.HeaderRowRange[1, i + 1], Widget.WidgetDataForTable.OrderedFields[i]);

        }
        return table;
    }
    
    
    public ListObject AddOrGetTable(_Worksheet worksheet, Range range)
    {
        
        LogHelper.Info($"AddOrGetTable: {worksheet.Name}, range={range.TryGetAddress()}");
        LogHelper.Info($"Table range: {range.Address[Type.Missing,Type.Missing,XlReferenceStyle.xlA1,Type.Missing,Type.Missing]}");
        ListObject table = null;
        
            try
            {
                // xlYes tells Excel that the range's first row is the header row.
                table = worksheet.ListObjects.Add(XlListObjectSourceType.xlSrcRange, range, Type.Missing, XlYesNoGuess.xlYes, Type.Missing);
            }
            catch (COMException e)
            {
                //ListObject already exists with same name.
                if (e.HResult == -2146827284)
                {
                    // Only the first table that both overlaps the range and shares a name prefix
                    // is deleted and recreated, and the break ends the scan there. If nothing
                    // matches, table stays null.
                    foreach (ListObject listObject in worksheet.ListObjects)
                    {
                        LogHelper.Debug("ListObjects: ");
                        if(RangesOverlap(listObject.Range,range)&& ArePrefixesEqual(listObject.Name, Widget.ListName))
                        {
                            listObject.Delete();
                            table = worksheet.ListObjects.Add(XlListObjectSourceType.xlSrcRange, range, Type.Missing, XlYesNoGuess.xlYes, Type.Missing);
                            break;
                        }
                        LogHelper.Debug("ListObject Address:" +
                                       listObject.Range.Address[Type.Missing,Type.Missing,XlReferenceStyle.xlA1,Type.Missing,Type.Missing]+
                                       ",ListObject Name: "+listObject.Name);

                    }
                }
            }
        return table;
    }
    
    private bool ArePrefixesEqual(string str1, string str2)
    {
        if (str1 == null || str2 == null)
            return false;

        // Comparing only up to the shorter length makes a prefix count as equal. For example,
        // "Sales" and "Sales2" give a minimum length of 5, all five characters match, and the
        // result is true.
        int minLength = Math.Min(str1.Length, str2.Length);
        if (minLength == 0)
            return false; // Empty strings are not considered equal

        for (int i = 0; i < minLength; i++)
        {
            if (str1[i] != str2[i])
                return false;
        }

        return true;
    }
    
    private bool RangesOverlap(Range r1, Range r2)
    {
        // Each range is reduced to inclusive top, left, bottom and right indexes so the two ranges
        // can be compared as intervals.
        int r1Top = r1.Row;
        int r1Left = r1.Column;
        int r1Bottom = r1Top + r1.Rows.Count - 1;
        int r1Right = r1Left + r1.Columns.Count - 1;

        int r2Top = r2.Row;
        int r2Left = r2.Column;
        int r2Bottom = r2Top + r2.Rows.Count - 1;
        int r2Right = r2Left + r2.Columns.Count - 1;

        // The comparisons are inclusive, so A1:B2 and B2:C3 overlap. For rows, 1 <= 3 and 2 >= 2
        // both hold, and columns give the same result, so the shared cell B2 counts.
        bool rowsOverlap = r1Top <= r2Bottom && r1Bottom >= r2Top;
        bool colsOverlap = r1Left <= r2Right && r1Right >= r2Left;

        return rowsOverlap && colsOverlap;
    }
    
    /// <summary>
    /// Called once per header cell, and only while a new table is being set up, never for a cached
    /// table or one found by name.
    /// </summary>
    protected virtual void SetColumnNamedRange(Range range, WidgetTableField field)
    {
        //We set this in other derived classes when we need named ranges
    }

    
}
