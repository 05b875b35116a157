namespace Talvezo.DotNet.Models.Ribbons
{
    public enum RibbonObjectType
    {
        //db column = ObjectTypeId@RibbonSelection
        widgetFilter = 1,
        /// <summary>
        /// Values are stored as numbers, so they must not be renumbered.
        /// </summary>
        globalFilter = 2,
        selectorValue = 3,
        scenario = 4,
        globalFilterV2 = 5,
        tableFilter = 6,

        // Names the add-in's live ribbon objects use for the same types. They stand after the
        // original names, where Enum.ToString's binary search does not land, so ToString (the
        // stored RibbonFilter.RibbonObjectType) keeps the original names.
        Filter = widgetFilter,
        GlobalFilter = globalFilter,
        GlobalFilterV2 = globalFilterV2,
        TableFilter = tableFilter,
        Table = tableFilter
    }
}
