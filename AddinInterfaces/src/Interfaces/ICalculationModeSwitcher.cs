using AddinInterfaces.Models.Performance;

namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// As part of the performance improvements <see cref="CalculationModeSwitcher"/> is used
    /// to save and restore the calculation mode by calling <see cref="SwitchToPreviousMode"/>
    /// to set automatic/manual mode and to change the calculation mode back to it's cached value.
    /// This is done on a per-file basis, so each file can have its own calculation mode.
    /// </summary>
    public interface ICalculationModeSwitcher
    {
        /// <summary>
        /// callingMethod and the performance summary travel with every switch so the mode changes
        /// can be traced.
        /// </summary>
        void SwitchToAutomaticMode(ICallContext callContext, RefreshPerformanceSummary refreshPerformanceSummary, string callingMethod);

        /// <summary>
        /// resetPrevious is true unless the caller passes false.
        /// </summary>
        void SwitchToManualMode(ICallContext callContext, RefreshPerformanceSummary refreshPerformanceSummary, string callingMethod, bool resetPrevious = true);

        /// <summary>
        /// Must follow an earlier switch on the same file, because the previous mode is cached per
        /// file.
        /// </summary>
        void SwitchToPreviousMode(ICallContext callContext, RefreshPerformanceSummary refreshPerformanceSummary, string callingMethod);
    }
}
