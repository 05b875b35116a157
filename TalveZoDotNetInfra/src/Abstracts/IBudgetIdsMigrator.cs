/*
 * Declares a contract that rewrites report ids inside a workbook as budget ids, using report
 * metadata, and reports the outcome as a bool.
 */
using Talvezo.DotNet.Models.ReportBuilder;

namespace Talvezo.DotNet.Infra.Abstracts
{
    public interface IBudgetIdsMigrator<TWorkbook> where TWorkbook : class
    {
        bool MigrateReportIdsToBudgetIds(TWorkbook workbook, ReportMetadata metadata);
    }
}
