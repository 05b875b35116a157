/*
 * Abstracts worksheet access over generic types, returning the workbook that holds a worksheet and
 * the worksheet's name.
 */
namespace TalveZo.DotNet.Infra.Abstracts
{
    public interface IWorksheetWrapper<TWorkbook, TWorksheet, TCell>
        where TWorkbook : class
        where TWorksheet : class
        where TCell : class
    {
        TWorkbook GetWorkbook(TWorksheet ws);

        string GetName(TWorksheet ws);
    }
}
