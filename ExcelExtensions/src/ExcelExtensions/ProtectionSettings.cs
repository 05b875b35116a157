/*
 * Holds worksheet protection flags together with an Excel interop Protection object as plain
 * settable properties, with no logic.
 */
using Microsoft.Office.Interop.Excel;

namespace ExcelExtensions
{
	public class ProtectionSettings
	{
		public bool ProtectContents { get; set; }
		public bool ProtectDrawingObjects { get; set; }
		public bool ProtectScenarios { get; set; }
		public bool ProtectionMode { get; set; }
		public Microsoft.Office.Interop.Excel.Protection Protection { get; set; }
	}
}
