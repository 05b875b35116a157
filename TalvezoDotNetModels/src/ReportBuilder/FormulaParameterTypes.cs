/*
 * Four lowercase strings naming formula parameter types: address, delimiter, formula and value.
 */
namespace Talvezo.DotNet.Models.ReportBuilder
{
    public static class FormulaParameterTypes
    {
        public const string Address = "address";
        public const string Delimiter = "delimiter";
        public const string Formula = "formula";
        public const string Value = "value";
    }
}
