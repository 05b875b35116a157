/*
 * List of ExcelCellReference items with no extra behavior or state.
 */
using System.Collections.Generic;

namespace ExcelExtensions
{
    public class ExcelCellReferences : List<ExcelCellReference>
    {
        public ExcelCellReferences() : base()
        {

        }
    }
}
