/*
 * List of FunctionExtractResult items that also carries the parsed ExcelFormula they belong to.
 */
using ExcelFormulaParser;
using System.Collections.Generic;

namespace ExcelExtensions
{
    public class FunctionExtractResultList : List<FunctionExtractResult>
    {
        public FunctionExtractResultList() : base()
        {
        }

        public ExcelFormula Formula { get; set; }
    }
}
