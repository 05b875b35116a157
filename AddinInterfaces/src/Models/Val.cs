/*
 * Describes a value column of a widget: its id, field, display name, declared type and aggregator,
 * with the reported Type derived from the aggregator.
 */
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Models;
using Newtonsoft.Json;
using SyncInterfaces.Interfaces;

namespace AddinInterfaces.Models;

[DataContract]
public class Val : ISafeJsonValues
{
    public Val() { }
    public Val(int id, string name, string dataType)
    {
        Id = id;
        Name = name;
        Field = name;
        __Type = dataType;
    }

    /// <summary>
    /// A positive Id wins; otherwise Field is parsed, so Id 0 with Field "42" gives 42 and a
    /// non-numeric field gives 0.
    /// </summary>
    public int UniqueId =>
        Id > 0 ? Id : Field.ToIntOrZero();

    [DataMember(Name = "id")] public int Id { get; set; }
    [DataMember(Name = "field")] public string Field { get; set; }
    [DataMember(Name = "name")] public string Name { get; set; }
    [DataMember(Name = "type")] public string __Type { get; set; }
    [DataMember(Name = "aggregator")] public string Aggregator { get; set; }

    /// <summary>
    /// Comparisons are case-sensitive. COUNT_UNIQUE reports integer, any other non-blank aggregator
    /// except UNIQUE_VALUES reports float, and otherwise the declared type is kept.
    /// </summary>
    public string Type =>
        Aggregator == "COUNT_UNIQUE" ? Types.INTEGER_TYPE :
        !Aggregator.IsNullOrWhiteSpace() && Aggregator != "UNIQUE_VALUES" ? Types.FLOAT_TYPE :
        __Type;

    [DataMember(Name = "parent_id")] public int ParentId { get; set; }

    public void DoDecode()
    {
        Field = Field.HtmlDecode();
        Name = Name.HtmlDecode();
        Aggregator = Aggregator.HtmlDecode();
    }
}
