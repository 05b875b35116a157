/*
 * Holds two flag key strings for filter features.
 */
namespace AddinInterfaces.Models
{
    public static class FiltersDefinitions
    {
        public const string UnifiedFilters = "unified_filters_excel";
        public const string NewUiForExistingCustomers = "filters_new_ui_existing_customers";
    }
}
