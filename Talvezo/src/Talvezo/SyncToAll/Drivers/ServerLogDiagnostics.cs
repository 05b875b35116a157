/*
 * Routes a driver's output to two places. Report stores structured JSON as server log entries
 * through ILogManager, tagged with the data query id. Log writes text lines to the local log
 * through LogHelper at the matching level.
 */
namespace Talvezo.SyncToAll.Drivers
{
    using SyncInterfaces.Interfaces;

    /// <summary>Diagnostics a driver sends to the servers' own log, under the run's data query.
    /// Reports beyond ILogManager's 16/2048 limits are dropped.</summary>
    public sealed class ServerLogDiagnostics : IDriverDiagnostics
    {
        public const int MaxText = 2048;
        public const int MaxAction = 16;

        private readonly ILogManager _logs;
        private readonly int? _dataQueryId;

        public ServerLogDiagnostics(ILogManager logs, int? dataQueryId)
        {
            _logs = logs;
            // Zero, negative or null ids are all stored as null, so a query id of 0 yields entries
            // without query_id and log lines showing "-".
            _dataQueryId = dataQueryId > 0 ? dataQueryId : (int?)null;
        }

        public void Report(string action, string json)
        {
            // Dropped silently: no log manager, an empty or 17+ character action, a null json, or
            // json longer than 2048 characters.
            if (_logs == null || string.IsNullOrEmpty(action)
                || action.Length > MaxAction || json == null || json.Length > MaxText) { return; }

            _logs.Add(new SyncInterfaces.Models.ServerLog { action = action, text = json, query_id = _dataQueryId });
        }

        public void Log(DriverLogLevel level, string message)
        {
            string line = "Driver data_query_id=" + (_dataQueryId?.ToString() ?? "-") + ": " + message;
            switch (level)
            {
                case DriverLogLevel.Warn:
                    Talvezo.DotNet.Utils.Logging.LogHelper.Warn(line);
                    break;
                case DriverLogLevel.Error:
                    Talvezo.DotNet.Utils.Logging.LogHelper.Error(line);
                    break;
                // Any level other than Warn and Error, including undefined enum values, is logged
                // as Info.
                default:
                    Talvezo.DotNet.Utils.Logging.LogHelper.Info(line);
                    break;
            }
        }
    }

}
