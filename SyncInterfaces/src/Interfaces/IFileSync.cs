/*
 * Contract for syncing one file. It holds the request, context, status, result, server error, last
 * HTTP code and last error. It offers InitSync, IsSyncable, Sync and FinalizeSync, each reporting
 * success as a bool.
 */
using System;
using System.Net;
using SyncInterfaces.Models;

namespace SyncInterfaces.Interfaces
{
    public interface IFileSync
    {
        SyncItemRequest FileSyncRequest { get; set; }
        IAppContext AppContext { get; set; }
        SyncStatus Status { get; set; }
        SyncResult Result { get; set; }
        ServerError ServerError { get; }
        HttpStatusCode LastHttpStatusCode { get; set; }
        IExcelPhysicalSupply ExcelPhysicalSupply { get; set; }
        string LastError { get; set; }

        int DocumentId { get; }
        bool InitSync();

        bool IsSyncable();
        bool Sync();
        bool FinalizeSync();

    }
}
