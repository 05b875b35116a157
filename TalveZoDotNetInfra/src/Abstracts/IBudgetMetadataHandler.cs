/*
 * Declares how budget metadata is kept inside a workbook. The whole ReportsMetadata collection can
 * be saved and read back, and a single ReportMetadata entry can be updated, removed or fetched by
 * its int id. A separate member reads one entry from a worksheet, given other existing metadata.
 */
using Talvezo.DotNet.Models.ReportBuilder;

namespace Talvezo.DotNet.Infra.Abstracts
{
    public interface IBudgetMetadataHandler<TWorkbook, TWorksheet>
        where TWorkbook : class
        where TWorksheet : class
    {
        void SaveBudgetsMetadataInStorage(TWorkbook workbook, ReportsMetadata reports);
        ReportsMetadata GetBudgetsMetadataFromStorage(TWorkbook workbook);
        void UpdateBudgetMetadataInStorage(TWorkbook workbook, ReportMetadata report);
        void RemoveBudgetMetadataFromStorage(TWorkbook workbook, int id);
        ReportMetadata GetBudgetMetadataFromStorage(TWorkbook workbook, int id);

        ReportMetadata GetBudgetMetadataFromSheet(TWorksheet sheet, ReportMetadata otherMetadata);
    }
}
