/*
 * Success payload that adds the id of the target dashboard beside the base guid and server data.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron.EmbeddedRange
{
	[DataContract]
	public class EmbeddedItemSuccessModel : VersionOrGuidModel
	{
		public EmbeddedItemSuccessModel(string guid, ManagedFileServerData serverData, int dashboardId) : base(guid, serverData)
		{
			DashboardId = dashboardId;
		}

		[DataMember(Name = "dashboardId")]
		public int DashboardId { get; set; }
	}
}
