/*
 * Abstract base for every filter kind: it holds the serialized filter state and derives display,
 * caching and comparison values from it. Subclasses provide the identity and naming members (Id,
 * IsGlobal, the named-range and key strings). The base uses these to build CacheKey and
 * TypeName-dependent text. DataType and Values are computed lazily from the raw Type string and
 * the raw "values" JSON, and cached in private fields on first read. DisplayName combines an
 * explicit override, an optional resolver and Name.
 */
using System.Runtime.Serialization; 
using System.Text.RegularExpressions;
using AddinInterfaces.Interfaces; 
using Talvezo.DotNet.Models; 
using Talvezo.DotNet.Utils.Extensions;
using Newtonsoft.Json.Linq; 
using System.Collections.Generic; 
using System.Linq; 
using SyncInterfaces.Interfaces;

namespace AddinInterfaces.Models.Filters
{
    [DataContract]
    public abstract class FilterBase : ISafeJsonValues, ICacheable, IFilter, ISchemaSignature
    {
        protected string _displayName;
        public abstract bool IsGlobal { get; }
        public abstract int Id { get; }
        public abstract string NameNamedRange { get; }
        public abstract string ValueNamedRange { get; }
        public abstract string KeyForFilterFunction { get; }
        public abstract string TypeName { get; }
        public abstract string ControlledNamedRange { get; }
        public abstract string KeyForRibbon { get; }
        protected string FilterOrList => IsNewListOnly ? "List" : "Filter";
        private DataType _DataType;
        /// <summary>
        /// Parsed from Type on first read and cached; while the result is DataType.none it is
        /// parsed again on each read.
        /// </summary>
        public DataType DataType
        {
            get
            {
                if (_DataType == DataType.none)
                {
                    _DataType = Types.FromString(Type);
                }

                return _DataType;
            }
        }

        /// <summary>
        /// Takes the field type from the table when a field with this __Field id exists; otherwise
        /// Type is left unchanged.
        /// </summary>
        public void UpdateParams(TemplateTable table)
        {
            var field = table.Fields.GetById(__Field);
            if (field != null)
            {
                Type = field.Type;
            }
        }

        /// <summary>
        /// Objects that do not implement IDisplayNameResolver are ignored, and any resolver already
        /// set is kept.
        /// </summary>
        public void SetDisplayNameResolver(object o)
        {
            if (o is IDisplayNameResolver displayNameResolver)
            {
                DisplayNameResolver = displayNameResolver;
            }
        }
        
        public IDisplayNameResolver DisplayNameResolver { get; set; }
        
        public virtual void UpdateDisplayName(string displayName)
        {
            _displayName = displayName;
        }
        
        /// <summary>
        /// Precedence: a non-blank value from UpdateDisplayName, then the resolver's non-blank
        /// DisplayName, then Name.
        /// </summary>
        public virtual string DisplayName => (string.IsNullOrWhiteSpace(_displayName) 
            ? (DisplayNameResolver == null || string.IsNullOrWhiteSpace(DisplayNameResolver?.DisplayName) 
                ? Name 
                : DisplayNameResolver.DisplayName) 
            : _displayName);

        public virtual int TableId { get; set; }
        
        [DataMember(Name = "inject_only")]
        public virtual bool IsNewListOnly { get; set; }

        /// <summary>
        /// Returns null when Fields is null or empty. Otherwise it returns the distinct template
        /// ids, skipping fields without one.
        /// </summary>
        public List<int> GetUniqueTemplateIds()
        {
            if (Fields.IsNullOrEmpty())
            {
                return null;
            }

            return Fields.Where(b => b.TemplateId.HasValue)
                .Select(a => a.TemplateId.Value)
                .Distinct()
                .ToList();
        }
        
        [DataMember(Name = "field")] public int __Field { get; set; }

        [DataMember(Name = "fields")] public GlobalFieldList Fields { get; set; }

        [DataMember(Name = "name")] public string Name { get; set; }

        [DataMember(Name = "type")] public string Type { get; set; }

        public string DisplayDateFormat { get; set; }

        [DataMember(Name = "show_in_graph")] public bool ShowInGraph { get; set; }

        [DataMember(Name = "values")] public object ValuesUnknownObject { get; set; }

        private List<object> _values;

        /// <summary>
        /// Converted only when the raw value is a JArray and nothing is cached yet; any other raw
        /// value leaves this null.
        /// </summary>
        public List<object> Values
        {
            get
            {
                if (ValuesUnknownObject != null && ValuesUnknownObject is JArray && _values == null)
                {
                    _values = (ValuesUnknownObject as JArray).ToObject<List<object>>();
                }

                return _values;
            }
        }

        [DataMember(Name = "is_excluded")] public bool IsExcluded { get; set; }
        
        [DataMember(Name = "sorting")] public Sorting Sorting { get; set; }
        
        [DataMember(Name = "is_connected_to_datepicker")] public bool? IsConnectedToDatepicker { get; set; }

        public List<string> ValuesAsString =>
            !Values.IsNullOrEmpty() ? Values.Select(s => s.ToString()).ToList() : new List<string>();

        /// <summary>
        /// Example: a global filter with id 4 gives "global_4"; a non-global one gives "filter_4".
        /// </summary>
        public static string GenerateCacheKey(bool global, int id)
        {
            return global 
                ? $"global_{id}" 
                : $"filter_{id}";
        }

        public string CacheKey => GenerateCacheKey(IsGlobal, Id);

        /// <summary>
        /// HTML-decodes Name and, when present, the sorting; overrides call this first and then
        /// decode their own parts.
        /// </summary>
        public virtual void DoDecode()
        {
            Name = Name.HtmlDecode();
            Sorting?.DoDecode();
        }

        /// <summary>
        /// Example: not excluded, field 12, values a and b give "False_12a,b"; there is no
        /// separator between the field id and the values.
        /// </summary>
        public string Signature => $"{IsExcluded}_{__Field}{string.Join(",", ValuesAsString)}";

        /// <summary>
        /// The name must begin with the prefix, matched without regard to case, and must contain
        /// exactly one "_" followed by digits. Example: prefix "gf" and name "gf_15" yield id 15,
        /// returned in the same shape as the global branch of GetFilterBaseInfoFromFormula.
        /// </summary>
        protected static FilterBaseInfo GetFilterBaseInfoFromNameRange(string name, string controlNameRange)
        {
            if (name.IndexNoCase(controlNameRange) != 0)
            {
                return null;
            }

            var matches = Regex.Matches(name, "_([0-9]+)");
            if (matches.Count != 1)
            {
                return null;
            }

            return new FilterBaseInfo(null, matches[0].Groups[1].Value.ToIntOrZero(), true);
        }

        protected FilterBase()
        {
        }
    }
}
