using System.Threading.Tasks;
using AddinInterfaces.Models;
using AddinInterfaces.Models.Filebox;
using SyncInterfaces.Models;

namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// This class will send a submit command to electron to open the submit window
    /// </summary>
    public interface IFilesManager
    {
        /// <summary>
        /// This will invoke the submit process.
        /// </summary>
        Task<SubmitFileResult> SubmitFile(ICallContext context, TagValuesResolver tagValuesResolver, int? currentVersionId,
            bool refreshAfterTagChange, string password, string scenario, AnalyticsData analytics, bool showInDashboard = true);

        // Note: the boolean return value is true if the connection is success
        Task<bool> ConnectFile(ICallContext context, string password, AnalyticsData analytics);
        /// <summary>
        /// Links the workbook to an existing document by id; returns true on success.
        /// </summary>
        Task<bool> ConnectToExisting(ICallContext context, string documentName, int existingDocument, TagsValues tags,
            string password, string scenario, AnalyticsData analytics);
        /// <summary>
        /// A null parent means no parent is given; kinds is read only.
        /// </summary>
        Task<ConnectFileResult> CreateFileBox(ICallContext context, string documentName,
            TagConfs tagConfigs, TagsValues tagValues, int existingDocumentId, int? parent, string password, string scenario,
            string useType, System.Collections.Generic.IReadOnlyList<string> kinds, AnalyticsData analytics);

        /// <summary>
        /// Tells whether the current connection is of the sync kind.
        /// </summary>
        bool IsSyncConnect();
    }
}
