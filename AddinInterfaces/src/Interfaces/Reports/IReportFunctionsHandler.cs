/*
 * Declares fetching data for a list of FunctionDataBase items and returning the resulting Widgets
 * asynchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AddinInterfaces.Models.Widgets;
using Talvezo.DotNet.ServerModels;

namespace AddinInterfaces.Interfaces.Reports
{
    public interface IReportFunctionsHandler
    {
        Task<Widgets> GetAndUpdateFunctionsData(ICallContext context, List<FunctionDataBase> functionDatas);
    }
}
