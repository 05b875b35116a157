using System.Threading.Tasks;
using AddinInterfaces.Models;
using SyncInterfaces.Models;

namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Starts file submission for the workbook in the context.
    /// </summary>
    public interface IFileSubmitHandler
    {
        /// <summary>
        /// This will invoke the submit process.
        /// </summary>
        Task<SubmitFileResult> SubmitFile(ICallContext context, TagValuesResolver tagValuesResolver,
            int? currentVersionId, bool refreshAfterTagChange, AnalyticsData analytics, bool showInDashboard = true, string password = null);

        // If the user has created a password during submit, this method will return it, otherwise return null
        string ExtractUserPassword(ICallContext context);
    }
}
