/*
 * The client-side list of dynamic range schemas, with lookup by id and name, unique name
 * generation and replace-by-id. Each DynamicRangeSchema maps the server's id, table_id, name and
 * fields, and carries the worksheet, address and repair details used to describe and select its
 * range. DoDecode on the list HTML-decodes every schema name in place. DynamicRangeDataV2 nests
 * row data under unique_values beside an id, while DynamicRangeData is the row list itself with an
 * Id field.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using AddinInterfaces.Interfaces.Repair;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Models.ForecastModule;
using Talvezo.DotNet.Utils.Extensions;
using ExcelExtensions;
using SyncInterfaces.Interfaces;
using Talvezo.DotNet.Utils.Models;

namespace AddinInterfaces.Models.DynamicRanges
{
	[DataContract]
	public class DynamicRangesSchemas : List<DynamicRangeSchema>, ISafeJsonValues
	{
		/// <summary>
		/// Ids of zero or below are skipped; duplicates are kept.
		/// </summary>
		public List<int> AllTemplateIds => this.Where(f => f.TemplateId > 0).Select(o => o.TemplateId).ToList();

		public static DynamicRangeSchema Create(string name)
		{
			DynamicRangeSchema dynSchema = new DynamicRangeSchema();
			dynSchema.Name = name;
			return dynSchema;
		}

		public DynamicRangesSchemas()
		{
		}

		public DynamicRangesSchemas(DynamicRangeSchema dynamicRangeSchema)
		{
			Add(dynamicRangeSchema);
		}

		public DynamicRangesSchemas(IEnumerable<DynamicRangeSchema> dynamicRangeSchematas) : base(dynamicRangeSchematas)
		{
		}

		/// <summary>
		/// Appends 1, 2, 3 and so on to baseName and returns the first name no schema has. With
		/// "Range 1" and "Range 2" taken, it returns "Range 3". It never returns baseName alone.
		/// </summary>
		public string NewUniqueName(string baseName)
		{
			int suffix = 1;
			while (true)
			{
				var candidateName = string.Format("{0} {1}", baseName, suffix++);
				if (GetByName(candidateName) == null)
				{
					return candidateName;
				}
			}
		}

		public DynamicRangeSchema GetByName(string name)
		{
			return this.FirstOrDefault(a => a.Name == name);
		}

		public DynamicRangeSchema GetById(int id)
		{
			return this.FirstOrDefault(a => a.Id == id);
		}

		/// <summary>
		/// Only the first schema with the same Id is removed, and the new one goes to the end, so
		/// an update moves the schema within the list.
		/// </summary>
		public void AddOrUpdate(DynamicRangeSchema schema)
		{
			var existing = this.FirstOrDefault(a => a.Id == schema.Id);
			if (existing != null)
			{
				Remove(existing);
			}

			Add(schema);
		}

		public void DoDecode()
		{
			this.ForEach(dt => dt.DoDecode());
		}
	}

	[DataContract]
	public partial class DynamicRangeSchema : IDetachedObject
	{
		[DataMember(Name = "id")]
		public int Id { get; set; }

		[DataMember(Name = "table_id")]
		public int TemplateId { get; set; }

		[DataMember(Name = "name")]
		public string Name { get; set; }

		[DataMember(Name = "fields")]
		public AxisList Fields { get; set; } = new AxisList();

		public AddinInterfaces.Models.ForecastModule.ForecastModuleSchema ForecastModuleSchema { get; set; }


		/// <summary>
		/// A field with a null name gives an empty entry between commas.
		/// </summary>
		public string FieldsList => string.Join(",", Fields.Select(a => a.Name?.HtmlDecode()));

		public void DoDecode()
		{
			Name = Name.HtmlDecode();
		}

		public DynamicRangeData Data;

		public string WorksheetName { get; set; }
		public string Address => ListRange?.Address;
		public string ObjectType => "Dynamic Range";

		/// <summary>
		/// Like Address, this checks ListRange for null.
		/// </summary>
		public string Description => $"{ObjectType} \"{Name}\" id({Id}) in worksheet {ListRange?.Range.TryGetParentSheetName()}";
		public RepairAction Action => RepairAction.Clone;

		public int RecoveredId { get; set; } = -1;

		public void Select()
		{
			ListRange?.Select();
		}
	}

	[DataContract]
	public class DynamicRangesData : List<DynamicRangeData>
	{
		public DynamicRangesData()
		{
		}
	}

	[DataContract]
	public class DynamicRangeDataV2 : IBaseModelData
	{
		[DataMember(Name = "id")]
		public int Id { get; set; }

		[DataMember(Name = "unique_values")]
		public DataRowsList Data { get; set; }
	}

	public class DynamicRangeData : DataRowsList, IBaseModelData
	{
		public int Id;
	}
}
