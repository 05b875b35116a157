/*
 * Holds the name prefixes for dynamic-range list and formula named ranges, and the number of lists
 * handled per batch when they are refreshed.
 */
namespace Talvezo.DotNet.Infra.Constants
{
    public class DynamicRangeConstants
    {
        public DynamicRangeConstants()
        {
        }

        public static readonly string DR_DYNAMIC_RANGE_LIST = "DR_DYNT_LIST_";
        public static readonly string DR_DYNAMIC_RANGE_FORMULA = "DR_DYNT_RANGE_";
        public static readonly int REFRESH_DYNAMIC_RANGE_LIST_BATCH_SIZE = 1000;
    }
}
