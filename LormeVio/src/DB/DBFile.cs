using System;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;

namespace LormeVio.DB
{
   /// <summary>
   /// One row of the local files table (see FilesDao). Path is the row key: a file path, or for
   /// a query upload the filebox id.
   /// </summary>
   public class DBFile : IDBFile
   {
      public string Path { get; set; }
      public string FolderId { get; set; }
      public DateTime Modified { get; set; }
      public DateTime ModifiedStatus { get; set; }
      public SyncStatus Status { get; set; }
      public int DocumentId { get; set; }

      public static DBFile Create(string key, SyncStatus status, int documentId, DateTime modified, DateTime modifiedStatus)
      {
         return new DBFile
         {
            Path = key,
            Status = status,
            DocumentId = documentId,
            Modified = modified,
            ModifiedStatus = modifiedStatus
         };
      }

      /// <summary>
      /// The row for a finished attempt, under the request's own key. A success is Completed; a
      /// result that retrying cannot change (not managed, no permission, not on the server) is
      /// Error, which the watcher skips until the file changes; any other failure is NotStarted,
      /// so the file is tried again.
      /// </summary>
      public static DBFile Create(SyncItemRequest item, SyncItemRequest result)
      {
         var status = result.IsSuccess ? SyncStatus.Completed
            : result.IsCompletedOrNotRelevant ? SyncStatus.Error
            : SyncStatus.NotStarted;
         var file = Create(item.GetKey(), status, result.ResultDocumentId, item.FileModifiedTime, DateTime.UtcNow);
         file.FolderId = item.SyncFileConfig?.FolderID;
         return file;
      }
   }
}
