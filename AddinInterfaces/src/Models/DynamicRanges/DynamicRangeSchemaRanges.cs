using ExcelExtensions;

namespace AddinInterfaces.Models.DynamicRanges
{
	/// <summary>
	/// The other part of the partial DynamicRangeSchema: the workbook ranges the schema is drawn in.
	/// Written from its callers (Draw/DynamicRangeDraw sets them, Address/Description/Select read
	/// them); not data members, so they are never stored or sent.
	/// </summary>
	public partial class DynamicRangeSchema
	{
		public SelectedRange ListRange { get; set; }
		public SelectedRange FormulaRange { get; set; }
	}
}
