/*
 * Carries a report with its edit commands, row and column styles, column groups, theme, global
 * filters and functions. DoDecode fills in a missing id and then HTML-decodes the text of the
 * commands, their cells and the theme's cell styles. Each ReportCommand and each cell style
 * decodes its own content.
 */
namespace Talvezo.DotNet.Models.ReportBuilder;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Talvezo.DotNet.Models.Filters;
using Talvezo.DotNet.Models.Grouping;
using Talvezo.DotNet.Models.Styles;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Interface;

[DataContract]
public class ReportAndCommands : IHtmlDecode
{
    [DataMember(Name = "report-id")]
    public int ReportId { get; set; }

    [DataMember(Name = "id")]
    public int Id { get; set; }

    [DataMember(Name = "commands")]
    public List<ReportCommand> Commands { get; set; } = new List<ReportCommand>();

    [DataMember(Name = "row-styles")]
    public List<RowStyle> RowStyles { get; set; }

    [DataMember(Name = "column-styles")]
    public List<ColumnStyle> ColumnStyles { get; set; }

    [DataMember(Name = "column-groups")]
    public List<GroupObjectsWithIds> ColumnGroups { get; set; }

    [DataMember(Name = "theme")]
    public ReportBuilderThemeData Theme { get; set; } = new ReportBuilderThemeData();

    [DataMember(Name = "global_filters")]
    public GeneralFilters GlobalFilters { get; set; } = new GeneralFilters();

    [DataMember(Name = "functions")]
    public List<ReportBuilderFunctionData> Functions { get; set; } = new List<ReportBuilderFunctionData>();

    [DataMember(Name = "user_cells_data")]
    public ReportUsersCellsData UserCellsCellData { get; set; }

    [DataMember(Name = "design_option")]
    public string DesignOption { get; set; }

    [DataMember(Name = "cycle_name")]
    public string CycleName { get; set; }

    [DataMember(Name = "cycle_year")]
    public int? CycleYear { get; set; }

    /// <summary>
    /// Has no DataMember, so neither serializer reads or writes it; it stays "report" unless code
    /// sets it.
    /// </summary>
    public string ReportKind { get; set; } = "report";

    public void DoDecode()
    {
        // An Id of 0 or less takes ReportId, e.g. Id 0 and ReportId 42 gives 42; a positive Id is
        // kept even if ReportId differs.
        if (Id <= 0)
        {
            Id = ReportId;
        }

        // Each command decodes its type, object and cells.
        Commands.ForEach(c => c.DoDecode());

        // Stops here when there is no theme or it has no cell styles, so only the commands are
        // decoded.
        if (Theme?.CellStyles == null) return;
        foreach (var style in Theme.CellStyles.Values)
        {
            style.DoDecode();
        }
    }
}

[DataContract]
public class ReportBuilderThemeData
{
    [DataMember(Name = "id")]
    public int? Id { get; set; }

    [DataMember(Name = "name")]
    public int? Name { get; set; }

    [DataMember(Name = "description")]
    public int? Description { get; set; }

    /// <summary>
    /// ReportAndCommands.DoDecode decodes these styles; when the dictionary is null, they are
    /// skipped.
    /// </summary>
    [DataMember(Name = "cell_styles")]
    public DictionaryBaseStringNoCaseRef<ReportBuilderCellStyleData> CellStyles { get; set; }

    [DataMember(Name = "icon_set_conditional_formatting")]
    public DictionaryBaseStringNoCaseRef<ReportBuilderIconSetConditionalFormattingData> IconSetConditionalFormatting { get; set; }

    [DataMember(Name = "apply_as_custom")]
    public bool ApplyAsCustom { get; set; }
}

[DataContract]
public class ReportCommand : IHtmlDecode
{
    [DataMember(Name = "type")]
    public string Type { get; set; }

    [DataMember(Name = "object")]
    public string Object { get; set; }

    [DataMember(Name = "current-ref-id")]
    public string CurrentRefId { get; set; }

    [DataMember(Name = "new-ref-id")]
    public string NewRefId { get; set; }

    [DataMember(Name = "move-to-ref-id")]
    public string MoveToRefId { get; set; }

    [DataMember(Name = "num-of-objects")]
    public int NumOfObjects { get; set; }

    [DataMember(Name = "cells")]
    public List<ReportBuilderCellData> Cells { get; set; } = new List<ReportBuilderCellData>();

    [DataMember(Name = "cell_styles")]
    public List<string> CellStyles { get; set; } = new List<string>();

    /// <summary>
    /// Only Type, Object and the cells are decoded; the ref ids and the CellStyles names stay as
    /// received. A null Cells list and null cells are skipped.
    /// </summary>
    public void DoDecode()
    {
        Type = Type?.HtmlDecode();
        Object = Object?.HtmlDecode();
        Cells?.ForEach(c => c?.DoDecode());
    }
}

[DataContract]
public class ReportBuilderReferenceField
{
    /// <summary>
    /// Takes two arguments in order, e.g. string.Format(CellValueFormat, "Region", "East") gives
    /// "Region was set to: East".
    /// </summary>
    public const string CellValueFormat = "{0} was set to: {1}";

    [DataMember(Name = "style")]
    public string StyleId { get; set; }

    /// <summary>
    /// The content of the field, to write and as a reference for the cells containing function with filters
    /// </summary>
    [DataMember(Name = "field")]
    public string Field { get; set; }

    [DataMember(Name = "value")]
    public string Value { get; set; }
}
