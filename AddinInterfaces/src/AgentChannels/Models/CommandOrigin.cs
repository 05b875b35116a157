using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.AgentChannels.Models
{
    public class CommandOrigin
    {
        /// <summary>Transport that surfaced the request: <see cref="CommandTransports.Sheet"/> or <see cref="CommandTransports.Pipe"/>.</summary>
        public string Transport { get; set; }

        /// <summary>Workbook the transport has already located, so the dispatcher need not re-resolve by name.</summary>
        public Workbook PreResolvedWorkbook { get; set; }

        /// <summary>Identity of the requester as the transport establishes it (pipe client PID), or null when unknowable.</summary>
        public string Principal { get; set; }

        /// <summary>Correlation id for log/telemetry alignment with the transport's own events.</summary>
        public string CorrelationId { get; set; }
    }
}
