/*
 * Axis choice; none comes first, so it is the default.
 */
namespace AddinInterfaces.Models
{
    public enum AxisType
    {
        none,
        row,
        col
    }
}
