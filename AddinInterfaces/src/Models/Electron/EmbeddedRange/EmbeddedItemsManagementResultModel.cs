/*
 * Reply from the embedded-items window: a list of commands, each naming a widget's named range
 * and, where given, a new range.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace AddinInterfaces.Models.Electron.EmbeddedRange
{
	[DataContract]
	public class EmbeddedItemsManagementResultModel : WidgetExternalInfo
	{
		[DataMember(Name = "commands")]
		public List<EmbeddedItemCommand> Commands { get; set; }
	}

	[DataContract]
	public class EmbeddedItemCommand
	{
		[DataMember(Name = "command")]
		public string Command { get; set; }

		[DataMember(Name = "widgetNameRange")]
		public string WidgetNameRange { get; set; }

		[DataMember(Name = "newRange")]
		public string NewRange { get; set; }

		/// <summary>
		/// NewRange is not part of this text.
		/// </summary>
		public override string ToString()
		{
			return "Command = " + Command + ", WidgetNameRange = " + WidgetNameRange;
		}
	}
}
