/*
 * Payload for the publish-item window: the dashboards offered as targets and the selected range
 * address.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron.EmbeddedRange
{
	[DataContract]
	public class CreatePublishItemElectronModel : VersionOrGuidModel
	{
		public CreatePublishItemElectronModel(string guid, ManagedFileServerData serverData) : base(guid, serverData)
		{
		}

		/// <summary>
		/// Each dashboard is reduced to its id and name; a null dashboards sequence makes Select
		/// throw.
		/// </summary>
		public CreatePublishItemElectronModel(string guid, ManagedFileServerData serverData, IEnumerable<Dashboard> dashboards, string selectedRange) : base(guid, serverData)
		{
			Dashboards = dashboards.Select(d => new DashboardElectronModel { Name = d.Name, Id = d.Id }).ToList();
			SelectedRange = selectedRange;
		}

		/// <summary>
		/// Starts empty, so the first constructor still sends an empty dashboards array.
		/// </summary>
		[DataMember(Name = "dashboards")]
		public List<DashboardElectronModel> Dashboards { get; set; } = new List<DashboardElectronModel>();

		[DataMember(Name = "selectedRange")]
		public string SelectedRange { get; set; }
	}
}
