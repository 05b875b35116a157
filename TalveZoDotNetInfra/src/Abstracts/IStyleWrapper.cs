/*
 * Declares creating or updating a named workbook style from style data and returning the resulting
 * style object.
 */
using Talvezo.DotNet.Models.ReportBuilder;

namespace Talvezo.DotNet.Infra.Abstracts
{
    public interface IStyleWrapper<in TWorkbook, out TStyle> where TWorkbook : class where TStyle : class
    {
        TStyle AddOrUpdateStyle(TWorkbook workbook, string styleName, ReportBuilderCellStyleData styleData);
    }
}
