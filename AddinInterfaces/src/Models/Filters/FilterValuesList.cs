/*
 * Collects the selections for several filters and answers lookups by filter id, first template
 * field, table or function widget. Entries are shared, not copied: the Find methods and
 * AllForFunction return new lists over the same FilterValues objects, and ClearWidgetFilterValues
 * empties their value lists in place. UpdateFilterValue replaces the first entry with a matching
 * filter id, and CacheKey hashes the entry keys in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Talvezo.DotNet.Utils.Extensions;
using System.Runtime.Serialization;
using AddinInterfaces.Interfaces;
using Talvezo.DotNet.Utils.Hashing;
using ExcelExtensions;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Utils.Logging;

namespace AddinInterfaces.Models.Filters
{
    [DataContract]
    public class FilterValuesList : List<FilterValues>, ICacheable
    {
        public FilterValuesList()
            : base()
        {

        }

        public FilterValuesList(IEnumerable<FilterValues> list)
            : base()
        {
            AddRange(list);
        }

        public FilterValuesList(FilterValuesList list)
            : base(list)
        {

        }

        public FilterValuesList(FilterValues val)
            : base()
        {
            Add(val);
        }

        /// <summary>
        /// Get all filters values by Table/Global filter.
        /// The list of values contains all of the distinct values of each TemplateFilter.
        /// </summary>
        public (List<object>, bool) ValuesWithSchemaTypes
        {
            get
            {
                var retValues = (new List<object>(), false); //the boolean is true if we got json values, therefore not using the schema values.
                if (Count == 0) return retValues;

                // When no filter is excluded, the schema values of every filter and then every
                // selected value are unioned, keeping first-seen order without duplicates. For
                // example, schema [a, b] with selection [b, c] gives [a, b, c], and the flag stays
                // false. Exclusion is read from each filter, not from the selection's own
                // IsExcluded.
                if (this.All(a => !a.Filter.IsExcluded))
                {
                    //We make a Union of the values that are loaded by the schema and the Values of the filtering, this way the user can "add" to the filter options.
                    foreach (var l in this.Where(k => !k.Filter.Values.IsNullOrEmpty()).Select(a => a.Filter.Values)) retValues.Item1 = retValues.Item1.Union(l).ToList();
                    foreach (var v in this.Where(k => !k.Values.IsNullOrEmpty()).Select(a => a.Values)) retValues.Item1 = retValues.Item1.Union(v).ToList();
                    return retValues;
                }
                // Reached only when some filter is excluded. The result is the intersection of all
                // non-null schema value sets, e.g. [1, 2, 3] and [2, 3, 4] give 2 and 3, and the
                // flag is set.
                if (this.Any(a => a.Filter.IsExcluded))
                {
                    var collections = this.Select(a => a.Filter.Values).Where(b => b != null);
                    retValues.Item1 = collections.Skip(1).Aggregate(new HashSet<object>(collections.First()), (h, e) => { h.IntersectWith(e); return h; }).ToList();
                    
                    //we never want to use these values for the query, as we probably will have unselected values (when they're collections)
                    retValues.Item2 = true; 
                }

                return retValues;
            }
        }

        public string CacheKey
        {
            get
            {
                // Null for an empty list; otherwise a short SHA-256 of the entry keys joined with
                // underscores, so reordering the entries changes the key.
                return this.Count != 0 ? Sha256Utils.CalculateSha256Short(string.Join("_", this.Select(a => a.CacheKey))) : null;
            }
        }

        public FilterValues FindById(int filterId)
        {
            return this.FirstOrDefault(a => a.Filter.Id == filterId);
        }

        public FilterValues FindByFirstTemplateId(int fieldFilterId)
        {
            // Compares only the first field of each filter, so filters with no fields never match.
            return this.FirstOrDefault(a => a.Filter.Fields.FirstOrDefault()?.Id == fieldFilterId);
        }

        public FilterValuesList AllForFunction(int functionId)
        {
            FilterValuesList list = new FilterValuesList();
            // Function filters carry a widget key built from the function id and zero. Only
            // entries whose key matches exactly are returned, and filters of other types are
            // skipped.
            string widgetKey = WidgetBaseInfo.BuildWidgetKey(functionId, 0);
            foreach (var t in this)
            {
                if (t.Filter is FunctionFilter functionFilter && functionFilter.WidgetKey == widgetKey)
                {
                    list.Add(t);
                }
            }
            return list;
        }

        public List<int> GetAllIds
        {
            get
            {
                return this.Select(a => a.Filter.Id).ToList();
            }
        }

        public List<int> GetAllTemplateIds
        {
            get
            {
                return this.SelectMany(a => a.Filter.Fields.AllTemplateIds).ToList();
            }
        }

        public FilterValuesList FindByTableId(int tableId)
        {
            return new FilterValuesList(this.Where(a => a.Filter.TableId == tableId));
        }

        public FilterValuesList FindByIds(IEnumerable<int> ids)
        {
            return new FilterValuesList(this.Where(a => ids.Contains(a.Filter.Id)));
        }

        public void RemoveFilter(IRunningAppContextArgs args, int id, bool removeNamedRange, Interfaces.NameRanges.INameRangesManager nameRangesManager)
        {
            // Only the first entry with this id is removed, and an unknown id does nothing. The
            // filter's three named ranges are deleted only when asked and a manager is given,
            // after the entry has already left the list.
            FilterValues filterValues = this.FirstOrDefault(a => a.Filter.Id == id);
            if (filterValues == null) return;

            LogHelper.Info($"RemoveFilter file={args.File} id={id} name={filterValues.Filter.Name}");
            Remove(filterValues);
            if (removeNamedRange && nameRangesManager != null)
            {
                var wb = args.Document.AsWorkbook();
                nameRangesManager.SafeDeleteName(wb, filterValues.Filter.NameNamedRange, true);
                nameRangesManager.SafeDeleteName(wb, filterValues.Filter.ValueNamedRange, true);
                nameRangesManager.SafeDeleteName(wb, filterValues.Filter.ControlledNamedRange, true);
            }
        }

        public bool UpdateFilterValue(FilterValues filterValues)
        {
            // Replaces the first entry with the same filter id, or appends when there is none. The
            // new entry always goes to the end, which changes CacheKey, and the result is always
            // true.
            FilterValues filter = FindById(filterValues.Filter.Id);
            if (filter != null)
            {
                Remove(filter);
            }
            Add(filterValues);
            return true;

        }

        public void ClearWidgetFilterValues()
        {
            // Clears each value list in place. Any list sharing the same instance, such as
            // AllCachedValues from the all-values constructors or a list copied by ReInit, is
            // emptied too.
            foreach (FilterValues filter in this)
            {
                filter.Values?.Clear();
            }
        }
    }
}
