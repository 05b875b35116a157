/*
 * Uploads a file for an SQL integration. IsSyncable and ShouldSync return true, so no change check
 * stops the upload. InitSync prepares ExcelPhysicalSupply from the request path. The upload URL
 * uses the request's custom name if it has one. The multipart form gets extra fields that mark an
 * integration sync and carry its tags and query id.
 */
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.RestSharp;
using WELRAREX.Syncers;
using System.Net.Http;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.IO;

namespace SQLSyncBL
{
    public class SQLSyncer : FileSyncer
    {
        public override bool InitSync()
        {
            ExcelPhysicalSupply.Init(FileSyncRequest.FilePath, FileSyncRequest.FileNameOnly);
            return true;
        }

        public override bool IsSyncable()
        {
            return true;
        }

        protected override bool ShouldSync()
        {
            return true;
        }

        /// <summary>
        /// A CustomFileName such as "Sales.xlsx" wins unless it is null or whitespace. Otherwise
        /// the name comes from ExcelPhysicalSupply.
        /// </summary>
        public override string UrlForUpload => AppContext.Urls.UploadFileToDocumentSync((FileSyncRequest.CustomFileName.IsNullOrWhiteSpace()
            ? ExcelPhysicalSupply.OrigFileNameOnly
            : FileSyncRequest.CustomFileName));

        protected override void TryAddMoreParameters(MultipartFormDataContent multipartForm)
        {
            LogHelper.Info(
                "TryAddMoreParameters " + FileSyncRequest.FilePath + ". File size=" + FilesUtils.GetFormattedFileSize(FileSyncRequest.FilePath));
            // The base fields go in first, then this sync's fields are added after them.
            base.TryAddMoreParameters(multipartForm);
            multipartForm.Add(
                RestUtils.AddContentDispositionParam(
                    "true",
                    "is_integration_sync"));
            if (FileSyncRequest.CustomSyncObject != null)
            {
                // An empty tag list sends no tags_str field at all.
                if (!FileSyncRequest.CustomSyncObject.Tags.IsNullOrEmpty())
                {
                    var tagsStr = FileSyncRequest.CustomSyncObject.Tags.Serialize();
                    LogHelper.Info(
                        "tags_str="+tagsStr);
                    multipartForm.Add(
                        RestUtils.AddContentDispositionParam(
                            tagsStr,
                            "tags_str"));
                }
                // Only a positive id is sent, so 0 or a negative id leaves data_query_id out.
                if (FileSyncRequest.CustomSyncObject.DataQueryId > 0)
                {
                    LogHelper.Info(
                        $"data_query_id={FileSyncRequest.CustomSyncObject.DataQueryId}");
                    multipartForm.Add(
                        RestUtils.AddContentDispositionParam(
                            FileSyncRequest.CustomSyncObject.DataQueryId.ToString(),
                            "data_query_id"));
                }
            }
        }
    }
}
