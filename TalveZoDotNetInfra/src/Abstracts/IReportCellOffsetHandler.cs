/*
 * Declares converting a cell within a range to an offset address model, and finding the cell again
 * from that model and range.
 */
using Talvezo.DotNet.Models.ReportBuilder;

namespace Talvezo.DotNet.Infra.Abstracts
{
    public interface IReportCellOffsetHandler<TCell, in TRange> where TCell : class where TRange : class
    {
        ReportOffsetAddressModel GetOffsetAddressModel(TRange range, TCell cell);
        TCell GetCellFromOffsetAddressModel(ReportOffsetAddressModel addressModel, TRange range);
    }
}
