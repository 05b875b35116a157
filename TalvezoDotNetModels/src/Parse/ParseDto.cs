/*
 * Requests to parse listed pages or to read the header row values of listed sheets, both built on
 * RequestDto, and a response that maps each string key to a list of strings.
 */
namespace Talvezo.DotNet.Models.Parse;

using System.Collections.Generic;
using System.Runtime.Serialization;

[DataContract]
public class ParseDto : RequestDto
{
    [DataMember(Name = "pages")]
    public List<PageDto> Pages { get; set; } = new List<PageDto>();
}

[DataContract]
public class ParseHeaderRowValuesDto : RequestDto
{
    [DataMember(Name = "sheet_names")]
    public List<string> SheetNames { get; set; } = new List<string>();
}

[DataContract]
public class ParseHeaderRowValuesResponse : Dictionary<string, List<string>>
{
}
