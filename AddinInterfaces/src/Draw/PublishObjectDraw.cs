/*
 * Collects charts and workbook names that contain the publish prefix as PublishItems, and creates,
 * updates, deletes and redraws them. For a range, Create and Update also name its first and last
 * cells with boundary names, which GetStartEndNames derives by replacing the prefix. Redraw calls
 * GetObjects, compares each named range's corners with its boundary cells, and on any mismatch
 * stretches the publish name over the range between them. All state lives in the workbook's names
 * and chart objects. Failures on a single object are logged and that object is skipped, so the
 * scan still returns the rest.
 */
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Date;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using ExcelExtensions;
using Microsoft.Office.Interop.Excel;
using System;
using System.Text.RegularExpressions;

namespace AddinInterfaces.Draw
{
    /// <summary>
    /// Has only static methods and no fields, so callers get current data by calling GetObjects or
    /// the other readers again.
    /// </summary>
    public class PublishObjectDraw
    {
        /// <summary>
        /// Find all charts and publish items in current sheet
        /// </summary>
        /// <returns></returns>
        public static PublishItems GetObjects(ICallContext context)
        {
            PublishItems result = new PublishItems();
            Microsoft.Office.Interop.Excel.Workbook workbook = context.RunningApp.Document.AsWorkbook();

            // getting charts
            foreach(Worksheet sheet in workbook.Worksheets)
            {
                // Every worksheet is scanned; the cast to _Worksheet reaches the ChartObjects
                // method.
                foreach (ChartObject cObj in (ChartObjects)((_Worksheet)sheet).ChartObjects())
                {
                    // Each chart has its own try, so one failing chart does not stop the others
                    // from being collected.
                    try
                    {
                        Chart chart = cObj.Chart;
                        string chartName = cObj.Name;

                        // The match ignores case and accepts the prefix anywhere in the object
                        // name; for charts the Address field holds the chart title, not a cell
                        // address.
                        if (chartName.ContainsNoCase(PublishNames.PublishPrefix))
                        {
                            // our published range
                            result.Add(new PublishChartItem()
                            {
                                Name = chartName,
                                Object = chart,
                                Type = PublishSelectorType.chart,
                                Sheet = sheet.Name,
                                Address = chart.TryGetChartTitle()
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.LogExceptionError("Get charts.");
                    }
                }
            }

            // getting ranges
            try
            {
                // Names are read inside an outer try, so if they cannot be read at all, the charts
                // already found are still returned.
                Names workbookNames = workbook.Names;
                if (workbookNames != null)
                {
                    foreach (Name name in workbookNames)
                    {
                        try
                        {
                            // The same case-insensitive contains test as for charts; the name may
                            // still point to no range.
                            if (name.Name.ContainsNoCase(PublishNames.PublishPrefix))
                            {
                                string address = string.Empty;
                                string sheetName = string.Empty;

                                // If the name does not refer to a range this can throw, and the
                                // inner catch logs and skips only that name.
                                Range range = name.RefersToRange;   // this also means validRange = true
                                // For an empty range, Sheet and Address stay empty; Sheet can also
                                // be null if the parent sheet is not found.
                                if (!range.IsNullOrEmpty())
                                {
                                    address = range.TryGetAddress();
                                    sheetName = range.TryGetParentSheet()?.Name;
                                }

                                result.Add(new PublishRangeItem()
                                {
                                    Name = name.Name,
                                    Object = name,
                                    Type = PublishSelectorType.range,
                                    Sheet = sheetName,
                                    Address = address
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            ex.LogExceptionError("GetObjects->Name loop");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.LogExceptionError("GetObjects->Ranges");
            }

            // Never null; empty when nothing matches or every object failed.
            return result;
        }

        /// <summary>
        /// Applies the selection to the item, then rebuilds boundary names from the selection's own
        /// name, which only happens for ranges; always returns true.
        /// </summary>
        public static bool Update(ICallContext context, PublishItem publishItem, ISelectedObject selectedObject)
        {
            publishItem.UpdateObject(selectedObject);

            CreateBoundariesNameRange(context, selectedObject, selectedObject.Name);

            return true;
        }

        public static string Create(ICallContext context, ISelectedObject selectedObject)
        {
            // The timestamp makes the name unique per creation, for example a value of 42 gives
            // "{PublishPrefix}_42".
            long dateLong = DateUtils.UnixTimestampLong(DateTime.UtcNow);
            string publishItemName = $"{PublishNames.PublishPrefix}_{dateLong}";

            string itemName = selectedObject.Name;
            // An object whose name already contains the prefix keeps that name and gets no new
            // boundary names.
            if (!itemName.ContainsNoCase(PublishNames.PublishPrefix)) // no name yet
            {
                LogHelper.Info($"Creating named range {publishItemName}");

                if (!selectedObject.Rename(publishItemName))
                {
                    // An empty string tells the caller the rename failed and nothing was
                    // published.
                    return string.Empty;
                }

                // Boundary cells are named only after the rename succeeds, and only for range
                // selections.
                CreateBoundariesNameRange(context, selectedObject, publishItemName);

                itemName = publishItemName;
            }

            return itemName;
        }

        /// <summary>
        /// A chart is renamed to "Chart" so it no longer carries the prefix and drops out of
        /// GetObjects. For a range, the name and both boundary names are removed. Other types do
        /// nothing, and the result is always true.
        /// </summary>
        public static bool Delete(ICallContext context, PublishItem publishItem)
        {
            switch(publishItem.Type)
            {
                case PublishSelectorType.chart:
                    ((Chart)publishItem.Object).TryRenameChart("Chart");

                    break;
                case PublishSelectorType.range:
                    {
                        // The name string is kept before SafeDelete, so the boundary names come
                        // from the string and not from the deleted Name object.
                        string publishItemName = publishItem.Name;
                        ((Name)publishItem.Object).SafeDelete();

                        Tuple<string, string> names = GetStartEndNames(publishItemName);

                        Microsoft.Office.Interop.Excel.Application app = context.RunningApp.App.AsExcelApp();
                        app.RemoveNamedRange(names.Item1);
                        app.RemoveNamedRange(names.Item2);    
                    }

                    break;
            }

            return true;
        }

        /// <summary>
        /// Names the first cell of the range and returns that cell.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Range CreateStartNameRange(Microsoft.Office.Interop.Excel.Application app, Microsoft.Office.Interop.Excel.Range range, string startName)
        {
            return range.GetStart().TryApplyNameToRange(app, startName);
        }

        /// <summary>
        /// Names the last cell of the range and returns that cell.
        /// </summary>
        private static Microsoft.Office.Interop.Excel.Range CreateEndNameRange(Microsoft.Office.Interop.Excel.Application app, Microsoft.Office.Interop.Excel.Range range, string endName)
        {
            return range.GetEnd().TryApplyNameToRange(app, endName);
        }

        /// <summary>
        /// Only items backed by a Name are adjusted; charts get a null range and are skipped
        /// without error.
        /// </summary>
        public static void Redraw(ICallContext context)
        {
            PublishItems publishItems = GetObjects(context);
            foreach(PublishItem publishItem in publishItems)
            {
                try
                {
                    // Charts hold a Chart object, so the as-cast gives null and the item is
                    // skipped.
                    Range selectedRange = (publishItem.Object as Name)?.RefersToRange;
                    LogHelper.Info($"Redraw Published item {publishItem.Name} Address={publishItem.Address} Worksheet={publishItem.Sheet}");
                    if (selectedRange != null)
                    {
                        LogHelper.Info($"Redraw Range data {selectedRange.TryGetName()} Address={selectedRange.Address} Worksheet={selectedRange.Worksheet.Name}");

                        // The current corners of the published range, which are compared below
                        // with the boundary cells.
                        Range startRange = selectedRange.GetStart();
                        Range endRange = selectedRange.GetEnd();

                        Tuple<string, string> names = GetStartEndNames(publishItem.Name);

                        Microsoft.Office.Interop.Excel.Application app = context.RunningApp.App.AsExcelApp();

                        // A boundary name that is missing is recreated from the current range, so
                        // it matches that corner and causes no adjustment.
                        Range firstCell = app.GetCellByNamedRange(names.Item1);
                        if (firstCell.IsNullOrEmpty())
                        {
                            firstCell = CreateStartNameRange(app, selectedRange, names.Item1);
                        }

                        Range lastCell = app.GetCellByNamedRange(names.Item2);
                        if(lastCell.IsNullOrEmpty())
                        {
                            lastCell = CreateEndNameRange(app, selectedRange, names.Item2);
                        }

                        bool modified = false;
                        // Either corner differing marks the item as changed. For example, a range
                        // A1:B5 with its start name on A1 and its end name on B7 fails only the
                        // end check and becomes A1:B7.
                        if (!RangeExtensions.IsSameRange(startRange, firstCell))
                        {
                            modified = true;                            
                        }
                        else if (!RangeExtensions.IsSameRange(endRange, lastCell))
                        {
                            modified = true;
                        }

                        if (!modified)
                        {
                            LogHelper.Info("Redraw No adjustments are needed");
                            continue;
                        }

                        LogHelper.Info($"Redraw adjust to new range StartCell={firstCell.TryGetAddress()} EndCell={lastCell.TryGetAddress()}");

                        // fix integrity of the range
                        Range newRange = app.AsRange(selectedRange.Worksheet.Range[firstCell.TryGetAddress(), lastCell.TryGetAddress()]); 
                        
                        // we have a new range creation. but we still need to update existing name
                        newRange.TrySetName(publishItem.Name);

                        LogHelper.Info($"Redraw After change Name={newRange.TryGetName()} Address={newRange.Address} Worksheet={newRange.Worksheet.Name}");
                    }
                }
                catch (Exception ex)
                {
                    // Each item has its own catch, so one broken name does not stop the others
                    // from being redrawn.
                    ex.LogExceptionError("Redraw published item");
                }
            }
        }

        /// <summary>
        /// Only SelectedRange selections get boundary names; any other selection returns without
        /// change.
        /// </summary>
        private static void CreateBoundariesNameRange(ICallContext context, ISelectedObject selectedObject, string name)
        {
            if (!(selectedObject is SelectedRange selectedRange))
            {
                return;
            }

            // The boundary names come from the name passed in, which may differ from the
            // selection's current name.
            Tuple<string, string> names = GetStartEndNames(name);

            Microsoft.Office.Interop.Excel.Application app = context.RunningApp.App.AsExcelApp();

            CreateStartNameRange(app, selectedRange.Range, names.Item1);
            CreateEndNameRange(app, selectedRange.Range, names.Item2);
        }

        /// <summary>
        /// Every occurrence of the publish prefix is replaced, giving the start name as Item1 and
        /// the end name as Item2. For example, "{PublishPrefix}_42" becomes
        /// "{PublishStartCellPrefix}_42" and "{PublishEndCellPrefix}_42".
        /// </summary>
        private static Tuple<string, string> GetStartEndNames(string publishItemName)
        {
            string startName = publishItemName.Replace(PublishNames.PublishPrefix, PublishNames.PublishStartCellPrefix);
            string endName = publishItemName.Replace(PublishNames.PublishPrefix, PublishNames.PublishEndCellPrefix);
            return new Tuple<string, string>(startName, endName);
        }

        /// <summary>
        /// Reads only names scoped to a worksheet, optionally just the sheet called worksheetName
        /// (null means all sheets). Sheet records the sheet that owns the name, not the sheet the
        /// range is on.
        /// </summary>
        public static PublishItems GetLocalSheetPublishedItems(ICallContext context, string worksheetName = null)
        {
            PublishItems pi = new PublishItems();

            Worksheets sheets = context.RunningApp.Document.AsWorkbook().Worksheets;

            foreach (Worksheet sheet in sheets)
            {
                if (worksheetName != null &&
                    sheet.Name != worksheetName)
                {
                    continue;
                }

                Microsoft.Office.Interop.Excel.Names names = sheet.Names;
                foreach (Name name in names)
                {
                    try
                    {
                        // Unlike GetObjects, this match is case-sensitive.
                        if (!name.Name.Contains(PublishNames.PublishPrefix))
                        {
                            continue;
                        }

                        string nameString = name.Name;

                        if (nameString.IsNullOrWhiteSpace())
                        {
                            continue;
                        }

                        LogHelper.Info($"GetLocalSheetPublishedItems found {nameString} {sheet.Name}");

                        string address = string.Empty;

                        // If RefersToRange throws, the catch below logs the error and skips the
                        // name.
                        Range range = name.RefersToRange;
                        if (!range.IsNullOrEmpty())
                        {
                            address = range.TryGetAddress();
                        }

                        pi.Add(new PublishRangeItem()
                        {
                            Name = name.Name,
                            Object = name,
                            Type = PublishSelectorType.range,
                            Sheet = sheet.Name,
                            Address = address
                        });
                    }
                    catch (Exception ex)
                    {
                        ex.LogExceptionError("GetLocalSheetPublishedItems failed to parse name range");
                    }
                }
            }

            return pi;
        }

        /// <summary>
        /// We sweep all public names
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public static PublishItems GetAllPublishedItems(ICallContext context, string worksheetName = null)
        {
            // Matches names by a regex anchored at the start, so only names that begin with the
            // prefix match, and the match is case-sensitive. When worksheetName is given, only
            // names whose range lies on that sheet are kept.
            PublishItems pi = new PublishItems();

            Workbook workbook = context.RunningApp.Document.AsWorkbook();
            var regEx = new Regex($"^{PublishNames.PublishPrefix}");
            Names names = workbook.GetMatchingNamesByRegEx(regEx);
            foreach (Name name in names)
            {
                try
                {
                    if (name.Name.IsNullOrWhiteSpace())
                    {
                        continue;
                    }

                    string address = string.Empty;
                    Range range = name.RefersToRange;
                    if (!range.IsNullOrEmpty())
                    {
                        address = range.TryGetAddress();
                    }

                    // Sheet is taken from the referenced range, so it is null for a name with no
                    // range.
                    string refersWorksheet = (range != null) ? range.Worksheet?.Name : null; // undefined name always return ref error

                    // With a worksheet filter, names that refer to no range have a null sheet and
                    // are always dropped.
                    if (worksheetName != null &&
                        refersWorksheet != worksheetName)
                    {
                        continue; // running on single worksheet
                    }

                    pi.Add(new PublishRangeItem()
                    {
                        Name = name.Name,
                        Object = name,
                        Type = PublishSelectorType.range,
                        Sheet = refersWorksheet,
                        Address = address
                    });
                }
                catch (Exception ex)
                {
                    ex.LogExceptionError("GetAllPublishedItems failed to parse name range");
                }
            }

            return pi;
        }
    }
}
