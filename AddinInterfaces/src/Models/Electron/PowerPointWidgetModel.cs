/*
 * Payload for the PowerPoint widget window: ids of widgets already present and an insights flag
 * that defaults to false rather than null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron
{
	[DataContract]
	public class PowerPointWidgetModel : ElectronModel
	{
		[DataMember(Name = "existingWidgets")]
		public List<int> ExistingWidgets { get; set; }

		[DataMember(Name = "insightsEnabled")]
		public bool? InsightsEnabled { get; set; } = false;

		public PowerPointWidgetModel(string guid, ManagedFileServerData serverData) : base(guid, serverData)
		{
			
		}
	}
}
