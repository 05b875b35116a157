/*
 * Provides timing and metric hooks whose bodies are all empty, so calls record nothing, the
 * exports write no file and GenerateReport returns an empty string.
 */
namespace AddinInterfaces
{
    public static class PerformanceCollector
    {
        public static void StartBlock(string blockName) { }
        public static void EndBlock(string blockName) { }
        public static void RecordMetric(string metricName, long value) { }
        public static void Clear() { }
        public static void ExportToCsv(string filePath) { }
        public static void ExportToJson(string filePath) { }
        public static string GenerateReport() { return string.Empty; }
    }
}
