/*
 * A filter bound to one function widget through WidgetKey, whose named ranges use
 * function-specific prefixes followed by the filter id. Its key for filter functions is the widget
 * key, while its ribbon key pairs the table id with the filter id.
 */
using System.Runtime.Serialization;
using static Talvezo.DotNet.Models.Filters.FilterStorage;

namespace AddinInterfaces.Models.Filters
{
    [DataContract]
    public class FunctionFilter : FilterNewBase
    {
        /// <summary>
        /// For id 7 the value range is dr_function_filter_7 and the control range is
        /// dr_function_filter_control_7. The value prefix is also the start of the control prefix,
        /// so a prefix test on the value template alone matches both.
        /// </summary>
        public static string FILTER_FUNCTION_VALUE_NAME_RANGE_TEMPLATE = "dr_function_filter_";
        public static string FILTER_FUNCTION_FILTER_NAME_NAME_RANGE_TEMPLATE = "dr_function_name_filter_";
        public static string FILTER_FUNCTION_FILTER_CONTROL_NAMED_RANGE_TEMPLATE = "dr_function_filter_control_";


        public string WidgetKey { get; set; }

        public FunctionFilter()
        {
        }

        /// <summary>
        /// Both constructors keep the widget key and display name after the base type has been
        /// built from the template field or the stored values.
        /// </summary>
        public FunctionFilter(TemplateField templateField, string displayName, string widgetKey, bool listOnly)
            : base(templateField, listOnly)
        {
            WidgetKey = widgetKey;
            _displayName = displayName;
        }

        public FunctionFilter(FiltersStorageValues storageValues, string widgetKey)
            : base(storageValues)
        {
            WidgetKey = widgetKey;
            _displayName = storageValues.DisplayName;
        }

        public static string GenerateTableFilterControlNamedRange(int functionFilterId)
        {
            return string.Format("{0}{1}", FILTER_FUNCTION_FILTER_CONTROL_NAMED_RANGE_TEMPLATE, functionFilterId);
        }

        public static string GenerateValueNamedRange(int globalFilterId)
        {
            return string.Format("{0}{1}", FILTER_FUNCTION_VALUE_NAME_RANGE_TEMPLATE, globalFilterId);
        }

        public override string ValueNamedRange => GenerateValueNamedRange(Id);


        public static string GenerateNameNamedRange(int globalFilterId)
        {
            return string.Format("{0}{1}", FILTER_FUNCTION_FILTER_NAME_NAME_RANGE_TEMPLATE, globalFilterId);
        }

        public override string NameNamedRange => GenerateNameNamedRange(Id);

        public override string TypeName => "Function " + FilterOrList;

        public override string ControlledNamedRange => GenerateTableFilterControlNamedRange(Id);

        public override string KeyForFilterFunction => WidgetKey;

        public override string KeyForRibbon => $"{TableId}_{Id}";

    }
}
