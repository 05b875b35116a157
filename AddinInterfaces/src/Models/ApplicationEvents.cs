/*
 * Lists workbook and application event kinds; None comes first, so it is the default zero value.
 */
namespace AddinInterfaces.Models
{
    public enum ApplicationEvents
    {
        None,
        Open,
        Close,
        SheetChange,
        SaveAs,
        AfterSave,
        BeforeSave,
        SheetSelectionChange,
        RefreshApp,
        NewSheet
    }
}
