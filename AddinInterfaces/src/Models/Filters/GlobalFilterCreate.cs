using System.Collections.Generic;
using System.Runtime.Serialization;

namespace AddinInterfaces.Models.Filters;

[DataContract]
public class GlobalFilterCreateRequest
{
    [DataMember(Name = "name")] public string Name { get; set; }

    [DataMember(Name = "type")] public string Type { get; set; }

    [DataMember(Name = "values")] public List<string> Values { get; set; }

    [DataMember(Name = "inject_only")] public bool InjectOnly { get; set; }

    [DataMember(Name = "is_excluded")] public bool IsExcluded { get; set; }

    /// <summary>
    /// Fields starts as an empty list, so callers can add to it directly, and an unset list is sent
    /// as an empty array, not null.
    /// </summary>
    [DataMember(Name = "fields")] public List<GlobalFilterFieldRef> Fields { get; set; } = new();
}

[DataContract]
public class GlobalFilterFieldRef
{
    [DataMember(Name = "id")] public int Id { get; set; }
}

public class GlobalFilterCreateResult
{
    public CreatedGlobalFilter Filter { get; set; }

    public int? HttpStatus { get; set; }

    /// <summary>
    /// Both 403 and 405 count as forbidden. A missing status counts as not forbidden.
    /// </summary>
    public bool Forbidden => HttpStatus is 403 or 405;
}

[DataContract]
public class CreatedGlobalFilter
{
    [DataMember(Name = "id")] public int Id { get; set; }

    [DataMember(Name = "name")] public string Name { get; set; }
}
