/*
 * Describes one filter by type, name, exclusion flag, fields and values, and gives it value
 * equality so payloads can be compared or used as hash keys. Equals compares Type and Name
 * ignoring case and IsExcluded exactly. It then requires the same number of fields and of values,
 * and requires each item on this side to have an equal item on the other, so list order does not
 * matter. GetHashCode mixes the same pieces, using case-insensitive comparers that match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Talvezo.DotNet.Models.Filters
{
    [DataContract]
    public class FilterPayload
    {
        [DataMember(Name = "fields")]
        public List<FieldPayload> Fields { get; set; } = new List<FieldPayload>();

        [DataMember(Name = "values")]
        public List<object> Values { get; set; } = new List<object>();

        [DataMember(Name = "is_excluded")]
        public bool IsExcluded { get; set; }

        [DataMember(Name = "type")]
        public string Type { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        public override bool Equals(object obj)
        {
            return obj != null && obj is FilterPayload v && Equals(v);
        }

        public bool Equals(FilterPayload other)
        {
            if (other == null)
            {
                return false;
            }

            // These scalar checks come first, so the list scans below run only when they all
            // match.
            if (!string.Equals(Type, other.Type, StringComparison.OrdinalIgnoreCase) ||
                !string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) ||
                IsExcluded != other.IsExcluded)
            {
                return false;
            }

            if (Fields.Count != other.Fields.Count)
            {
                return false;
            }

            // Items match through static object.Equals, so fields use FieldPayload's own Equals.
            // For example, [A, B] and [B, A] are equal: both counts are 2, and each item finds a
            // match.
            if (!Fields.All(field => other.Fields.Any(otherValue => Equals(field, otherValue))))
            {
                return false;
            }

            if (Values.Count != other.Values.Count)
            {
                return false;
            }

            return Values.All(value => other.Values.Any(otherValue => Equals(value, otherValue)));
        }

        public override int GetHashCode()
        {
            var hash = new HashCode();
            hash.Add(Type, StringComparer.OrdinalIgnoreCase);
            hash.Add(Name, StringComparer.OrdinalIgnoreCase);
            hash.Add(IsExcluded);

            // Distinct fields and values are summed so their hash depends neither on list order nor
            // on repeats, matching Equals.
            var fieldsHash = 0;
            foreach (var field in Fields.Distinct())
            {
                fieldsHash = unchecked(fieldsHash + (field?.GetHashCode() ?? 0));
            }

            hash.Add(fieldsHash);

            var valuesHash = 0;
            foreach (var value in Values.Distinct())
            {
                valuesHash = unchecked(valuesHash + (value?.GetHashCode() ?? 0));
            }

            hash.Add(valuesHash);

            return hash.ToHashCode();
        }
    }
}
