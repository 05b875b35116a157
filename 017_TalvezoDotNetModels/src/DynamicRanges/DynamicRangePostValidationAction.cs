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
        DisableUpdateData
    }
}
