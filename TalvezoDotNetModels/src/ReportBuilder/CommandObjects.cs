/*
 * Two lowercase object names, "row" and "column", the same text as FormulaSourceKinds.
 */
namespace Talvezo.DotNet.Models.ReportBuilder
{
    public static class CommandObjects
    {
        public const string Row = "row";
        public const string Column = "column";
    }
}
