/*
 * Reply from the publish-item window: the chosen dashboard and widget and a highlight flag, on top
 * of the WidgetExternalInfo base.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron.EmbeddedRange
{
	[DataContract]
	public class CreatePublishItemElectronResultModel : WidgetExternalInfo
	{
		[DataMember(Name = "selectedDashboard")]
		public DashboardElectronModel SelectedDashboard { get; set; }

		[DataMember(Name = "selectedWidget")]
		public WidgetElectronModel SelectedWidget { get; set; }

		[DataMember(Name = "highlight")]
		public bool Highlight { get; set; }
	}
}
