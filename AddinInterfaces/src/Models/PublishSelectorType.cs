/*
 * What a publish selector targets: a chart or a range.
 */
namespace AddinInterfaces.Models
{
    public enum PublishSelectorType
    {
        chart,
        range
    }
}
