/*
 * Abstracts cell access over generic worksheet, cell and style types, so report-building code can
 * work with any spreadsheet library. Through it, code can read and write addresses, formulas,
 * values and styles, and add icon-set conditional formatting. A cell is first obtained by row and
 * column from a worksheet and then passed to the other members. Styles can be applied either as a
 * ready style object or built from report style and cell data.
 */
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Models.ReportBuilder;

namespace TalveZo.DotNet.Infra.Abstracts
{
    public interface ICellWrapper<TWorksheet, TCell, TStyle>
        where TWorksheet : class
        where TCell : class
        where TStyle : class
    {
        string GetFullAddress(TCell cell);
        bool IsFormula(TCell cell);
        string GetFormula(TCell cell);
        void SetFormula(TCell cell, string formula);
        TCell GetCell(TWorksheet worksheet, int row, int column);
        void SetValue(TCell cell, object value);
        void PutValue(TCell cell, object value);
        void PutValue(TCell cell, object value, DataType dataType);
        object GetValue(TCell cell);
        string GetStringValue(TCell cell);
        void SetStyle(TCell cell, TStyle style);
        void SetStyle(TCell cell, ReportBuilderCellStyleData styleData, ReportBuilderCellData cellData, bool setCustomStyle);
        TStyle GetStyle(TCell cell);
        void SetConditionalFormatting(TCell cell, ReportBuilderIconSetConditionalFormattingData iconSetConditionalFormatting);
    }
}
