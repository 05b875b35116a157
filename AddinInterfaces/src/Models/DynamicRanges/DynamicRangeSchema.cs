/*
 * Request bodies for creating and renaming a dynamic range on the server. A create request lists
 * field references by id and index. It can also carry filter references, each sending its values,
 * exclusion flag and override flag with the field id.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Talvezo.DotNet.Models.ForecastModule;
using Talvezo.DotNet.Utils.Extensions;

namespace AddinInterfaces.Models.DynamicRanges
{
	[DataContract]
	public class CreateDynamicRangeSchema
	{
		[DataMember(Name = "fields")]
		public List<DynamicRangeFieldRef> Fields { get; set; } = new List<DynamicRangeFieldRef>();

		/// <summary>
		/// Has no DataMember, so under the DataContract opt-in it is not sent.
		/// </summary>
		public int TemplateId { get; set; }
		[DataMember(Name = "name")]
		public string Name { get; set; }

		/// <summary>
		/// Json.NET omits filters when the list is null or empty.
		/// </summary>
		public bool ShouldSerializeFilters()
		{
			return Filters != null && Filters.Count > 0;
		}

		[DataMember(Name = "filters")]
		public List<DynamicRangeFilterRef> Filters { get; set; } = new List<DynamicRangeFilterRef>();
	}

	[DataContract]
	public class DynamicRangeFilterRef
	{
		[DataMember(Name = "field")]
		public int Field { get; set; }

		[DataMember(Name = "is_excluded")]
		public bool IsExcluded { get; set; }

		[DataMember(Name = "override_global_filter")]
		public bool OverrideGlobalFilter { get; set; }

		[DataMember(Name = "values")]
		public List<string> Values { get; set; } = new List<string>();
	}

	[DataContract]
	public class DynamicRangeFieldRef
	{
		[DataMember(Name = "field")]
		public int Field { get; set; }

		[DataMember(Name = "index")]
		public int Index { get; set; }
	}

	[DataContract]
	public class UpdateDynamicRangeSchema
	{
		[DataMember(Name = "name")]
		public string Name { get; set; }
	}
}
