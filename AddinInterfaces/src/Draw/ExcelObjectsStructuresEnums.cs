using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.Draw
{
    public enum BandAdjustMode { Separate, Combined }

    public enum FormulaNameAlignment
    {
        /// <summary>Band name + data are adjacent. All good.</summary>
        Aligned,

        /// <summary>Band name is somewhere near the formula, but not exactly adjacent. Rebind-and-repeat.</summary>
        NeedsRealign,

        /// <summary>
        /// No band name is anywhere near. Could be the formula was moved away from its
        /// (now-orphaned) band-name cell, or the user deleted/renamed it. User decides.
        /// </summary>
        DataShiftSuspected,
    }
}
