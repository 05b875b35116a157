/*
 * Declares the server calls used to publish widgets and manage dashboards. Each method is async
 * and returns a tuple that pairs its payload with a MultiParamResultHttp, so the caller gets the
 * HTTP outcome along with the value. The widget image and value downloads write to a target file
 * and take the global filters and date picker; the Prepare calls return only a success flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Filters;
using Talvezo.DotNet.Utils;

namespace AddinInterfaces.Interfaces
{
    public interface IPublishObjectsAPI
    {
        /// <summary>
        /// width and dpi set the size of the rendered image, tagDateValue may be null, and
        /// compressImage asks for compressed output.
        /// </summary>
        Task<(DownloadedFileData DownloadedFile, MultiParamResultHttp result)> GetWidgetImage(ICallContext context,
            int id, string targetFile, int width, int dpi,
            FilterValuesList globalFilters, long? tagDateValue, DatePicker datePicker, bool compressImage);

        Task<(DownloadedFileData, MultiParamResultHttp result)> GetWidgetValue(ICallContext context, int id,
            string targetFile, FilterValuesList globalFilters, long? tagDateValue, DatePicker datePicker);

        /// <summary>
        /// generateImage and generateText choose which of the two outputs are requested, and both
        /// come back inside the returned model instead of a target file.
        /// </summary>
        Task<(ImageAndInsightTextModel, MultiParamResultHttp result)> GetWidgetImageAndInsightText(ICallContext context,
            int id, FilterValuesList globalFilters, DatePicker datePicker,
            bool generateImage, bool generateText);

        Task<(DownloadedFileData, MultiParamResultHttp result)> GetLogo(ICallContext context, string targetFile);
        Task<(bool, MultiParamResultHttp result)> PrepareImages(ICallContext context, PrepareModel prepareModel);
        Task<(bool, MultiParamResultHttp result)> PrepareValues(ICallContext context, PrepareModel prepareModel);

        /// <summary>
        /// This is the batch form: a list of widgets shares one set of global filters and one date
        /// picker, and only a success flag is returned.
        /// </summary>
        Task<(bool, MultiParamResultHttp result)> PrepareImagesAndInsightText(ICallContext context,
            List<PrepareWidgetModel> widgets, FilterValuesList globalFilters, DatePicker datePicker);

        /// <summary>
        /// The link is looked up by object name within the given document id.
        /// </summary>
        Task<(PublishItemLink, MultiParamResultHttp result)> GetPublishedItemLink(ICallContext context,
            string objectName, int documentId, AnalyticsData analytics);

        Task<(Dashboards, MultiParamResultHttp result)> GetDashboards(ICallContext context, AnalyticsData analytics);
        Task<(WidgetSchemas, MultiParamResultHttp result)> GetDashBoardsWidgets(ICallContext context, AnalyticsData analytics);

        Task<(Dashboard, MultiParamResultHttp result)> CreateDashboard(ICallContext context, DashboardInput dashboard,
            AnalyticsData analytics);

        Task<(PublishItemWidget, MultiParamResultHttp result)> CreatePublishedItemWidget(ICallContext context,
            int docId, PublishItemWidget input, AnalyticsData analytics);

        Task<(WidgetSchema, MultiParamResultHttp result)> UpdatePublishedWidget(ICallContext context,
            int widgetId, WidgetSchema widgetSchema, AnalyticsData analytics);

        /// <summary>
        /// The widget is removed by both its widget id and its dashboard id, and only a success
        /// flag is returned.
        /// </summary>
        Task<(bool,MultiParamResultHttp result)> DeleteWidgetFromDashboard(ICallContext context, int widgetId, int dashboardId,
            AnalyticsData analytics);
    }
}
