/*
 * Two lowercase origin strings, "web" and "electron".
 */
namespace Talvezo.DotNet.Models.ReportBuilder
{
    public static class ReportOrigins
    {
        public const string Web = "web";

        public const string Electron = "electron";
    }
}
