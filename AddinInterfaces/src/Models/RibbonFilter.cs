/*
 * Represents one filter shown on the ribbon and resolves its current values from the storage that
 * owns it. The constructor copies identity and naming data out of a FilterValues and registers
 * itself as that filter's display-name resolver. GetFilterValues later uses IsGlobal,
 * WidgetSchemaId and WidgetIndex to find fresh values, either in global filter storage or among
 * the owning widget's filters. The tooltip and applied-state queries build on that lookup and turn
 * failures into fixed defaults.
 */
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models.Filters;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Models.Ribbons;
using Talvezo.DotNet.Utils;
using System;
using System.Runtime.Serialization;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;

namespace AddinInterfaces.Models
{
    public class RibbonFilter : IDisplayNameResolver, IRibbonObject
    {
        private const string _defaultUnknown = "Unknown";

        public virtual RibbonObjectType RibbonObjectType { get; set; } = RibbonObjectType.Filter;

        public RibbonFilter()
        {
        }

        public RibbonFilter(FilterValues filterValues, string customName, int? customOrder)
        {
            // Points the filter's DisplayNameResolver at this object, whose DisplayName prefers
            // CustomName over Name.
            filterValues.Filter.DisplayNameResolver = this;
            Filter = filterValues.Filter;
            IsGlobal = filterValues.Filter.IsGlobal;
            Id = filterValues.Filter.Id;
            Name = filterValues.Filter.Name;
            CustomName = customName;
            CustomOrderOnRibbon = customOrder;
            TableId = filterValues.Filter.TableId;
            if (filterValues.Filter.IsGlobal)
            {
                NamedRange = GlobalFilter.GenerateValueNamedRange(filterValues.Filter.Id);
            }
            else
            {
                // Table filters get no NamedRange, WidgetIndex or WidgetSchemaId here, so those
                // keep their defaults.
                bool flag = filterValues.Filter is TableFilter;
                if (flag)
                {
                    LogHelper.Info("RibbonFilter->Table filter");
                }
                else
                {
                    if (filterValues.Widget == null)
                    {
                        LogHelper.Error("filterValues.Widget is null!");
                    }
                    // Widget filters name their value range from the widget key and the filter id.
                    NamedRange = Filters.Filter.GenerateValueNamedRange(filterValues.Widget.Key, filterValues.Filter.Id);
                    WidgetIndex = filterValues.Widget.Index;
                    WidgetSchemaId = filterValues.Widget.SchemaId;
                }
            }
        }

        /// <summary>
        /// Excluded from serialization, so a deserialized instance has a null Filter until
        /// SetUnderlyingObject assigns one.
        /// </summary>
        [IgnoreDataMember]
        public IFilter Filter { get; set; }

        public bool IsGlobal { get; set; }

        public string CustomName { get; set; }

        public int Id { get; set; }

        public string Name { get; set; }

        public string NamedRange { get; set; }

        public int WidgetSchemaId { get; set; }

        public int TableId { get; set; }

        public int WidgetIndex { get; set; }

        public int? IndexOnRibbon { get; set; }

        public int? CustomOrderOnRibbon { get; set; }

        // present order on Ribbon
        public int OrderKey
        {
            // A custom order wins over the ribbon index; when both are null, reading
            // IndexOnRibbon.Value throws InvalidOperationException.
            get { return CustomOrderOnRibbon == null ? IndexOnRibbon.Value : CustomOrderOnRibbon.Value; }
        }

        public string DisplayName
        {
            get
            {
                return CustomName.IsNullOrWhiteSpace()
                    ? Name
                    : CustomName;
            }
        }

        public virtual FilterValues GetFilterValues(ICallContext context, IWidgetDataProvider WP)
        {
            // Global filters are looked up by workbook file and Id. Widget filters go through the
            // widget found by WidgetKey, and the result is null when that widget no longer exists.
            if (IsGlobal)
            {
                return WP.GlobalFilterStorage.FindById(context.RunningApp.File, Id);
            }
            else
            {
                var widget = WP.Widgets.For(context).GetWidgetByKey(WidgetKey);
                if (widget == null)
                {
                    return null;
                }

                return widget?.CustomWidgetFilters.FindById(Id);
            }
        }

        public string GetValuesOrDefaultTooltip(ICallContext context, IAddinManager addinManager)
        {
            // Returns Unknown when no values are found or the lookup throws, and No filter applied
            // when everything is selected. Otherwise it returns the values' display string, cut to
            // 100 characters with a (more values) suffix when longer; for example, a 140-character
            // string is cut to 100 and gets the suffix.
            string valuesFromFilterOrDefault = _defaultUnknown;
            string defaultForAllSelected = "No filter applied";
            try
            {
                FilterValues filterValues = GetFilterValues(context, addinManager.WidgetDataProvider);
                if (filterValues == null)
                {
                    return valuesFromFilterOrDefault;
                }

                valuesFromFilterOrDefault = filterValues.IsAllSelected
                    ? defaultForAllSelected
                    : filterValues.CreateDisplayString();
                return valuesFromFilterOrDefault.Length > 100
                    ? valuesFromFilterOrDefault.CutStringAndTrimIfNeeded(100) + " (more values)"
                    : valuesFromFilterOrDefault;
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "GetValuesOrDefaultTooltip");
                return valuesFromFilterOrDefault;
            }
        }

        public bool IsApplied(ICallContext context, IAddinManager addinManager)
        {
            // A filter is applied when some values are deselected; a missing filter or a failing
            // lookup reads as not applied.
            try
            {
                FilterValues filterValues = GetFilterValues(context, addinManager.WidgetDataProvider);
                if (filterValues == null)
                {
                    return false;
                }

                return !filterValues.IsAllSelected;
            }
            catch (Exception ex)
            {
                ExceptionUtils.LogExceptionError(ex, "IsApplied");
                return false;
            }
        }

        /// <summary>
        /// Joins the two numbers with an underscore: schema 4 and id 9 give 4_9.
        /// </summary>
        public static string GetKey(int schemaId, int id) => $"{schemaId}_{id}";

        public virtual string GetKey()
        {
            return GetKey(WidgetSchemaId, Id);
        }

        /// <summary>
        /// Uses WidgetIndex rather than Id, so it names the owning widget and not the filter;
        /// GetFilterValues and RibbonFilters.DeleteByWidgetKey match on it.
        /// </summary>
        public string WidgetKey => GetKey(WidgetSchemaId, WidgetIndex);

        /// <summary>
        /// Only a FilterBase with IsNewListOnly set counts; a null filter or any other filter type
        /// gives false.
        /// </summary>
        public bool IsNewList => Filter == null
            ? false
            : Filter is FilterBase && (Filter as FilterBase).IsNewListOnly;

        public virtual FilterBaseInfo ToFilterBaseInfo(string file)
        {
            return new FilterBaseInfo(new WidgetBaseInfo(file, WidgetSchemaId, WidgetIndex, false, false), Id, IsGlobal);
        }

        public void SetUnderlyingObject(object o)
        {
            if (null == o)
            {
                Filter = null;
                return;
            }

            // An object that is not an IFilter also leaves Filter null.
            Filter = (o as IFilter);
        }

        public bool IsValid()
        {
            return true;
        }
    }
}
