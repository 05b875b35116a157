/*
 * Per-range settings kept with the workbook, keyed by dynamic range id. DynamicRangeStorage keeps
 * JSON keys it does not declare in AdditionalData, so Json.NET writes them back when the settings
 * are saved.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Talvezo.DotNet.Models.ForecastModule;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AddinInterfaces.Models.DynamicRanges
{
	[DataContract]
	public class DynamicRangesStorage : List<DynamicRangeStorage>
	{
		/// <summary>
		/// Ids of zero or below are left out.
		/// </summary>
		public List<int> AllIds => this.Where(b => b.Id > 0).Select(a => a.Id).ToList();

		public DynamicRangeStorage GetById(int id)
		{
			return this.FirstOrDefault(a => a.Id == id);
		}
	}

	[DataContract]
	public class DynamicRangeStorage
	{
		[DataMember(Name = "Id")]
		public int Id { get; set; }

		[DataMember(Name = "Name")]
		public string Name { get; set; }

		[DataMember(Name = "Suppress_Zeros")]
		public bool SuppressZeros { get; set; }

		[DataMember(Name = "Disable_Category_Update")]
		public bool DisableCategoryUpdate { get; set; }

		/// <summary>
		/// Nullable, so a value missing from the JSON stays null rather than false.
		/// </summary>
		[DataMember(Name = "Disable_Planning_Mode")]
		public bool? DisablePlanningMode { get; set; }

		/// <summary>
		/// Its AdditionalData is what IsManagedByOfficeJs reads; the flag must be a JSON boolean,
		/// so a string "true" counts as false.
		/// </summary>
		[DataMember(Name = "Forecast_Module")]
		public ForecastModuleMetadata ForecastModule { get; set; }

		[DataMember(Name = "Preserve_Static_Values")]
		public bool PreserveStaticValues { get; set; }

		/// <summary>
		/// Holds JSON keys that DynamicRangeStorage does not declare.
		/// </summary>
		[JsonExtensionData]
		public IDictionary<string, JToken> AdditionalData { get; set; }

		/// <summary>
		/// True when the forecast module's additional data carries an OfficeJsPlanningModule
		/// flag set to true.
		/// </summary>
		public bool IsManagedByOfficeJs =>
			ForecastModule?.AdditionalData != null &&
			ForecastModule.AdditionalData.TryGetValue("OfficeJsPlanningModule", out JToken flag) &&
			flag != null &&
			flag.Type == JTokenType.Boolean &&
			flag.Value<bool>();
	}
}
