/*
 * A filter that reports IsGlobal as true, built either from an axis or from stored values, with
 * its id kept in id and reported through Id. Named ranges use global prefixes followed by the id,
 * and the static helpers recognise and parse those names. Only the stored-values constructor sets
 * IsNewListOnly, which FilterValues.ListOnly reads.
 */
using System.Runtime.Serialization;
using static Talvezo.DotNet.Models.Filters.FilterStorage;

namespace AddinInterfaces.Models.Filters
{
    [DataContract]
    public class GlobalFilter : FilterBase
    {
        public GlobalFilter()
        {
        }

        public GlobalFilter(Axis a)
        {
            // Both constructors copy the same id into id and __Field.
            id = a.Id;
            __Field = a.Id;
            Name = a.Name;
            Type = a.Type;
        }

        public GlobalFilter(FiltersStorageValues storageValues)
        {
            id = storageValues.Id;
            __Field = storageValues.Id;
            Name = storageValues.Name;
            Type = storageValues.Type;
            IsNewListOnly = storageValues.ListOnly;

        }

        /// <summary>
        /// For id 7 the value, name and control ranges are dr_global_filter_7,
        /// dr_global_name_filter_7 and dr_global_filter_control_7.
        /// </summary>
        public static string FILTER_GLOBAL_NAME_RANGE_TEMPLATE = "dr_global_filter_";
        public static string FILTER_GLOBAL_NAME_NAME_RANGE_TEMPLATE = "dr_global_name_filter_";
        public static string FILTER_GLOBAL_CONTROL_NAMED_RANGE_TEMPLATE = "dr_global_filter_control_";

        [DataMember(Name = "id")]
        public int id { get; set; }

        public static FilterBaseInfo GetFilterBaseInfoFromNameRange(string name)
        {
            return FilterBase.GetFilterBaseInfoFromNameRange(name, FILTER_GLOBAL_CONTROL_NAMED_RANGE_TEMPLATE);
        }

        public static bool IsGlobalFilterControlRange(string name)
        {
            return name.StartsWith(FILTER_GLOBAL_CONTROL_NAMED_RANGE_TEMPLATE);
        }

        public static bool IsGlobalFilterNameRange(string name)
        {
            // The value prefix is also the start of the control prefix, so control range names
            // pass this test as well.
            return name.StartsWith(FILTER_GLOBAL_NAME_RANGE_TEMPLATE) || name.StartsWith(FILTER_GLOBAL_NAME_NAME_RANGE_TEMPLATE);
        }

        public static string GenerateGlobalFilterControlNamedRange(int globalFilterId)
        {
            return string.Format("{0}{1}", FILTER_GLOBAL_CONTROL_NAMED_RANGE_TEMPLATE, globalFilterId);
        }

        public static string GenerateValueNamedRange(int globalFilterId)
        {
            return string.Format("{0}{1}", FILTER_GLOBAL_NAME_RANGE_TEMPLATE, globalFilterId);
        }

        public static string GenerateNameNamedRange(int globalFilterId)
        {
            return string.Format("{0}{1}", FILTER_GLOBAL_NAME_NAME_RANGE_TEMPLATE, globalFilterId);
        }

        public override string ControlledNamedRange => GenerateGlobalFilterControlNamedRange(Id);

        public override bool IsGlobal { get { return true; } }

        public override int Id { get { return id; } }

        public override string TypeName => "Global " + FilterOrList;
        public override void DoDecode()
        {
            // Decodes the base data before each field; a null Fields list is skipped.
            base.DoDecode();

            Fields?.ForEach(f => f.DoDecode());
        }

        public override string NameNamedRange => GenerateNameNamedRange(Id);

        public override string ValueNamedRange => GenerateValueNamedRange(Id);

        /// <summary>
        /// Uses the numeric id as the key, where function filters use their widget key.
        /// </summary>
        public override string KeyForFilterFunction => Id.ToString();

        public override string KeyForRibbon => $"{TableId}_{Id}";
    }
}
