/*
 * Stored record of a synced file: its path, folder id, modification times, sync status and
 * document id.
 */
using SyncInterfaces.Models;
using System;

namespace SyncInterfaces.Interfaces
{
    public interface IDBFile
    {
        string Path { get; set; }
        string FolderId { get; set; }
        DateTime Modified { get; set; }
        DateTime ModifiedStatus { get; set; }
        SyncStatus Status { get; set; }
        int DocumentId { get; set; }
    }
}
