/*
 * The strings "row" and "column", identical to the CommandObjects values.
 */
namespace Talvezo.DotNet.Models.ReportBuilder
{
    public static class FormulaSourceKinds
    {
        public const string Row = "row";
        public const string Column = "column";
    }
}
