/*
 * Builds web client addresses: an origin of host or host/ becomes host/v3/, and ScanMonitor
 * appends the scan monitor route for a template id.
 */
namespace AddinInterfaces.Models
{
    public static class ScanMonitorUrls
    {
        public const string WebClientPath = "v3/";

        public static string WebClientRootFor(string origin) =>
            (origin ?? string.Empty).TrimEnd('/') + "/" + WebClientPath;

        public static string ScanMonitor(string clientRoot, string templateId) =>
            $"{Root(clientRoot)}?with_socket=1#/data-flow/{templateId}?view=scan-monitor";

        private static string Root(string clientRoot) => (clientRoot ?? string.Empty).TrimEnd('/') + "/";
    }
}
