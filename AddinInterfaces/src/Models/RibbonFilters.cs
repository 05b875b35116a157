/*
 * Keeps the ribbon's filter entries as a list, with lookups by id, ribbon index and display order,
 * and removal of all entries owned by a widget.
 */
using AddinInterfaces.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace AddinInterfaces.Models
{
    public class RibbonFilters : List<IRibbonObject>
    {
        public RibbonFilters()
        {
        }

        public RibbonFilters(IEnumerable<RibbonFilter> other)
        {
            AddRange(other);
        }

        public RibbonFilters(IEnumerable<IRibbonObject> other)
        {
            AddRange(other);
        }

        public void DeleteByWidgetKey(string widgetKey)
        {
            this.RemoveAll(a => { return a.WidgetKey == widgetKey; });
        }

        public IRibbonObject GetFilterById(int filterId)
        {
            return this.FirstOrDefault(z => z.Id == filterId);
        }

        /// <summary>
        /// Matches the argument against IndexOnRibbon, not Id.
        /// </summary>
        public IRibbonObject GetFilterByRibbonIndex(int filterId)
        {
            return this.FirstOrDefault(z => z.IndexOnRibbon == filterId);
        }

        /// <summary>
        /// Takes a 1-based position in OrderKey order: 1 returns the entry with the lowest
        /// OrderKey, and a position past the count returns null.
        /// </summary>
        public IRibbonObject GetFilterByCustomOrder(int filterIndex)
        {
            filterIndex--;

            var list = this.OrderBy(z => z.OrderKey).ToList();
            if (filterIndex >= list.Count)
                return null;

            return list[filterIndex];
        }

        public IEnumerable<int> AllIds => this.Select(a => a.Id);

        /// <summary>
        /// Builds a new list on each read, keeping only the entries whose IsValid returns true.
        /// </summary>
        public RibbonFilters ValidOnly => new RibbonFilters(this.Where(a => a.IsValid()));
    }
}
