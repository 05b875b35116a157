/*
 * Payload for the builder window, built from a file guid, server data and an optional date-picker
 * value.
 */
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron
{
	[DataContract]
	public class BuilderModel : VersionOrGuidModel
	{
		/// <summary>
		/// IsLatestVersion is copied only when the server data is not document-location based;
		/// otherwise it stays false.
		/// </summary>
		public BuilderModel(string guid, long? datePicker, ManagedFileServerData serverData) :
			base(guid, serverData)
		{
			if (!serverData.IsDocumentLocationBased)
			{
				IsLatestVersion = serverData.IsLatestVersion;
			}

			FrameDateFilterReferenceDate = datePicker;
		}

		[DataMember(Name = "isLatestVersion")]
		public bool IsLatestVersion { get; set; }

		[DataMember(Name = "frame_date_filter_reference_date")]
		public long? FrameDateFilterReferenceDate { get; set; }

		/// <summary>
		/// These EmitDefaultValue=false members are left out while null; MetricEditPayload.Apply
		/// and ApplyHostSupport fill them for metric editing.
		/// </summary>
		[DataMember(Name = "kind", EmitDefaultValue = false)]
		public string Kind { get; set; }

		[DataMember(Name = "metric_id", EmitDefaultValue = false)]
		public int? MetricId { get; set; }

		[DataMember(Name = "params", EmitDefaultValue = false)]
		public MetricEditParams Params { get; set; }

		[DataMember(Name = "supported_windows", EmitDefaultValue = false)]
		public string[] SupportedWindows { get; set; }

		[DataMember(Name = "reference_date", EmitDefaultValue = false)]
		public long? ReferenceDate { get; set; }

		[DataMember(Name = "host_window_rect", EmitDefaultValue = false)]
		public HostWindowRect HostWindowRect { get; set; }
	}
}
