/*
 * Declares how report metadata is kept inside a workbook. The whole ReportsMetadata collection can
 * be saved and read back, and a single ReportMetadata entry can be updated, removed or fetched by
 * its int id. A separate member reads one entry from a worksheet, given other existing metadata.
 */
using Talvezo.DotNet.Models.ReportBuilder;

namespace TalveZo.DotNet.Infra.Abstracts
{
    public interface IReportMetadataHandler<TWorkbook, TWorksheet>
        where TWorkbook : class
        where TWorksheet : class
    {
        void SaveReportsMetadataInStorage(TWorkbook workbook, ReportsMetadata reports);
        ReportsMetadata GetReportsMetadataFromStorage(TWorkbook workbook);
        void UpdateReportMetadataInStorage(TWorkbook workbook, ReportMetadata report);
        void RemoveReportMetadataFromStorage(TWorkbook workbook, int id);
        ReportMetadata GetReportMetadataFromStorage(TWorkbook workbook, int id);

        ReportMetadata GetReportMetadataFromSheet(TWorksheet sheet, ReportMetadata otherMetadata);
    }
}
