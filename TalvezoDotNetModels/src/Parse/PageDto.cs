/*
 * Describes a cell region of a named sheet, an error tied to such a region, and the fixed error
 * texts.
 */
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models.Parse;

[DataContract]
public class PageDto
{
    [DataMember(Name = "sheet_name")]
    public string SheetName { get; set; }

    [DataMember(Name = "row_from")]
    public int RowFrom { get; set; }

    [DataMember(Name = "row_to")]
    public int? RowTo { get; set; }

    [DataMember(Name = "col_from")]
    public int ColFrom { get; set; }

    [DataMember(Name = "col_to")]
    public int? ColTo { get; set; }

    /// <summary>
    /// A null RowTo or ColTo prints as nothing, e.g. "sheet_name=A, row_from=1, row_to=, col_from=2
    /// col_to=4" when RowTo is unset.
    /// </summary>
    public override string ToString()
    {
        return $"sheet_name={this.SheetName}, row_from={this.RowFrom}, row_to={this.RowTo}, col_from={this.ColFrom} col_to={this.ColTo}";
    }
}

[DataContract]
public class PageErrorData
{
    /// <summary>
    /// Starts as an empty PageDto, so Page is not null on a new instance.
    /// </summary>
    [DataMember(Name = "page")]
    public PageDto Page { get; set; } = new PageDto();

    [DataMember(Name = "error")]
    public string Error { get; set; }
}

public static class PageErrors
{
    public static readonly string WorksheetNotFound = "Worksheet does not exist";

    public static readonly string ColumnsInputInvalid = "Columns input is invalid";

    public static readonly string RowsInputInvalid = "Rows input is invalid";
}
