/*
 * Wraps Excel interop Application calls as extension methods that catch exceptions, log them
 * through ExceptionUtils, and return null or false instead of throwing. Getters return nullable
 * values, so a failed read can be told apart from a real false. SetSilent saves the current alert,
 * event, screen-updating, link-update and calculation settings into an AppPropsState, then
 * switches them off and sets manual calculation. ResumeFromSilent writes back only the values that
 * were read successfully, so the two are meant to be called as a pair. The Async variants queue
 * their work through ExcelAsyncUtil.QueueAsMacro, and only do so while EnableExcelAsyncUtil is
 * true.
 */
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using ExcelDna.Integration;
using Microsoft.Extensions.Logging;
using Microsoft.Office.Interop.Excel;
using System;

namespace ExcelExtensions
{
    public static class AppExtensions
    {
        #region Application
        /// <summary>
        /// Cast <see cref="Application"/>.
        /// </summary>
        /// <param name="o">Any object.</param>
        /// <returns><see cref="Application"/> if cast is successful, otherwise null is returned.</returns>
        public static Application AsExcelApp(this object o)
            => o as Application;

        /// <summary>
        /// Cast <see cref="Worksheet"/>.
        /// </summary>
        /// <param name="o">Any object.</param>
        /// <returns><see cref="Worksheet"/> if cast is successful, otherwise null is returned.</returns>
        public static Worksheet AsWorksheet(this object o)
            => o as Worksheet;

        /// <summary>
        /// Cast <see cref="Range"/>.
        /// </summary>
        /// <param name="o">Any object.</param>
        /// <returns><see cref="Range"/> if cast is successful, otherwise null is returned.</returns>
        public static Range AsRange(this object o)
            => o as Range;

        /// <summary>
        /// Cast <see cref="Workbook"/>.
        /// </summary>
        /// <param name="o">Any object.</param>
        /// <returns><see cref="Workbook"/> if cast is successful, otherwise null is returned.</returns>
        public static Workbook AsWorkbook(this object o)
            => o as Workbook;

        /// <summary>
        /// Full file name of the <see cref="Workbook"/>.
        /// </summary>
        /// <param name="o">A <see cref="Workbook"/>.</param>
        /// <returns>The workbook's full name.</returns>
        public static string AsWorkbookFileName(this object o)
            => o.AsWorkbook().FullName;

        /// <summary>
        /// Intersect with used range.
        /// </summary>
        /// <param name="app"><see cref="Application"/>.</param>
        /// <param name="selectedCells"><see cref="Range"/> intersection range.</param>
        /// <param name="sh">. Default is the active <see cref="Worksheet"/></param>
        /// <returns>An intersecting <see cref="Range"/> from the current sheet</returns>
        public static Range IntersectWithUsedRange(this Application app, Range selectedCells, Worksheet sh = null)
        {
            try
            {
                // When the active sheet is not a Worksheet (for example a chart sheet), the "as"
                // cast leaves sh null, sh.UsedRange throws, and the catch returns null.
                if (sh == null)
                {
                    sh = app.ActiveSheet as Worksheet;
                }
                // The null check on selectedCells runs first, so a null selection returns null
                // without touching the sheet. Intersect can also give null when the selection lies
                // wholly outside the used range.
                return selectedCells == null ? null : app.Intersect(sh.UsedRange, selectedCells);
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, nameof(IntersectWithUsedRange));
            }
            return null;
        }

        public static Range TryGetRange(this Application app, string address)
        {
            try
            {
                // The address is resolved against the active sheet only. An invalid address, or an
                // active sheet that is not a Worksheet, throws; the exception is logged and null
                // is returned.
                return (app.ActiveSheet as Worksheet).Range[address];
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, nameof(IntersectWithUsedRange));
            }
            return null;
        }

        public static string TryGetVersion(this Application app)
        {
            try
            {
                // A null app yields null through the null-conditional operator rather than an
                // exception.
                return app?.Version;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, nameof(TryGetVersion));
            }
            return null;
        }


        /// <summary>
        /// Intersect with user select range.
        /// </summary>
        /// <param name="app"><see cref="Application"/>.</param>
        /// <param name="sh">. Default is the active <see cref="Worksheet"/></param>
        /// <returns></returns>
        public static Range SelectionIntersectWithUsedRange(this Application app, Worksheet sh = null)
        {
            try
            {
                // The explicit cast throws InvalidCastException when the selection is not a Range,
                // for example a shape or chart. The catch turns that into a null result.
                return app.IntersectWithUsedRange((Range)app.Selection, sh);
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, nameof(SelectionIntersectWithUsedRange));
            }
            return null;
        }
        #endregion

        #region Application Inspections
        /// <summary>
        /// Enable <see cref="Application.EnableEvents"/> on/off for safe, no throws.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="enable"></param>
        public static void SafeEnableEvents(this Application app, bool enable)
        {
            try
            {
                if (app != null)
                {
                    app.EnableEvents = enable;
                }
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e,
                    $"{nameof(SafeEnableEvents)} -> ({nameof(Application.EnableEvents)}) param={enable}");
            }
        }

        #region Interactive
        /// <summary>
        /// Enable <see cref="Application.Interactive"/> on/off for safe, no throws.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="enable"></param>
        public static void SafeSetInteractive(this Application app, bool enable)
        {
            try
            {
                // A null app is ignored silently and nothing is logged, unlike a failing property
                // write, which is logged.
                if (app == null)
                {
                    return;
                }

                app.Interactive = enable;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, $"{"SafeSetInteractive"} -> param={enable}");
            }
        }


        /// <summary>
        /// Get <see cref="Application.Interactive"/> safe, no throws.
        /// </summary>
        /// <param name="app"><see cref="Application.Interactive"/></param>
        /// <returns>True/False when supported, else null.</returns>
        public static bool? SafeGetInteractive(this Application app)
        {
            try
            {
                return app?.Interactive;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, nameof(SafeGetInteractive));
            }

            return null;
        }
        /// <summary>
        /// Enable <see cref="Application.Interactive"/> on/off for safe in async macro mode, no throws.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="enable"></param>
        public static void SafeSetInteractiveAsync(this Application app, bool enable)
        {
            // While EnableExcelAsyncUtil is false this method does nothing and gives no signal, so
            // the Interactive setting stays unchanged.
            if (EnableExcelAsyncUtil == false)
            {
                return;
            }
            // enable is passed as the state object and unboxed inside the delegate, which
            // Excel-DNA runs later in macro context on Excel's main thread. The setting has not
            // been applied when this method returns.
            ExcelAsyncUtil.QueueAsMacro(delegate (object newState) { app.SafeSetInteractive((bool)newState); }, enable);
        }
        #endregion

        /// <summary>
        /// Global switch shared by every Async method in this class. When false,
        /// SafeSetInteractiveAsync does nothing, and SafeEnableEventsAndParamsAsync and
        /// SafeEnableScreenUpdatingAsync return false without queueing anything.
        /// </summary>
        public static bool EnableExcelAsyncUtil { get; set; } = true;

        /// <summary>
        /// Returns true as soon as the work is queued, not once it has run. The queued macro sets
        /// events, screen updating and Interactive to the same value; each setter catches and logs
        /// its own failures.
        /// </summary>
        public static bool SafeEnableEventsAndParamsAsync(this Application app, bool enable)
        {
            if (EnableExcelAsyncUtil == false)
            {
                return false;
            }
            ExcelAsyncUtil.QueueAsMacro(delegate (object state)
            {
                app.SafeEnableEvents((bool)state);
                app.SafeEnableScreenUpdating((bool)state);
                app.SafeSetInteractive((bool)state);
            }, enable);

            return true;
        }

        /// <summary>
        /// Unlike the async version, this sets the wait cursor to the opposite of state and leaves
        /// ScreenUpdating alone. For example, state false gives events off, hourglass cursor and
        /// Interactive off. It always returns true, whatever the individual setters do.
        /// </summary>
        public static bool SafeEnableEventsAndParams(this Application app, bool state)
        {
            app.SafeEnableEvents(state);
            app.SafeSetWaitCursor(!state);
            app.SafeSetInteractive(state);

            return true;
        }

        /// <summary>
        /// Set WaitCursor e.g. "Sandclock" or not.
        /// </summary>
        /// <param name="app"><see cref="Application"/>.</param>
        /// <param name="enable"></param>
        public static void SafeSetWaitCursor(this Application app, bool enable)
        {
            try
            {
                // There is no null check, so a null app throws NullReferenceException here, which
                // is logged like any other failure.
                app.Cursor = (enable ? XlMousePointer.xlWait : XlMousePointer.xlDefault);
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, $"{nameof(SafeSetWaitCursor)} -> param={enable}");
            }
        }
        /// <summary>
        /// Enable <see cref="Application.ScreenUpdating"/> on/off for safe, no throws.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="enable"></param>
        public static void SafeEnableScreenUpdating(this Application app, bool enable)
        {
            try
            {
                app.ScreenUpdating = enable;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e,
                    $"{nameof(SafeEnableScreenUpdating)} -> ({nameof(Application.ScreenUpdating)}) param={enable}");
            }
        }

        /// <summary>
        /// Returns true once the work is queued. The property is written directly inside the macro
        /// with its own try, and the log text reports the captured enable value, which is the same
        /// as state.
        /// </summary>
        public static bool SafeEnableScreenUpdatingAsync(this Application app, bool enable)
        {
            if (EnableExcelAsyncUtil == false)
            {
                return false;
            }
            ExcelAsyncUtil.QueueAsMacro(delegate (object state)
            {
                try
                {
                    app.ScreenUpdating = (bool)state;
                }
                catch (Exception e)
                {
                    ExceptionUtils.LogExceptionError(e,
                        $"{nameof(SafeEnableScreenUpdating)} -> ({nameof(Application.ScreenUpdating)}) param={enable}");
                }

            }, enable);
            return true;
        }

        public static void SafeSetAlerts(this Application app, bool display)
        {
            try
            {
                if (app == null)
                {
                    return;
                }
                app.DisplayAlerts = display;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, $"{"SafeSetAlerts"} -> param={display}");
            }
        }


        public static bool? SafeGetAlerts(this Application app)
        {
            try
            {
                return app?.DisplayAlerts;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, nameof(SafeGetAlerts));
            }

            return null;
        }

        public static bool? SafeGetEnableEvents(this Application app)
        {
            try
            {
                return app?.EnableEvents;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, nameof(SafeGetEnableEvents));
            }

            return null;
        }

        public static void SafeSetAskToUpdateLinks(this Application app, bool s)
        {
            try
            {
                if (app == null)
                {
                    return;
                }

                app.AskToUpdateLinks = s;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, $"{nameof(SafeSetAskToUpdateLinks)}");
            }
        }

        public static bool? SafeGetAskToUpdateLinks(this Application app)
        {
            try
            {
                return app?.AskToUpdateLinks;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, nameof(SafeGetAskToUpdateLinks));
            }
            return null;
        }

        public static bool? SafeGetScreenUpdating(this Application app)
        {
            try
            {
                return app?.ScreenUpdating;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, nameof(SafeGetScreenUpdating));
            }

            return null;
        }

        public static bool SafeSetCalculationMode(this Application app, XlCalculation xlCalculation)
        {
            // Defaults: up to 5 attempts with a 100 ms pause between them.
            return app.SafeSetCalculationMode(xlCalculation, 5, 100);
        }

        /// <summary>
        /// Each failed write whose HResult equals EXCEL_E_BUSY blocks the calling thread for
        /// retryDelayMs and tries again. Any other exception, or reaching maxAttempts, logs a
        /// warning and returns false. With 5 attempts and 100 ms there are at most 5 writes and 4
        /// sleeps, about 400 ms of waiting. With maxAttempts of 1 or less there is exactly one try.
        /// </summary>
        public static bool SafeSetCalculationMode(this Application app, XlCalculation xlCalculation,
            int maxAttempts, int retryDelayMs)
        {
            int attempt = 1;
            while (true)
            {
                try
                {
                    app.Calculation = xlCalculation;
                    return true;
                }
                catch (Exception e)
                {
                    const int EXCEL_E_BUSY = unchecked((int)0x800AC472);
                    if (attempt >= maxAttempts || e.HResult != EXCEL_E_BUSY)
                    {
                        ExceptionUtils.LogExceptionWarn(e, $"{"SafeSetCalculationMode"} -> (Calculation) param={xlCalculation}");
                        return false;
                    }
                    System.Threading.Thread.Sleep(retryDelayMs);
                    attempt++;
                }
            }
        }

        public static int? SafeGetCalculationModeInt(this Application app)
        {
            try
            {
                // Returns the XlCalculation enum as its underlying int, or null if reading
                // Calculation fails.
                return ((int)(app.Calculation));
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, nameof(SafeGetCalculationModeInt));
            }

            return null;
        }

        /// <summary>
        /// Get safe. Sometimes throws 0x800ac472 or RpcServerUnavailable
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public static XlCalculation? SafeGetCalculationMode(this Application app)
        {
            try
            {
                return app.Calculation;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, nameof(SafeGetCalculationMode));
            }

            return null;
        }

        /// <summary>
        /// Copy current worksheet and set name as given. Copied worksheet was set active.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="currentSheet"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public static Worksheet CopySheet(this Application app, _Worksheet currentSheet, string newName)
        {
            // Copy with Before missing and After set to currentSheet places the copy right after
            // the source sheet, which is why Index + 1 finds it on the next line.
            currentSheet.Copy(Type.Missing, currentSheet);
            // The Sheets collection also counts chart sheets. The cast expects the sheet at that
            // position to be the new worksheet copy.
            Worksheet newSheet = (Worksheet)((Workbook)currentSheet.Parent).Sheets[currentSheet.Index + 1];
            // Excel rejects duplicate or invalid sheet names. This method has no try, so the
            // exception reaches the caller, and the copy then already exists under Excel's default
            // name.
            newSheet.Name = newName;
            return newSheet;
        }


        /// <summary>
        /// Static and writable. Changing it changes the function name in every formula
        /// CreateHyperLink builds afterwards.
        /// </summary>
        public static string HyperLinkFunction = "HYPERLINK";
        /// <summary>
        /// link and title are placed between double quotes exactly as given, with no escaping. For
        /// example, ("#Sheet2!A1", "Go") gives =HYPERLINK("#Sheet2!A1", "Go"), and a null title
        /// leaves out the second argument.
        /// </summary>
        public static string CreateHyperLink(string link, string title = null)
        {
            if (title == null)
            {
                return "=" + HyperLinkFunction + "(\"" + link + "\")";
            }
            return "=" + HyperLinkFunction + "(\"" + link + "\", \"" + title + "\")";
        }

        #endregion

        #region NamedRange
        public static Name GetNamedRange(this Application app, string namedRange)
        {
            try
            {
                // Looks the name up in the application's Names collection. An unknown name throws;
                // it is logged at error level and null is returned.
                return app.Names.Item(namedRange, Type.Missing, Type.Missing);

            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "GetNamedRange name=" + namedRange);
            }
            return null;
        }

        public static string GetNamedRangeValue(this Application app, string namedRange)
        {
            try
            {
                // Name.Value is the text of what the name refers to, such as a reference formula,
                // not the contents of the referenced cells.
                return app.Names.Item(namedRange, Type.Missing, Type.Missing).Value;

            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "GetNamedRange name=" + namedRange);
            }
            return null;
        }

        public static bool IsNamedRangeExists(this Application app, string namedRange)
        {
            bool exists = true;

            try
            {
                // GetNamedRange catches its own errors, so a missing name normally arrives here as
                // null and gives false, after an error has already been logged. In the outer catch
                // only a NameNotFound HResult counts as absent; any other exception leaves the
                // result true.
                return app.GetNamedRange(namedRange) != null;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionWarn(e, "Name not found " + namedRange);
                if (ExcelExceptions.IsNameNotFound(e))
                {
                    exists = false;
                }
            }
            return exists;
        }

        public static bool RemoveNamedRange(this Application app, string namedRange)
        {
            bool ret = true;
            try
            {
                // Any exception while fetching or deleting the name is caught below and reported
                // as false.
                ret = app.GetNamedRange(namedRange).SafeDelete();
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionWarn(e, "RemoveNamedRange " + namedRange);
                ret = false;
            }

            return ret;
        }

        public static bool IsNamedRangeRefersToRangeExists(this Application app, string namedRange)
        {
            bool exists = true;
            try
            {
                var name = app.GetNamedRange(namedRange);
                if (name == null)
                {
                    exists = false;
                }
                else
                {
                    // RefersToRange throws when the name refers to a constant or formula instead
                    // of cells. That exception goes to the catch, where any HResult other than
                    // NameNotFound leaves the result true.
                    return name.RefersToRange != null;
                }
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionWarn(e, "Name not found " + namedRange);
                if (ExcelExceptions.IsNameNotFound(e))
                {
                    exists = false;
                }
            }
            return exists;
        }

        public static Range GetCellByNamedRange(this Application app, string namedRange)
        {
            try
            {
                return app.Names.Item(namedRange, Type.Missing, Type.Missing).RefersToRange;
            }
            catch (Exception e)
            {
                // A missing name is logged only at debug level; every other failure is logged as
                // an error. Both cases return null.
                if (ExcelExceptions.IsNameNotFound(e))
                {
                    ExceptionUtils.LogExceptionDebug(e, "GetCellByNamedRange name=" + namedRange);
                }
                else
                {
                    ExceptionUtils.LogExceptionError(e, "GetCellByNamedRange name=" + namedRange);
                }
            }
            return null;
        }
        #endregion

        #region ShortCuts
        /// <summary>
        /// Disable all special flags of application and return an
        /// object with the previous configuration.
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        public static AppPropsState SetSilent(this Application app)
        {
            var state = new AppPropsState();
            try
            {
                // All five settings are read before any are changed, so the state holds the values
                // from before the call. A failed read stays null, and ResumeFromSilent then skips
                // that setting.
                state.AskToUpdateLinks = app.SafeGetAskToUpdateLinks();

                state.DisplayAlerts = app.SafeGetAlerts();

                state.ScreenUpdating = app.SafeGetScreenUpdating();

                state.EnableEvents = app.SafeGetEnableEvents();

                state.XlCalculation = app.SafeGetCalculationMode();

                // Calculation is switched to manual first, through the retrying setter, and then
                // alerts, events, screen updating and link prompts are turned off. Interactive and
                // the cursor are neither saved nor changed.
                app.SafeSetCalculationMode(XlCalculation.xlCalculationManual);

                app.SafeSetAlerts(false);

                app.SafeEnableEvents(false);

                app.SafeEnableScreenUpdating(false);

                app.SafeSetAskToUpdateLinks(false);

            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, nameof(SetSilent));
            }

            return state;
        }

        /// <summary>
        /// Restore default mode.
        /// </summary>
        /// <param name="app"></param>
        public static void ResumeFromSilent(this Application app, AppPropsState state)
        {
            // A null state throws NullReferenceException on the first check, which is caught and
            // logged. Settings are restored with calculation first and events last, and any null
            // field is skipped.
            try
            {
                if (state.XlCalculation.HasValue)
                {
                    app.SafeSetCalculationMode(state.XlCalculation.Value);
                }

                if (state.DisplayAlerts != null)
                {
                    app.SafeSetAlerts(state.DisplayAlerts.Value);
                }

                if (state.AskToUpdateLinks.HasValue)
                {
                    app.SafeSetAskToUpdateLinks(state.AskToUpdateLinks.Value);
                }

                if (state.ScreenUpdating.HasValue)
                {
                    app.SafeEnableScreenUpdating(state.ScreenUpdating.Value);
                }

                if (state.EnableEvents.HasValue)
                {
                    app.SafeEnableEvents(state.EnableEvents.Value);
                }
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, nameof(ResumeFromSilent));
            }
        }
        #endregion

        #region ClearRanges
        /// <summary>
        /// Delete several namedRanges without throwing exceptions.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="namedRanges"></param>
        public static void SafeDeleteNamedRange(this Application app, string[] namedRanges)
        {
            try
            {
                // A null array throws at the foreach and is logged. Each name is deleted with
                // clearContent left at true, so its cells are also cleared. Per-name results are
                // discarded, and one name's failure does not stop the rest because each call
                // catches its own errors.
                foreach (var namedRange in namedRanges)
                {
                    app.SafeDeleteNamedRange(namedRange);
                }
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, nameof(SafeDeleteNamedRange));
            }
        }

        /// <summary>
        /// Delete named range of given name, no throw.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="namedRange"></param>
        /// <param name="clearContent">Try to clear range content.</param>
        public static bool SafeDeleteNamedRange(this Application app, string namedRange, bool clearContent = true)
        {
            try
            {
                LogHelper.Info("SafeDeleteNamedRange " + namedRange);
                var name = app.GetNamedRange(namedRange);
                // A missing name returns false, after GetNamedRange has already logged an error
                // for it.
                if (name == null)
                {
                    return false;
                }

                // A failure while clearing is logged, but the name is still deleted afterwards.
                if (clearContent)
                {
                    try
                    {
                        var refersToRange = name.RefersToRange;
                        if (refersToRange != null)
                        {
                            refersToRange.TryClearContents();
                        }
                    }
                    catch (Exception e)
                    {
                        ExceptionUtils.LogExceptionError(e, "SafeDeleteNamedRange name=" + namedRange);
                    }
                }

                // Returns whatever SafeDelete reports for the name itself.
                return name.SafeDelete();
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "SafeDeleteNamedRange name=" + namedRange);
            }
            return false;
        }

        public static bool SafeRenameNamedRange(this Application app, string oldNamedRange, string newNamedRange)
        {
            try
            {
                LogHelper.Info($"SafeRenameNamedRange old={oldNamedRange} new={newNamedRange}");
                var name = app.GetNamedRange(oldNamedRange);
                if (name == null)
                {
                    return false;
                }

                // Assigning Name.Name renames the name in place. Excel rejects invalid or already
                // used names by throwing, which the catch turns into false.
                name.Name = newNamedRange;
                return true;
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "SafeRenameNamedRange name=" + newNamedRange);
            }
            return false;
        }
        #endregion
    }
}
