/*
 * Declares managing the custom cell styles tied to one report id in a workbook: deleting them,
 * listing their names, updating them from a map of names to ReportBuilderCellStyleData, and
 * testing a single style name.
 */
using System.Collections.Generic;
using TalveZo.DotNet.Infra.Abstracts;
using Talvezo.DotNet.Models.Filters;
using Talvezo.DotNet.Models.ReportBuilder;
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.Interfaces.Reports
{
    public enum ReportStyleActionTypes
    {
        Delete,
    }

    public interface IReportStylesHandler
    {
        void DeleteReportStyles(Workbook workbook, int reportId);
        List<string> GetReportCustomStyleNames(Workbook workbook, int reportId);
        bool UpdateReportCustomStyleNames(Workbook workbook, int reportId, IDictionary<string, ReportBuilderCellStyleData> styleDatasMap);
        bool IsReportStyle(string styleName, int reportId);
    }
}
