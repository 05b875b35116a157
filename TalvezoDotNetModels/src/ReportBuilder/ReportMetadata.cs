/*
 * Holds metadata for each report, a list of it with lookups by id, and the row and column offsets
 * of user cells. Report equality compares the ids, name, template, dynamic flag, ordered row and
 * column ids, and the design and cycle fields. The hash uses a subset of these, so equal instances
 * still hash alike. CloneWithNewId copies the layout under a new id.
 */
namespace Talvezo.DotNet.Models.ReportBuilder;

using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;

[DataContract]
public class ReportsMetadata : List<ReportMetadata>
{/// <summary>Returns a list with all report id values.</summary>
    /// <summary>
    /// Skips ids of 0 or less and keeps order and duplicates, e.g. ids [3, 0, 5, 3] give [3, 5, 3].
    /// A new list is built on each read.
    /// </summary>
    public List<int> AllIds => this.Where(b => b.Id > 0).Select(a => a.Id).ToList();

    /// <summary>
    /// Returns the first match or null; looking up 0 can return an entry that AllIds leaves out.
    /// </summary>
    public ReportMetadata GetById(int id) => this.FirstOrDefault(a => a.Id == id);
}

[DataContract]
public class ReportMetadata
{
    [DataMember(Name = "id")]
    public int Id { get; set; }

    [DataMember(Name = "name")]
    public string Name { get; set; }

    [DataMember(Name = "template_id")]
    public int TemplateId { get; set; }

    [DataMember(Name = "row-ids")]
    public List<string> RowIds { get; set; } = new List<string>();

    [DataMember(Name = "column-ids")]
    public List<string> ColumnIds { get; set; } = new List<string>();

    [DataMember(Name = "is_dynamic")]
    public bool IsDynamic { get; set; } = true;

    [DataMember(Name = "user_cells_data")]
    public ReportUsersCellsData UserCellsCellData { get; set; }

    [DataMember(Name = "cell_styles")]
    public DictionaryBaseStringNoCaseRef<ReportBuilderCellStyleData> CellStyles { get; set; }

    [DataMember(Name = "design_option")]
    public string DesignOption { get; set; }

    [DataMember(Name = "cycle_name")]
    public string CycleName { get; set; }

    [DataMember(Name = "cycle_year")]
    public int? CycleYear { get; set; }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        var p = obj as ReportMetadata;

        return p != null && this.Equals(p);
    }

    /// <summary>
    /// RowIds and ColumnIds are copied into new lists, so editing the clone's lists leaves the
    /// source unchanged, but both instances share the same UserCellsCellData object. CellStyles,
    /// DesignOption, CycleName and CycleYear are not copied and keep their defaults, so under
    /// Equals the clone can differ from its source in more than Id.
    /// </summary>
    public ReportMetadata CloneWithNewId(int newId, string newName = null)
    {
        return new ReportMetadata
        {
            ColumnIds = ColumnIds.ToList(),
            RowIds = RowIds.ToList(),
            TemplateId = TemplateId,
            IsDynamic = IsDynamic,
            Name = newName ?? Name,
            Id = newId,
            UserCellsCellData = UserCellsCellData,
        };
    }

    public bool Equals(ReportMetadata other)
    {
        if (other == null)
        {
            return false;
        }

        // Row and column ids are compared in order, so the same ids in another order count as
        // different; UserCellsCellData and CellStyles are not compared.
        if (this.Id == other.Id
            && this.Name == other.Name
            && this.TemplateId == other.TemplateId
            && this.IsDynamic == other.IsDynamic
            && this.RowIds.SequenceEqual(other.RowIds)
            && this.ColumnIds.SequenceEqual(other.ColumnIds)
            && this.DesignOption == other.DesignOption
            && this.CycleName == other.CycleName
            && this.CycleYear == other.CycleYear)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Hash is built from the id, name, template and dynamic flag, which Equals compares exactly,
    /// so two instances that are Equals hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return System.HashCode.Combine(Id, Name, TemplateId, IsDynamic);
    }
}

[DataContract]
public class ReportOffsetAddressModel
{
    [DataMember(Name = "row_offset")]
    public int RowOffset { get; set; }

    [DataMember(Name = "col_offset")]
    public int ColumnOffset { get; set; }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        var p = obj as ReportOffsetAddressModel;

        return p != null && Equals(p);
    }

    /// <summary>
    /// Equal only when both the row offset and the column offset match.
    /// </summary>
    public bool Equals(ReportOffsetAddressModel other)
    {
        if (other == null) return false;
        return this.RowOffset == other.RowOffset && this.ColumnOffset == other.ColumnOffset;
    }

    public override int GetHashCode()
    {
        return System.HashCode.Combine(RowOffset, ColumnOffset);
    }

    public override string ToString() => $"row_offset = {this.RowOffset}, col_offset = {this.ColumnOffset}";
}

[DataContract]
public class ReportUsersCellsData
{
    /// <summary>
    /// A public field rather than a property; DataMember also applies to fields, so it is still
    /// serialized.
    /// </summary>
    [DataMember(Name = "user_cells_addresses")]
    public List<ReportOffsetAddressModel> UserCellsAddresses = new List<ReportOffsetAddressModel>();
}
