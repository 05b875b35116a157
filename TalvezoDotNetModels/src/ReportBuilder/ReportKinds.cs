/*
 * Two lowercase kind strings, "report" and "budget".
 */
namespace Talvezo.DotNet.Models.ReportBuilder
{
    public static class ReportKinds
    {
        public const string Report = "report";
        public const string Budget = "budget";
        
       
    }
}
