/*
 * Declares publishing of workbook ranges to the server: listing publish items and dashboards,
 * submitting a range through an IFileSubmitHandler, editing, highlighting or deleting an item, and
 * reacting to sheet deletion. It extends IServerDataProvider, every call takes an ICallContext,
 * and several also take AnalyticsData.
 */
using AddinInterfaces.Models;
using AddinInterfaces.Interfaces.Data;
using ExcelExtensions;
using System.Collections.Generic;
using System.Threading.Tasks;
using AddinInterfaces.Models.Errors;

namespace AddinInterfaces.Interfaces.PublishRange
{
    public interface IPublishRangeManager : IServerDataProvider
    {
        /// <summary>
        /// The result is a nullable bool, so callers must handle null as well as true and false.
        /// </summary>
        bool? HasPublishItems(ICallContext context);
        Task<PublishRangeAndSubmitResult> PublishRangeAndSubmit(ICallContext context, IFileSubmitHandler handler, PublishRangeParams publishRangeParams,
            AnalyticsData analyticsData);
        Task<Dashboards> GetDashboards(ICallContext context, AnalyticsData analytics);
        Task<PublishItems> GetPublishItems(ICallContext context, bool getServerData);
        bool UpdatePublishItemRange(ICallContext context, PublishItem publishItem, ISelectedObject selectedObject);
        Task<bool> DeletePublishItem(ICallContext context, PublishItem publishItem, bool deleteServerData, AnalyticsData analytics);
        bool EditPublishItemRange(ICallContext context, PublishItem publishItem, string newAddress, AnalyticsData analytics);
        void HandleSheetDeletion(ICallContext context, string sheetName);
        List<string> GetSheetNamesWithDeletedPublishItems(ICallContext context);
        bool HighlightPublishItem(ICallContext context, string publishItemNameRangeName);
        void UpdateMetadata(ICallContext context);
    }
}
