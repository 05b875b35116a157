/*
 * Tracks the report kind, which starts as "report".
 */
namespace Talvezo.DotNet.Models.ReportBuilder
{
    public class ReportBuilderCommandsState
    {
        public string ReportKind { get; set; } = "report";
    }
}
