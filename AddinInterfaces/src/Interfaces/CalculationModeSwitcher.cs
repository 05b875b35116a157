/*
 * Switches Excel's calculation mode around work that should not recalculate, and times each real
 * switch. SwitchToManualMode can save the current mode in _previousCalculationMode before going
 * manual, and SwitchToPreviousMode later puts back whatever was saved, so a restore depends on an
 * earlier manual switch on the same instance. SwitchToAutomaticMode forces automatic regardless of
 * the saved mode. Each switch that actually happens creates a numbered timing record, which is
 * added to the caller's RefreshPerformanceSummary when one is passed.
 */
using System;
using AddinInterfaces.Models.Performance;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using ExcelExtensions.Extensions;
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.Interfaces
{
    public class CalculationModeSwitcher : ICalculationModeSwitcher
    {
        /// <summary>
        /// This starts as automatic, so calling SwitchToPreviousMode before any SwitchToManualMode
        /// restores automatic.
        /// </summary>
        private XlCalculation _previousCalculationMode = XlCalculation.xlCalculationAutomatic;
        /// <summary>
        /// This is incremented for every timing record, giving consecutive Ids 1, 2, 3 across all
        /// three switch methods on this instance.
        /// </summary>
        private int _rollingId = 1;

        public void SwitchToPreviousMode(ICallContext callContext, RefreshPerformanceSummary? refreshPerformanceSummary, string? callingMethod)
        {
            try
            {
                // With no running application there is nothing to switch, so the method returns
                // without logging.
                if (callContext.RunningApp?.App == null)
                    return;

                var excelAppFacade = callContext.RunningApp
                    .GetExcelAppFacade();
                // The method switches only when the live mode differs from the saved one, so a
                // no-op creates no timing record and does not use up an Id.
                if (excelAppFacade.Calculation != _previousCalculationMode)
                {
                    var performance = StartPerformanceCount(_previousCalculationMode);
                    performance.CallerMethodName = callingMethod;
                    LogHelper.Info($"Setting calculation mode to {_previousCalculationMode}");
                    var success = excelAppFacade.SafeSetCalculationMode(_previousCalculationMode);
                    if (!success)
                        LogHelper.Warn($"Setting calculation mode to {_previousCalculationMode} failed.");
                    else
                        LogHelper.Debug($"Finished setting calculation mode to {_previousCalculationMode}");
                    StopPerformanceCount(_previousCalculationMode, performance);
                    performance.Stop();
                    // Both the summary and its collection may be null, and in that case the timing
                    // record is simply not stored.
                    refreshPerformanceSummary?.CalculationModeSwitches?.AddOrUpdate(performance );
                }
            }
            catch (Exception e)
            {
                // Any exception is logged and swallowed, so the caller carries on even if the
                // restore failed.
                ExceptionUtils.LogExceptionError(e, $"{GetType().Name}SwitchToPreviousMode", null, true);
            }
        }


        public void SwitchToAutomaticMode(ICallContext callContext, RefreshPerformanceSummary? refreshPerformanceSummary, string? callingMethod) 
        {
            try
            {
                if (callContext.RunningApp?.App == null)
                    return;

                var excelAppFacade = callContext.RunningApp
                    .GetExcelAppFacade();
                if (excelAppFacade.Calculation != XlCalculation.xlCalculationAutomatic)
                {
                    var performance = StartPerformanceCount(XlCalculation.xlCalculationAutomatic);
                    performance.CallerMethodName = callingMethod;
                    LogHelper.Info("Setting calculation mode to automatic");
                    var success = excelAppFacade.SafeSetCalculationMode(XlCalculation.xlCalculationAutomatic);
                    if(!success)
                        LogHelper.Warn($"Setting calculation mode to automatic failed.");
                    else
                        LogHelper.Debug($"Finished setting calculation mode to automatic");
                    StopPerformanceCount(XlCalculation.xlCalculationAutomatic, performance);
                    performance.Stop();
                    refreshPerformanceSummary?.CalculationModeSwitches.AddOrUpdate(performance);
                }
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, $"{GetType().Name}SwitchToAutomaticMode", null, true);
            }
        }

        /// <summary>
        /// Unlike the other two switch methods, this one has no try/catch, so exceptions reach the
        /// caller.
        /// </summary>
        public void SwitchToManualMode(ICallContext callContext, RefreshPerformanceSummary? refreshPerformanceSummary, string? callingMethod, bool resetPrevious = true)
        {
            if (callContext.RunningApp?.App == null)
                return;

            var excelAppFacade = callContext.RunningApp
                .GetExcelAppFacade();

            // With resetPrevious false, the mode saved by an earlier call is kept. For example, an
            // outer call saves automatic and a nested call with false keeps it, so the final
            // restore returns to automatic. Passing true in the nested call would save manual, and
            // the restore would leave Excel manual.
            if (resetPrevious)
                _previousCalculationMode = excelAppFacade.Calculation;

            // This tests the saved mode, not the live one. With resetPrevious false and a saved
            // mode of manual, no switch happens even if Excel is currently automatic.
            if (_previousCalculationMode != XlCalculation.xlCalculationManual)
            {
                var performance = StartPerformanceCount(XlCalculation.xlCalculationManual);
                performance.CallerMethodName = callingMethod;
                LogHelper.Info("Setting calculation mode to manual");
                var success = excelAppFacade.SafeSetCalculationMode(XlCalculation.xlCalculationManual);
                if(!success)
                    LogHelper.Warn($"Setting calculation mode to manual failed.");
                LogHelper.Debug($"Finished setting calculation mode to manual");
                StopPerformanceCount(XlCalculation.xlCalculationManual, performance);
                performance.Stop();
                refreshPerformanceSummary?.CalculationModeSwitches?.AddOrUpdate(performance);
            }
        }

        /// <summary>
        /// Automatic stops the automatic timer, and any other mode stops the manual timer, matching
        /// how StartPerformanceCount chose.
        /// </summary>
        private void StopPerformanceCount(XlCalculation calculationToStop, CalculationModeSwitchPerformance? performance)
        {
            if (calculationToStop == XlCalculation.xlCalculationAutomatic)
            {
                performance.StopCalculationSwitchoAutomaticPerformance();
            }
            else
            {
                performance.StopCalculationSwitchoManualPPerformance();
            }
        }

        /// <summary>
        /// Any target other than automatic is named and timed as Switch To Manual. So restoring a
        /// saved semi-automatic mode in SwitchToPreviousMode is recorded as a manual switch.
        /// </summary>
        private CalculationModeSwitchPerformance StartPerformanceCount(XlCalculation calculationToSwitchTo)
        {
            var performance = new CalculationModeSwitchPerformance { Id = _rollingId++ };
            if (calculationToSwitchTo == XlCalculation.xlCalculationAutomatic)
            {
                performance.Name = "Switch To Automatic";
                performance.StartCalculationSwitchToAutomaticPerformance();
            }
            else
            {
                performance.Name = "Switch To Manual";
                performance.StartCalculationSwitchToManualPerformance();
            }

            return performance;
        }
    }
}
