/*
 * Containers for dynamic-range formula data and the request body for fetching range data.
 * DynamicRangeDataRequest sends global filters and a currency code, and leaves the code out when
 * it is blank.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Utils.Extensions;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.Models;

namespace AddinInterfaces.Models.DynamicRanges
{
	public class DynamicRangeFormulasData: List<List<CellContent>>
	{
		public int Id;

	}

	public class DynamicRangeDataToFormulasMapping: Dictionary<DataObjectList, List<CellContent>>
	{
		public int Id;
		public DynamicRangeDataToFormulasMapping(IEqualityComparer<DataObjectList> comparer) : base(comparer)
		{
		}
	}

	[DataContract]
	public class DynamicRangeDataRequest
	{
		[DataMember(Name = "global_filters")]
		public object GlobalFiltersList { get; set; }

		[DataMember(Name = "currency_code")]
		public string CurrencyCode { get; set; }

		/// <summary>
		/// Json.NET calls this by name and drops currency_code from the JSON when
		/// IsNullOrWhiteSpace reports true.
		/// </summary>
		public bool ShouldSerializeCurrencyCode()
		{
			return !CurrencyCode.IsNullOrWhiteSpace();
		}
	}
}
