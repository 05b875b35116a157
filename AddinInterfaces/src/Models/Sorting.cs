/*
 * Holds a sort type string and an optional custom value order, mapped to an enum and trimmed to
 * fields that exist.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;
using SyncInterfaces.Interfaces;

namespace AddinInterfaces.Models;

[DataContract]
public class Sorting : ISafeJsonValues
{
    public enum SortingType
    {
        smallestToLargest,
        // alphabetical: the name another version of the add-in uses for the ascending order.
        // Declared where Enum.ToString's binary search lands on smallestToLargest.
        alphabetical = smallestToLargest,
        largestToSmallest,
        dateString,
        custom
    }

    /// <summary>
    /// Matching ignores case and uses "DateString" and "CustomOrder" rather than the enum names.
    /// Null, empty or unknown strings fall back to ascending.
    /// </summary>
    public SortingType SortType =>
        Type.IsNullOrEmpty() ? SortingType.smallestToLargest :
        Type.CmpNoCase("largestToSmallest") ? SortingType.largestToSmallest :
        Type.CmpNoCase("DateString") ? SortingType.dateString :
        Type.CmpNoCase("CustomOrder") ? SortingType.custom :
        SortingType.smallestToLargest;

    [DataMember(Name = "type")] public string Type { get; set; }
    [DataMember(Name = "values")] public List<string> Values { get; set; }

    public void DoDecode() =>
        Values = Values?.Select(s => s.HtmlDecode()).ToList();

    /// <summary>
    /// Intersect keeps only values present in fields, drops repeated values and keeps the order of
    /// Values. Null or empty lists stay as they are.
    /// </summary>
    public void FilterNonExisting(List<string> fields)
    {
        if (!Values.IsNullOrEmpty())
        {
            Values = Values.Intersect(fields).ToList();
        }
    }
}
