/*
 * Reasons a submit failed; None, value 0, is the default.
 */
namespace AddinInterfaces.Models
{
    public enum SubmitFailureReason
    {
        None,
        LockedPeriod,
        LockedDimensionTag,
        LockedFileBox,
        WidgetCreation,
        OfficeJsOrg,
        Other
    }
}
