/*
 * Id and name pairs for dashboards and widgets exchanged with the window.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron.EmbeddedRange
{
	[DataContract]
	public class DashboardElectronModel
	{
		[DataMember(Name = "id")]
		public int Id { get; set; }

		[DataMember(Name = "name")]
		public string Name { get; set; }
	}

	[DataContract]
	public class WidgetElectronModel
	{
		[DataMember(Name = "id")]
		public int Id { get; set; }

		/// <summary>
		/// Maps to "Name" with a capital N, unlike the dashboard's "name".
		/// </summary>
		[DataMember(Name = "Name")]
		public string Name { get; set; }
	}
}
