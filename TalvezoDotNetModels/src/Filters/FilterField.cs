/*
 * Describes the fields a filter can refer to, with two kinds of sameness. FilterField.Equals
 * matches name, id and template id, while EquivalentTo matches only positive ids and template ids
 * and ignores the name. FilterFields compares whole lists after sorting them by lower-cased name,
 * so list order does not matter. FilterNamedRanges turns a numeric id into a prefixed name for
 * each kind of filter or control.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Interface;

namespace Talvezo.DotNet.Models.Filters
{
    /// <summary>
    /// Fields for filtering.
    /// </summary>
    [DataContract]
    public class FilterField : ICollectionIdentify
    {
        [DataMember(Name = "template_id")]
        public int TemplateId { get; set; }

        [DataMember(Name = "id")]
        public int Id { get;set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            var p = obj as FilterField;

            return p != null && Equals(p);
        }

        /// <summary>
        /// Name is compared through CmpNoCase, so how case and a null Name are handled comes from
        /// that extension; id and template id must match exactly.
        /// </summary>
        public bool Equals(FilterField other)
        {
            if (other == null) return false;
            return Name.CmpNoCase(other.Name)
                && Id == other.Id
                && TemplateId == other.TemplateId;
        }

        /// <summary>
        /// Both ids must be positive, so a field with an id or template id of 0 is never equivalent
        /// to anything, not even to itself. For example, (Id 4, TemplateId 9) matches another (4,
        /// 9) whatever the names, but (4, 0) matches nothing.
        /// </summary>
        public bool EquivalentTo(FilterField other)
        {
            if (other == null) return false;
            return Id == other.Id && Id > 0
                && TemplateId == other.TemplateId && TemplateId > 0;
        }

        /// <summary>
        /// Name is hashed with the invariant culture ignoring case, so "Sales" and "SALES" give the
        /// same part, and a null Name adds 0.
        /// </summary>
        public override int GetHashCode()
        {
            return System.HashCode.Combine(Name == null ? 0 : System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(Name), Id, TemplateId);
        }
    }

    public class FilterFields : ListBaseRef<FilterField>
    {
        public FilterFields() { }

        public FilterFields(IEnumerable<FilterField> fields)
            : base(fields)
        {
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            var p = obj as FilterFields;
            return !(p is null) && Equals(p);
        }

        /// <summary>
        /// Both lists are sorted by lower-cased name, with null names first, and then compared pair
        /// by pair with FilterField.Equals. The sort is stable, so fields that share a name keep
        /// their list order: [(a,1),(a,2)] and [(a,2),(a,1)] compare unequal.
        /// </summary>
        public bool Equals(FilterFields other)
        {
            if (other is null) return false;
            return this.OrderBy(t => t.Name?.ToLower()).SequenceEqual(other.OrderBy(t => t.Name?.ToLower()));
        }

        public override int GetHashCode()
        {
            // Summed, so list order does not change the hash, as it does not change Equals.
            return this.Aggregate(0, (hash, field) => unchecked(hash + (field?.GetHashCode() ?? 0)));
        }
    }

    public static class FilterKeys
    {
        public static string Global = "global";
    }

    /// <summary>
    /// Each FORMAT is built from its PREFIX once, in textual order, when the type is initialized.
    /// Because the fields are not readonly, reassigning a prefix later leaves its format and the
    /// Build methods unchanged.
    /// </summary>
    public static class FilterNamedRanges
    {
        public static string TABLE_FILTER_CONTROL_PREFIX = "dr_table_filter_control_";
        public static string TABLE_FILTER_CONTROL_FORMAT = TABLE_FILTER_CONTROL_PREFIX + "{0}";

        public static string GLOBAL_FILTER_CONTROL_PREFIX = "dr_global_filter_control_";
        public static string GLOBAL_FILTER_CONTROL_FORMAT = GLOBAL_FILTER_CONTROL_PREFIX + "{0}";

        public static string GLOBAL_FILTER_PREFIX = "dr_global_filter_";
        public static string GLOBAL_FILTER_FORMAT = GLOBAL_FILTER_PREFIX + "{0}";
        public static string GLOBAL_FILTER_NAME_PREFIX = "dr_global_name_filter_";
        public static string GLOBAL_FILTER_NAME_FORMAT = GLOBAL_FILTER_NAME_PREFIX + "{0}";

        public static string TABLE_FILTER_PREFIX = "dr_table_filter_";
        public static string TABLE_FILTER_FORMAT = TABLE_FILTER_PREFIX + "{0}";
        public static string TABLE_FILTER_NAME_PREFIX = "dr_table_name_filter_";
        public static string TABLE_FILTER_NAME_FORMAT = TABLE_FILTER_NAME_PREFIX + "{0}";

        public static string FUNCTION_FILTER_PREFIX = "dr_function_filter_";
        public static string FUNCTION_FILTER_FORMAT = FUNCTION_FILTER_PREFIX + "{0}";

        public static string FUNCTION_FILTER_NAME_PREFIX = "dr_function_filter_";
        public static string FUNCTION_FILTER_NAME_FORMAT = FUNCTION_FILTER_NAME_PREFIX + "{0}";

        /// <summary>
        /// Each Build method puts the id into its format, e.g. BuildTableFilter(7) gives
        /// "dr_table_filter_7".
        /// </summary>
        public static string BuildFunctionFilterName(int id) => string.Format(FUNCTION_FILTER_NAME_FORMAT, id);

        public static string BuildTableFilterName(int id) => string.Format(TABLE_FILTER_NAME_FORMAT, id);

        public static string BuildGlobalFilterName(int id) => string.Format(GLOBAL_FILTER_NAME_FORMAT, id);

        public static string BuildFunctionFilter(int id) => string.Format(FUNCTION_FILTER_FORMAT, id);

        public static string BuildTableFilter(int id) => string.Format(TABLE_FILTER_FORMAT, id);

        public static string BuildGlobalFilter(int id) => string.Format(GLOBAL_FILTER_FORMAT, id);

        public static string BuildTableFilterControl(int id) => string.Format(TABLE_FILTER_CONTROL_FORMAT, id);

        public static string BuildGlobalFilterControl(int id) => string.Format(GLOBAL_FILTER_CONTROL_FORMAT, id);
    }

    [DataContract]
    public class FieldPayload
    {
        [DataMember(Name = "template_id")]
        public int? TemplateId { get; set; }

        [DataMember(Name = "id")]
        public int Id { get; set; }

        public override bool Equals(object obj) => obj != null && Equals(obj as FieldPayload);

        /// <summary>
        /// TemplateId is compared with lifted equality: two nulls match, while null and any number,
        /// 0 included, do not.
        /// </summary>
        public bool Equals(FieldPayload other) => other != null && Id == other.Id && TemplateId == other.TemplateId;

        public override int GetHashCode() => System.HashCode.Combine(Id, TemplateId);
    }
}
