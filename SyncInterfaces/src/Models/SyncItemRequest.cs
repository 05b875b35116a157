/*
 * Tracks one file's sync request: the target ids and URL, the path split into directory and name,
 * the folder's ini config, and the result copied from an IFileSync after an attempt. Init must run
 * after FilePath is set, since it derives the directory, name and config from it. A new request
 * starts as Fail, so IsSuccess and IsCompletedOrNotRelevant stay false until FillResult records
 * another result.
 */
using System;
using System.IO;
using System.Net;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Interface;
using Talvezo.DotNet.Utils.Logging;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;

namespace SyncInterfaces.Models
{
    public class SyncItemRequest : ISearchableItem
    {
        public SyncItemRequest()
        {
            Result = SyncResult.Fail;
        }

        /// <summary>
        /// Requests are keyed by full file path, so two requests for the same path share one key.
        /// </summary>
        public virtual string GetKey()
        {
            return FilePath;
        }

        /// <summary>
        /// Never due while NextSyncTime is null, and due once UTC now reaches it, so NextSyncTime
        /// must be set in UTC.
        /// </summary>
        public virtual bool IsTimeForItem()
        { 
            DateTime currDateTime = DateTime.UtcNow;

            return NextSyncTime != null && NextSyncTime <= currDateTime;
        }

        public virtual void InitFileLastWrite()
        {
            FileModifiedTime = FilesUtils.GetFileLastWriteUtc(FilePath);
        }

        public virtual void Init()
        {
            DirectoryName = Path.GetDirectoryName(FilePath);
            FileNameOnly = Path.GetFileName(FilePath);
            // Loads the directory's ini, upgrading or re-identifying it as needed; null when the
            // directory has none.
            SyncFileConfig = SyncFileConfig.TryInitConfigFile(DirectoryName);
        }

        public int UploadToFileBoxId { get; set; }
        public int IntegrationId { get; set; }
        public string Version { get; set; }
        public string ServerFullUrl { get; set; }

        public string FilePath { get; set; }
        public string FileNameOnly { get; protected set; }
        public string DirectoryName { get; protected set; }
        public DateTime FileModifiedTime { get; set; }
        public DateTime RecordModifiedTime { get; private set; }
        public SyncResult Result { get; private set; }
        public SyncStatus Status { get; set; }
        public ServerError ServerError { get; private set; }
        public CustomSyncObject CustomSyncObject { get; set; }
        public string LastError { get; private set; }
        HttpStatusCode LastHttpStatusCode { get; set; }
        public int ResultDocumentId { get; private set; }
        public bool UseCachedDates { get; set; }
        public int FailedAttempts { get; set; }
        public DateTime? NextSyncTime { get; set; }
        public SyncFileConfig SyncFileConfig { get; protected set; }
        public string CustomFileName { get; set; }
        public bool IsSuccess 
        { 
            get { return Result == SyncResult.NotModified || Result == SyncResult.Success; }
        }
        /// <summary>
        /// Besides success, FileNotManaged, NoPermission and ServerFileNotFound also count as
        /// finished.
        /// </summary>
        public bool IsCompletedOrNotRelevant
        {
            get { return IsSuccess ||
                    Result == SyncResult.FileNotManaged ||
                    Result == SyncResult.NoPermission ||
                    Result == SyncResult.ServerFileNotFound; }
        }

        /// <summary>
        /// Copies the outcome fields and stamps RecordModifiedTime with the current UTC time of
        /// this copy.
        /// </summary>
        public void FillResult(IFileSync s)
        {
            Result = s.Result;
            Status = s.Status;
            ResultDocumentId = s.DocumentId;
            LastError = s.LastError;
            RecordModifiedTime = DateTime.UtcNow;
            ServerError = s.ServerError;
            LastHttpStatusCode = s.LastHttpStatusCode;
        }

        public string ToHelpString()
        {
            return $"{SyncResultHelpers.ToHelpString(Result)} code={LastHttpStatusCode}";
        }
    }
}
