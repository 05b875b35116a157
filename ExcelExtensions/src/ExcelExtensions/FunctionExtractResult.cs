/*
 * Pairs a parsed formula token with the text of its first parameter.
 */
using ExcelFormulaParser;

namespace ExcelExtensions
{
    public class FunctionExtractResult
    {
        public ExcelFormulaToken Token { get; set; }
        public string FirstParam { get; set; }
    }
}
