/*
 * Turns widget filter selections and drill-down dimensions into the loosely typed objects sent as
 * server filter payloads. A widget filter is kept only when it has a filter definition, is not
 * list-only, has query values and is not all-selected; kept filters are then wrapped as
 * SrvModelMultiValues. Drill-down values are merged into those models, matched by field id (or by
 * name when the id is not positive), or appended as new single-value models. The V4 path also
 * groups the models by aggregation type into SrvValue buckets. The global-filter methods instead
 * project each filter into a fields, values and flags shape.
 */
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Utils;
using Newtonsoft.Json;
using SyncInterfaces.Interfaces;
using AddinInterfaces.Models.Filters;
using Talvezo.DotNet.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Talvezo.DotNet.WinUtils;
using Talvezo.DotNet.Infra;

namespace AddinInterfaces.Models
{
    public static class ModelExtensions
    {      
        /// <summary>
        /// Despite the base return type, the result is always a SrvModelMultiValues holding the
        /// filter's query values, so HasValue and AddValue work on its values list.
        /// </summary>
        public static SrvModel ToModel(FilterValues filterValues)
        {
            return new SrvModelMultiValues(filterValues);
        }
        public static SrvModelMultiValues ToModelMultiValues(FilterValues filterValues)
        {
            return new SrvModelMultiValues(filterValues);
        }

        /// <summary>
        /// Builds one filter list per DrillDownDimensions entry, in the entry order, each from the
        /// same widget filters through ToServerFilterObject. The result is a List&lt;object&gt;
        /// whose items are the lists that method returns.
        /// </summary>
        public static object ToServerFilterObjects(this List<FilterValues> widgetFilters, List<DrillDownDimensions> drilldownFilter, bool convertDatesToTimeStamp=true)
        {
            List<object> ret = new List<object>();
            drilldownFilter.ForEach(a => ret.Add(widgetFilters.ToServerFilterObject(a, convertDatesToTimeStamp)));
            return ret;
        }

        /// <returns>The serialized object and the list of AggTypes in order of appearance</returns>
        public static (object,List<string>) ToServerFilterObjectsV4(this List<FilterValues> widgetFilters, List<DrillDownDimensions> drilldownFilter, bool convertDatesToTimeStamp = true)
        {
            // The two returned lists are parallel: the collection at index i belongs to the
            // aggregation type at index i, which is an empty string when there are no drill-down
            // filters.
            IReadOnlyCollection<SrvValue> temp = widgetFilters.ToServerFilterObjectV4(drilldownFilter, convertDatesToTimeStamp);
            List<List<SrvModelMultiValues>> re = temp.Select(x => x.Collection).ToList();
            List<string> tempAggTypeArr = temp.Select(x => x.AggType).ToList();
            return (re, tempAggTypeArr);
        }

        /// <summary>
        /// Each distinct AggType among all flattened drill-down dimensions gets its own SrvValue
        /// bucket, created on first appearance and seeded with its own model objects built from the
        /// relevant widget filters. For dimensions (sum, field 5, a), (sum, field 5, b), (avg,
        /// field 5, a) with no widget filter on field 5, the result is a sum bucket whose field-5
        /// model holds [a, b] and an avg bucket holding [a].
        /// </summary>
        public static IReadOnlyCollection<SrvValue> ToServerFilterObjectV4(this List<FilterValues> collection, List<DrillDownDimensions> drillDownFilters, bool convertDatesToTimeStamp = true)
        {
            List<FilterValues> relevantFilters = collection.Where(f => f.Filter != null && !f.ListOnly && f.GetValuesForQuery().Any()  && !f.IsAllSelected).ToList();

            // Without drill-downs the result is a single bucket with an empty aggregation type
            // holding only the widget filters.
            if (drillDownFilters.IsNullOrEmpty())
            {
                return [new(string.Empty,
                    relevantFilters.Select(ToModelMultiValues).ToList())];
            }
            
            List<SrvValue> aggTypeToValues = new List<SrvValue>();
            foreach (DrillDownDimension dimension in drillDownFilters.SelectMany(x => x))
            {
                // Creating the bucket before the lookup below guarantees that the First call in
                // the else branch finds it.
                if (aggTypeToValues.All(x=> x.AggType != dimension.AggType))
                {
                    aggTypeToValues.Add(new(dimension.AggType,
                        relevantFilters.Select(ToModelMultiValues).ToList()));
                }
                
                // A positive Field identifies the target by id; otherwise the dimension's Name is
                // used, so dimensions without a field id are merged by name.
                Func<SrvModelMultiValues, bool> functionForMultiSelect = dimension.Field > 0 ? x => x.field == dimension.Field : x => x.name == dimension.Name;
                
                SrvValue existingMatch = aggTypeToValues.FirstOrDefault(x => x.AggType == dimension.AggType && 
                                                                                x.Collection.Any(functionForMultiSelect));

                // Date dimensions use the display Value when timestamp conversion is turned off;
                // every other case sends SourceValue.
                object dimensionValueToUse =
                    convertDatesToTimeStamp == false && Talvezo.DotNet.Models.Types.IsDate(dimension.Type)
                        ? dimension.Value
                        : dimension.SourceValue;

                if (existingMatch != null)
                {
                    var matchingFilter = existingMatch.Collection.First(functionForMultiSelect);
                    // Duplicates are detected by ToString text, so a value already present, for
                    // example from the widget filter itself, is not added twice.
                    if (!matchingFilter.HasValue(dimensionValueToUse))
                    {
                        matchingFilter.AddValue(dimensionValueToUse);
                    }
                }
                else
                {
                    // No model in this bucket targets the dimension, so a new single-value model
                    // is appended, and later dimensions with the same field and aggregation type
                    // merge into it.
                    aggTypeToValues.First(x => x.AggType == dimension.AggType).Collection.Add(new SrvModelMultiValues(dimension.Field, dimensionValueToUse, dimension.Name));
                }
            }
            return aggTypeToValues;
        }

        /// <summary>
        /// Applies the same filtering as the V4 path but without aggregation buckets. Dimensions of
        /// one drill-down level merge into the widget filter models, and a dimension with no
        /// matching model appends a new one after the widget filters, where later dimensions can
        /// also match it.
        /// </summary>
        public static object ToServerFilterObject(this List<FilterValues> widgetFilters, DrillDownDimensions drilldownFilter, bool convertDatesToTimeStamp = true) 
        { 
            var orderedFilters = widgetFilters.Where(f => f.Filter!=null && !f.ListOnly && f.GetValuesForQuery().Any() && !f.IsAllSelected).Select(ModelExtensions.ToModel).ToList();

            if (!drilldownFilter.IsNullOrEmpty())
            {
                foreach (DrillDownDimension item in drilldownFilter)
                {
                    SrvModel filter = null;
                    if (item.Field > 0)
                        filter = orderedFilters.FirstOrDefault(f => f.field == item.Field);
                    else
                        filter = orderedFilters.FirstOrDefault(f => f.name == item.Name);

                    object dimensionValueToUse = convertDatesToTimeStamp == false && Talvezo.DotNet.Models.Types.IsDate(item.Type) ? item.Value : item.SourceValue;
                    if (filter == null)
                        orderedFilters.Add(new SrvModelMultiValues(item.Field, dimensionValueToUse, item.Name));
                    else
                    {
                        if (!filter.HasValue(dimensionValueToUse))
                        {
                            filter.AddValue(dimensionValueToUse);
                        }

                    }
                }
            }
            return orderedFilters;
        }

        /// <summary>
        /// Shape of one entry produced by ToServerGlobalFilterObject2: the fields a filter targets,
        /// its distinct values, and its exclusion and restriction flags.
        /// </summary>
        public class FilterObject2
        {
            public List<ServerField> fields { get; set; }
            public List<object> values { get; set; }
            public bool is_excluded { get; set; }
            public bool is_restrict_values { get; set; }
        }

        public class ServerField
        {
            public int? template_id { get; set; }
            public int id { get; set; }
        }

        /// <summary>
        /// Groups the filter models that share one aggregation type.
        /// </summary>
        public class SrvValue
        {
            public SrvValue(string aggType, List<SrvModelMultiValues> collection)
            {
                this.AggType = aggType;
                this.Collection = collection;
            }
            public string AggType { get; set; }
            public List<SrvModelMultiValues> Collection { get; set; }
        }

        /// <summary>
        /// A filter model carrying a list of values; the drill-down constructor starts that list
        /// with exactly one value.
        /// </summary>
        public class SrvModelMultiValues : SrvModel
        {
            public SrvModelMultiValues(int field1, object value1, string name1) : base(field1, name1)
            {
                this.values = new List<object>() { value1 };
                this.show_in_graph = false;
            } 
            public SrvModelMultiValues(FilterValues filterValues) : base(filterValues)
            {
                this.values = filterValues.GetValuesForQuery();
            }
            public List<object> values { get; set; }

            public override bool HasValue(object val)
            {
                // Comparison is by ToString text, so the integer 5 and the string "5" count as the
                // same value.
                return values.Any(a => a.ToString() == val.ToString());
            }

            public override void AddValue(object val)
            {
                values.Add(val);
            }
        }

        /// <summary>
        /// Common fields of a server filter model; subclasses decide how values are stored and
        /// matched.
        /// </summary>
        public abstract class SrvModel
        {
            public abstract bool HasValue(object val);
            public abstract void AddValue(object val);
            protected SrvModel(FilterValues filterValues)
            {
                this.field = filterValues.Filter.Id;
                this.name = filterValues.Filter.Name;
                this.show_in_graph = false;
                this.is_excluded = false;
                this.type = filterValues.Filter.Type;
                // function_id falls back to 0 when the filter has no widget.
                this.function_id = filterValues.Widget?.SchemaId ?? 0;
            }
            /// <summary>
            /// Used for drill-down dimensions that have no widget filter, so type stays null and
            /// function_id stays 0.
            /// </summary>
            protected SrvModel(int field1, string name1)
            {
                field = field1;
                name = name1;
                this.show_in_graph = false;
            }
            public int field { get; set; }
            public bool is_excluded { get; set; }
            public string name { get; set; }
            public string type { get; set; }
            public bool show_in_graph { get; set; }
            public int function_id { get; set; }
        }

        /// <summary>
        /// Unlike the other global projections, a filter passes here without needing query values.
        /// Its payload values are the distinct union of the definition's values and the selected
        /// values, so the list may be empty.
        /// </summary>
        public static object ToServerGlobalFilterObject2(this FilterValuesList filtersList)
        {
            List<FilterObject2> ret = new List<FilterObject2>();
            foreach (var filter in filtersList)
            {
                if (filter.Filter != null && !filter.ListOnly && !filter.IsAllSelected)
                {
                    HashSet<object> values = new HashSet<object>(); //distinct
                    
                    if (!filter.Filter.Values.IsNullOrEmpty())
                    {
                        values.AddIfNotExists(filter.Filter.Values);
                    }
                    
                    if (!filter.Values.IsNullOrEmpty())
                    {
                        values.AddIfNotExists(filter.Values);
                    }

                    List<ServerField> ftFields = new List<ServerField>();
                    // Without an explicit field list, the filter itself is the only target field,
                    // keyed by its Id and TableId.
                    if (filter.Filter.Fields == null)
                    {
                        ftFields.Add(new ServerField() {template_id = filter.Filter.TableId, id = filter.Filter.Id});
                    }
                    else
                    {
                        var f = filter.Filter.Fields.Select(x => new ServerField()
                            {id = x.Id, template_id = x.TemplateId});
                        ftFields.AddRange(f);
                    }

                    // The filter's own IsExcluded overrides the definition's flag when it is set;
                    // restricting values defaults to true.
                    var fo2 = new FilterObject2()
                    {
                        fields = ftFields,
                        values = values.ToList() as List<object>,
                        is_excluded = filter.IsExcluded ?? filter.Filter.IsExcluded,
                        is_restrict_values = filter.IsRestrictValues ?? true
                    };
                    ret.Add(fo2);
                }
            }
            return ret;
        }

        /// <summary>
        /// Also includes all-selected filters, which the plain variant drops.
        /// </summary>
        public static object ToServerGlobalFilterObjectIncludeAllFilters(this FilterValuesList filtersList)
        {
            return ServerGlobalFilterObject(filtersList, selectFiltersWithAll: true);
        }
		
        public static object ToServerGlobalFilterObject(this FilterValuesList filtersList)
        {
            return ServerGlobalFilterObject(filtersList);
        }

        private static object ServerGlobalFilterObject(FilterValuesList filtersList, bool selectFiltersWithAll = false)
        {
            // The query is deferred: filters are checked and projected only when the result is
            // enumerated, for example during serialization. Later changes to the list or its
            // filters therefore show up in the payload.
            return filtersList.Where(a => 
                a?.Filter != null && !a.ListOnly && 
                (a.GetValuesForQuery().Any() || a.IsValuesContainsJobject()) && 
                (selectFiltersWithAll || !a.IsAllSelected))
                .Select(g =>
                {
                    List<ServerField> fields;
                    if (g.Filter.Fields != null)
                    {
                        fields = g.Filter.Fields.Select(f => new ServerField()
                        {
                            id = f.Id,
                            template_id = f.TemplateId
                        }).ToList();
                    }
                    else
                    {
                        fields = new List<ServerField>();
                        fields.Add(new ServerField() { id = g.Filter.Id, template_id = g.Filter.TableId });
                    }

                    object values;
                    // Filters whose values contain JSON objects send the object form from
                    // GetObjectFilterForApi instead of the plain query values. Such filters pass
                    // the check above even when they have no query values.
                    if (!g.IsValuesContainsJobject())
                    {
                        values = g.GetValuesForQuery();
                    }
                    else
                    {
                        values = g.GetObjectFilterForApi();
                    }
                    // When unset, exclusion defaults to false and restriction to true.
                    var excluded = g.IsExcluded.GetValueOrDefault();
                    var RestrictValues = g.IsRestrictValues.GetValueOrDefault(true);

                    return new
                    {
                        fields,
                        values,
                        is_excluded = excluded,
                        is_restrict_values = RestrictValues,
                        template_name = g.Filter.Name,
                        filter_type = g.Filter.Type,
                    };
                });
        }
    }
}
