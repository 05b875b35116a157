namespace Talvezo.DotNet.Models.DynamicRanges
{
    /// <summary>
    /// Step taken after a dynamic range is checked.
    /// </summary>
    public enum DynamicRangePostValidationAction
    {
        // Declared in value order, each value's original name where Enum.ToString's binary search
        // lands and the other names for that value around it, so ToString and JSON keep the
        // original names. Adding a member moves where the search lands: check the names then.
        StopHandling = DoNothing,
        DoNothing = 0,
        NoData = DeleteAllRowsButFirstOne,
        DeleteAllRowsButFirstOne = 1,
        DoNotStrip = Redraw,
        Redraw = 2,
        DisableUpdateData = 3,
        DoNotCreateNewData = DisableUpdateData
    }
}
