/*
 * Payload for managing embedded items: one entry per widget, with its named range, widget and
 * dashboard names, tab, range address and optional dashboard id.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron.EmbeddedRange
{
	[DataContract]
	public class EmbeddedItemsManagementModel : VersionOrGuidModel
	{
		/// <summary>
		/// Stores the caller's list itself, so later changes to that list show in the payload.
		/// </summary>
		public EmbeddedItemsManagementModel(string guid, ManagedFileServerData serverData, IList<EmbeddedItemsModel> widgets) : base(guid, serverData)
		{
			Widgets = widgets;
		}

		[DataMember(Name = "widgets")]
		public IList<EmbeddedItemsModel> Widgets { get; set; }
	}

	[DataContract]
	public class EmbeddedItemsModel
	{
		[DataMember(Name = "widgetNameRange")]
		public string WidgetNameRange { get; set; }

		[DataMember(Name = "widgetName")]
		public string WidgetName { get; set; }

		[DataMember(Name = "dashboardName")]
		public string DashboardName { get; set; }

		[DataMember(Name = "tab")]
		public string Tab { get; set; }

		[DataMember(Name = "range")]
		public string Range { get; set; }

		[DataMember(Name = "dashboardId")]
		public int? DashboardId { get; set; }
	}
}
