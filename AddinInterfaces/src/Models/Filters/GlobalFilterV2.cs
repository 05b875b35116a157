using static Talvezo.DotNet.Models.Filters.FilterStorage;
using Talvezo.DotNet.Utils.Extensions;
using Newtonsoft.Json;
using System.Runtime.Serialization;
using Talvezo.DotNet.Models.Filters;

namespace AddinInterfaces.Models.Filters;

[DataContract]
public class GlobalFilterV2 : FilterBase
{
    public static string FILTER_GLOBAL_NAME_RANGE_TEMPLATE = "dr_global_v2_filter_";
    public static string FILTER_GLOBAL_NAME_NAME_RANGE_TEMPLATE = "dr_global_v2__name_filter_";

    [DataMember(Name = "id")] public int id { get; set; }
    
    public static string GenerateValueNamedRange(int globalFilterId)
    {
        return  string.Format("{0}{1}", FILTER_GLOBAL_NAME_RANGE_TEMPLATE, globalFilterId);
    }
    
    public static string GenerateNameNamedRange(int globalFilterId)
    {
        return  string.Format("{0}{1}", FILTER_GLOBAL_NAME_NAME_RANGE_TEMPLATE, globalFilterId);
    }

    public override bool IsGlobal => true;
    public override int Id => id;

    public override void DoDecode()
    {
        base.DoDecode();
        Fields?.ForEach(f => f.DoDecode());
    }

    public override string ControlledNamedRange => GlobalFilter.GenerateGlobalFilterControlNamedRange(Id);
    public override string NameNamedRange => GenerateNameNamedRange(Id);
    public override string ValueNamedRange => GenerateValueNamedRange(Id);
    public override string KeyForFilterFunction => Id.ToString();
    public override string TypeName => "Global Filter V2";
    public override string KeyForRibbon => $"{Id}_{Id}";
}
