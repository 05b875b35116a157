/*
 * Reply from the forecast module window with the chosen columns, formula and apply-to target, on
 * top of WidgetExternalInfo.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron.ForecastModule
{
	[DataContract]
	public class ForecastModuleElectronModelResult : WidgetExternalInfo
	{
		[DataMember(Name = "columns")]
		public List<string> Columns { get; set; }

		[DataMember(Name = "formula")]
		public string Formula { get; set; }

		[DataMember(Name = "applyTo")]
		public string ApplyTo { get; set; }
	}
}
