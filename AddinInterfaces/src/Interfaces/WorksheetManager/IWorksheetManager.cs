/*
 * Declares copying a worksheet after another, with a new name, visibility and a name-stripping
 * option.
 */
using Microsoft.Office.Interop.Excel;
namespace AddinInterfaces.Interfaces.WorksheetManager
{
    public interface IWorksheetManager
    {
        _Worksheet CloneWorksheet(Workbook workbook, _Worksheet sheetToCopy, _Worksheet insertAfter, string newName, bool visible, bool stripDuplicateSheetScopedNames);
    }
}
