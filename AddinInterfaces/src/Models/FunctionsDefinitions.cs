/*
 * Holds two flag keys, each beginning functions__ with a double underscore.
 */
namespace AddinInterfaces.Models
{
    public static class FunctionsDefinitions
    {
        public const string EmptyDataDiagnostics = "functions__empty_data_diagnostics";

        public const string StalledRefreshExit = "functions__stalled_refresh_exit";
    }
}
