/*
 * Batch of server log entries tagged with machine id, host and device type; ERROR_LOG is a shared,
 * settable static name.
 */
using System.Collections.Generic;

namespace SyncInterfaces.Models
{
    public class ServerLogs
    {
        public string machine_id { get; set; }
        public string machine_host { get; set; }
        public string device_type { get; set; }
        public List<ServerLog> logs { get; set; }

        public static string ERROR_LOG = "error_log";
    }
}
