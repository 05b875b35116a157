/*
 * Saved filter values are looked up by widget key and filter id. The first stored widget that
 * WidgetHelpers.IsSameWidget matches is used, then its first filter with that id. Null is returned
 * if either is missing.
 */
using Talvezo.DotNet.Models.Filters;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FilterStorage = Talvezo.DotNet.Models.Filters.FilterStorage;
using SyncInterfaces.Interfaces;

namespace AddinInterfaces.Models
{
    [DataContract]
    public class WidgetFiltersStorages : List<WidgetFiltersStorage>
    {
        public FilterStorage.FiltersStorageValues GetForWidget(string widgetKey, int filterId)
        {
            var widget = this.FirstOrDefault(a => WidgetHelpers.IsSameWidget(a.Key, widgetKey));
            if (widget == null) return null;

            var filterStorage = widget.FilterStorageValues.FirstOrDefault(a => a.Id == filterId);
            if (filterStorage == null) return null;
            return filterStorage;
        }
    }
}
