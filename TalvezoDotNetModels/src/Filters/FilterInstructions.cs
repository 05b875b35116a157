/*
 * Three instructions with implicit values 0 to 2; None is the default.
 */
namespace Talvezo.DotNet.Models.Filters
{
    public enum FilterInstructions
    {
        None,
        OverrideExisting,
        AddNew
    }
}
