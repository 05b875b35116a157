/*
 * Declares async operations that add, remove or refresh the highlight on one object, or clear a
 * workbook's highlights whose names contain a given text, optionally on one sheet.
 */
using System.Threading.Tasks;
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.Interfaces.Highlight
{
    public interface IHighlightHelper
    {
        Task<bool> Highlight(IHighlightObject obj);
        Task<bool> RemoveHighlight(IHighlightObject obj);
        Task<bool> RefreshHighlight(IHighlightObject obj);
        Task<bool> ClearHighlights(Workbook wb, string nameContains, string worksheetName = null);
    }
}
