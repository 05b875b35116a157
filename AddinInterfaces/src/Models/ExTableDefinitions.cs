/*
 * Holds two feature flag key strings for the table feature.
 */
namespace AddinInterfaces.Models
{
    public static class ExTableDefinitions
    {
        public const string HasAiTableSupport = "ai_table_to_new_tab";
        public const string EnableGetDataStreaming = "enable_extable_get_data_streaming";
    }
}
