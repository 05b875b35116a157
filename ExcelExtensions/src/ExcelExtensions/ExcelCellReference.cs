/*
 * Plain data holder for a cell's sheet, address, value and formula.
 */
namespace ExcelExtensions
{
    public class ExcelCellReference
    {
        public string Sheet { get; set; }
        public string Cell { get; set; }
        public object Value { get; set; }
        public string Formula { get; set; }
    }
}
