/*
 * Holds one cell's raw value and formula, plus a text form of the value and a flag saying whether
 * a formula is present.
 */
namespace Talvezo.DotNet.Models
{
    public class CellContent
    {

        private string _stringValue;
        public object Value { get; set; }
        public object FormulaR1C1 { get; set; }
        public object Formula { get; set; }

        public string StringValue
        {
            // An explicitly set string wins; otherwise the value's ToString is used, so Value = 5
            // with nothing set gives "5", and both unset gives null.
            get => _stringValue ?? Value?.ToString();
            set => _stringValue = value;
        }

        /// <summary>
        /// Only Formula is checked, so a cell with just FormulaR1C1 set reports false; a
        /// whitespace-only formula also counts as none.
        /// </summary>
        public bool HasFormula => !string.IsNullOrWhiteSpace(Formula?.ToString());

    }
}
