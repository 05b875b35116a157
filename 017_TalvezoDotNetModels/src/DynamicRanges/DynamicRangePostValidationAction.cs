namespace Talvezo.DotNet.Models.DynamicRanges
{
    /// <summary>
    /// Step taken after a dynamic range is checked.
    /// </summary>
    public enum DynamicRangePostValidationAction
    {
        DoNothing,
        DeleteAllRowsButFirstOne,
        Redraw,
        DisableUpdateData,

        // Names the dynamic range drawing uses for the same steps.
        StopHandling = DoNothing,
        NoData = DeleteAllRowsButFirstOne,
        DoNotStrip = Redraw,
        DoNotCreateNewData = DisableUpdateData
    }
}
