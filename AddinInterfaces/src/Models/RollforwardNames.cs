/*
 * Holds the shared prefix string for rollforward names.
 */
namespace AddinInterfaces.Models
{
    public static class RollforwardNames
    {
        public static string RollforwardPrefix = "DR_ROLLFORWARD_";
    }
}
