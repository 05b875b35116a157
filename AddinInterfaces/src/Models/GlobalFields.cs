/*
 * Lists global fields and extracts their ids. Both lists skip entries without a template id, so
 * AllTemplateIds and AllFieldIds stay aligned index by index, and DoDecode has nothing to decode.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SyncInterfaces.Interfaces;

namespace AddinInterfaces.Models;

[DataContract]
public class GlobalField : ISafeJsonValues
{
    [DataMember(Name = "id")] public int Id { get; set; }
    [DataMember(Name = "template_id")] public int? TemplateId { get; set; }

    public void DoDecode() { }
}

[DataContract]
public class GlobalFieldList : List<GlobalField>
{
    public List<int> AllTemplateIds =>
        Count == 0 ? new List<int>() : this.Where(a => a.TemplateId.HasValue).Select(a => a.TemplateId.Value).ToList();

    public List<int> AllFieldIds =>
        Count == 0 ? new List<int>() : this.Where(a => a.TemplateId.HasValue).Select(a => a.Id).ToList();
}
