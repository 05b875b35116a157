/*
 * Declares server access for table widgets: the table schemas, either all of them or those with
 * the given ids, and one widget's processed data under global and widget-level filters. Each
 * result is paired with a MultiParamResultHttp, and DeleteAllCache clears cached table data.
 */
using AddinInterfaces.Models;
using AddinInterfaces.Models.Filters;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.Utils;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AddinInterfaces.Interfaces
{
    public interface ITablesAPI
    {
        Task<(WidgetSchemas Widgets, MultiParamResultHttp result)>
            GetTables(ICallContext context);

        Task<(WidgetProcessedData, MultiParamResultHttp result)> GetTableData(
            ICallContext context,
            Widget widget,
            FilterValuesList globalFilters,
            FilterValuesList widgetFilters,
            AnalyticsData analytics);

        Task<(WidgetSchemas Widgets, MultiParamResultHttp result)>
            GetTables(ICallContext context, List<int> ids);

        void DeleteAllCache();
    }
}
