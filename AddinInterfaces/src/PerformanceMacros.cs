/*
 * Offers uppercase measurement hooks whose bodies are all empty, so calling them has no effect.
 */
namespace AddinInterfaces
{
    public static class PerformanceMacros
    {
        public static void START_MEASURE(string blockName) { }
        public static void END_MEASURE(string blockName) { }
        public static void RECORD_METRIC(string metricName, long value) { }
    }
}
