/*
 * Payload for the data explorer window. It carries the function id, aliases and parameters, global
 * and function filters, row and column lists, a separator and whether to show a copy-table button.
 * FunctionParams turns drill-down dimensions into the field_name, field_type and value triples
 * sent to the window.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Electron
{
	[DataContract]
	public class DataExplorerModel : ElectronModel
	{
		public DataExplorerModel(string guid, bool copyTableButton) : base(guid)
		{
			CopyTableButton = copyTableButton;
		}
		[DataMember(Name = "function_id")]
		public int? FunctionId { get; set; }
		[DataMember(Name = "function_aliases")]
		public FunctionAliases FunctionAliases { get; set; }
		[DataMember(Name = "params")]
		public FunctionParams Params { get; set; }
		/// <summary>
		/// Both filter members are typed object, so the JSON shape is whatever the caller assigns.
		/// </summary>
		[DataMember(Name = "global_filters")]
		public object GlobalFiltersList { get; set; }
		[DataMember(Name = "function_filters")]
		public object FunctionFilters { get; set; }
		[DataMember(Name = "cols")]
		public List<string> Cols { get; set; }
		[DataMember(Name = "rows")]
		public List<string> Rows { get; set; }
		[DataMember(Name = "separator")]
		public string Separator { get; set; }

		[DataMember(Name = "copyTableButton")]
		public bool CopyTableButton { get; set; }
	}

	[DataContract]
	public class FunctionAlias
	{
		[DataMember(Name = "id")]
		public int? Id { get; set; }
		[DataMember(Name = "alias")]
		public string Alias { get; set; }
	}

	[DataContract]
	public class FunctionParam
	{
		[DataMember(Name = "field_name")]
		public string FieldName { get; set; }
		[DataMember(Name = "field_type")]
		public string FieldType { get; set; }
		[DataMember(Name = "value")]
		public object Value { get; set; }
	}

	[DataContract]
	public class FunctionParams : List<FunctionParam>
	{
		public FunctionParams()
		{
		}

		/// <summary>
		/// Adds one parameter per dimension in enumeration order, copying Name, Type and Value; an
		/// empty drill-down gives an empty list.
		/// </summary>
		public FunctionParams(DrillDownDimensions drillDown)
		{
			foreach (var param in drillDown)
				Add(new FunctionParam
				{
					FieldName = param.Name,
					FieldType = param.Type,
					Value = param.Value
				});
		}
	}

	[DataContract]
	public class FunctionAliases : List<FunctionAlias>
	{
	}
}
