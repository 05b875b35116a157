/*
 * Replies from the embedded-range failure, welcome and reminder windows, each a WidgetExternalInfo
 * with its own flags. Failure sends a retry flag, welcome sends show-again and select-range, and
 * reminder sends show-again.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron.EmbeddedRange
{
	[DataContract]
	public class EmbeddedRangeFailureResult : WidgetExternalInfo
	{
		[DataMember(Name = "tryAgain")]
		public bool TryAgain { get; set; }
	}

	[DataContract]
	public class EmbeddedRangeWelcomeScreenResultModel : WidgetExternalInfo
	{
		[DataMember(Name = "showAgain")]
		public bool ShowAgain { get; set; }

		[DataMember(Name = "selectRange")]
		public bool SelectRange { get; set; }
	}

	[DataContract]
	public class ReminderEmbeddedRangeResultModel : WidgetExternalInfo
	{
		[DataMember(Name = "showAgain")]
		public bool ShowAgain { get; set; }
	}
}
