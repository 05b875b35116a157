/*
 * Payload for the forecast module window: a start and end column range, column names, a formula
 * and its apply-to target, beside the base guid and server data. The column bounds are sent as
 * strings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron.ForecastModule
{
	[DataContract]
	public class ForecastModuleElectronModel : VersionOrGuidModel
	{
		public ForecastModuleElectronModel(string guid, ManagedFileServerData serverData) : base(guid, serverData)
		{
		}

		[DataMember(Name = "columnsRange")]
		public ColumnsRange ColumnsRange { get; set; }

		[DataMember(Name = "columns")]
		public List<string> Columns { get; set; }

		[DataMember(Name = "formula")]
		public string Formula { get; set; }

		[DataMember(Name = "applyTo")]
		public string ApplyTo { get; set; }
	}

	[DataContract]
	public class ColumnsRange
	{
		[DataMember(Name = "startColumn")]
		public string StartColumn { get; set; }

		[DataMember(Name = "endColumn")]
		public string EndColumn { get; set; }
	}
}
