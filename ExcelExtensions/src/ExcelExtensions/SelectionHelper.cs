/*
 * Polls Excel every 500 ms on a Windows Forms timer and reports when the active chart or the
 * selected range changes. Each tick works out an address and an error text from the active chart's
 * title or name, or from the selected Range after an optional validator. It compares them with the
 * values saved from the last tick and calls OnSelectionChangeHandler only when they differ.
 * SelectedObject wraps the current chart or range on demand, and a static counter shared by all
 * instances is raised in the constructor and lowered in Clear.
 */
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils.WinForms;
using System;
using System.Windows.Forms;
using Microsoft.Office.Interop.Excel;
using Application = Microsoft.Office.Interop.Excel.Application;

namespace ExcelExtensions
{
    public class SelectionHelper : IDisposable
    {
        /// <summary>
        /// Receives the address, the type name, the error text and the active workbook's full name;
        /// a null handler just skips notification.
        /// </summary>
        public OnSelectionChange OnSelectionChangeHandler;
        private CellsSelectionValidator _cellsSelectionValidator;
        private Timer _timer;
        /// <summary>
        /// The last reported address and error text both start empty, so the first tick that finds
        /// a non-empty address or error fires the handler.
        /// </summary>
        private string _currentAddress = string.Empty;
        private string _errMsg = string.Empty;
        private readonly AllowedSelectedObjects _allowedSelectedObjects;
        private Application _application;
        /// <summary>
        /// Static, so it counts instances across all SelectionHelper objects rather than per
        /// object.
        /// </summary>
        private static int _referenceCount = 0;

        public SelectionHelper(Application application, CellsSelectionValidator cellsSelectionValidator, AllowedSelectedObjects allowedSelectedObjects = AllowedSelectedObjects.All, ISelectedObject currentSelection = null)
        {
            _cellsSelectionValidator = cellsSelectionValidator;
            _application = application;
            _allowedSelectedObjects = allowedSelectedObjects;

            if (currentSelection != null)
            {
                // The selection is made before the timer exists, so the first tick already sees
                // it.
                currentSelection.Select();
            }

            _timer = new Timer { Interval = 500 };
            _timer.Tick += _timer_Tick;
            _timer.Enabled = true;
            ++_referenceCount;
            LogHelper.Info($"SelectionHelper -> Constructor (Number of instances = {_referenceCount})");
        }

        public void UpdateSelection(ISelectedObject newSelection)
        {
            if (newSelection != null)
            {
                newSelection.Select();
            }
        }
        private void _timer_Tick(System.Object sender, EventArgs e)
        {
            var currentAddress = string.Empty;
            var errMsg = string.Empty;
            string currentType = string.Empty;
            bool invokeHandler = false;
            try
            {
                // The timer is switched off while the tick works and back on in finally, so a
                // handler that pumps messages cannot start a second, overlapping tick.
                _timer.SafeEnable(false);
                var currentWorkbook = _application.ActiveWorkbook?.FullName;
                // With a chart active and AllowedSelectedObjects.None, neither branch runs: the
                // address stays empty, invokeHandler stays false, and the saved state is reset
                // without a callback.
                if ((_application.ActiveChart != null) && (_allowedSelectedObjects != AllowedSelectedObjects.None))
                {
                    invokeHandler = true;
                    currentType = SelectedChart.TypeName;
                    currentAddress = _application.ActiveChart.TryGetChartTitle();
                    if (currentAddress.IsNullOrWhiteSpace())
                    {
                        currentAddress = _application.ActiveChart.TryGetName();
                    }
                }
                else if ((_application.ActiveChart == null) && (_allowedSelectedObjects != AllowedSelectedObjects.Chart))
                {
                    invokeHandler = true;
                    currentType = SelectedRange.TypeName;
                    Range selection = _application.Selection as Range;
                    if (!RangeExtensions.IsNullOrEmpty(selection))
                    {
                        var valid = true;
                        if (_cellsSelectionValidator != null)
                        {
                            valid = _cellsSelectionValidator(selection, ref errMsg);
                        }

                        // A rejected selection leaves the address empty, so the handler gets an
                        // empty address together with the validator's message.
                        if (valid)
                        {
                            currentAddress = selection.TryGetAddress();
                        }
                    }
                }

                // no change
                if ((currentAddress == _currentAddress) && (errMsg == _errMsg))
                {
                    // Returning here still runs finally, so the timer is re-enabled.
                    return;
                }

                _currentAddress = currentAddress;
                _errMsg = errMsg;
                if ((OnSelectionChangeHandler != null) && (invokeHandler))
                {
                    OnSelectionChangeHandler(_currentAddress, currentType, _errMsg, currentWorkbook);
                }
            }
            catch (Exception exc)
            {
                exc.LogExceptionError();
            }
            finally
            {
                _timer.SafeEnable(true);
            }
        }

        public string Address => _currentAddress;

        public ISelectedObject SelectedObject
        {
            get
            {
                // Returns null when nothing allowed is selected or a COM call throws; the
                // exception is logged, not rethrown.
                ISelectedObject res = null;
                try
                {
                    if ((_application.ActiveChart != null) && (_allowedSelectedObjects != AllowedSelectedObjects.None))
                    {
                        res = new SelectedChart(_application.ActiveChart);
                    }
                    else if (_allowedSelectedObjects != AllowedSelectedObjects.Chart)
                    {
                        // Also reached when a chart is active and AllowedSelectedObjects is None;
                        // unlike the tick, this branch does not require ActiveChart to be null.
                        Range selection = _application.Selection as Range;
                        if (!RangeExtensions.IsNullOrEmpty(selection))
                        {
                            res = new SelectedRange(selection);
                        }
                    }
                }
                catch (Exception e)
                {
                    e.LogExceptionError();
                }

                return res;
            }
        }
        public void Clear()
        {
            _timer.SafeClose();
            // The guard keeps the shared count from going negative when Clear runs more than once;
            // Dispose leaves the count unchanged.
            if (_referenceCount > 0)
            {
                --_referenceCount;
            }
            LogHelper.Info($"SelectionHelper -> Clear (Number of instances = {_referenceCount})");
        }

        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Enabled = false;
                _timer.Dispose();
                _timer = null;
            }

            _cellsSelectionValidator = null;
            _application = null;
        }
    }
}
