/*
 * Uploads a workbook to a document endpoint as a multipart form. InitSync only prepares the Excel
 * supply, and Sync runs UploadFile and maps its boolean to a SyncResult. UploadFile builds the
 * form with PrepareDataContent and posts it to UrlForUpload with the configured Method and both
 * result parsers. The three ParseResult methods each store what they parsed in RawResult and
 * return whether the response counts as success. Optional properties add form fields only when
 * set.
 */
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models.Filebox;
using LormeVio.Providers;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.RestSharp;
using RestSharp;
using SyncInterfaces.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;


namespace WELRAREX.Syncers
{
    public class DRDocumentSyncer : MidaLorBase
    {
        public TagsValues Tags { get; set; }

        public List<TagConf> TagConfigs { get; set; }
        public int? Parent { get; set; }

        public string DocumentName { get; set; }

        public string DocumentVersionGuid { get; set; }

        public bool ShowInDashboard { get; set; }
        /// <summary>
        /// Set only by CreateDocumentResponseParseResult; it stays 0 until a create response with a
        /// positive latest version id is parsed.
        /// </summary>
        public int CreatedDocumentVersion { get; private set; }

        public string Url { get; set; }

        public Method Method { get; set; }

        public GenericFileUploadResult ResultParser { get; set; }
        public GenericBytesFileUploadResult BytesResultParser { get; set; }

        public bool GetContentAsString { get; set; }

        /// <summary>
        /// Holds whatever the last parser produced: a CreateDocumentResponse, an
        /// UploadConfigResponse (possibly null) or the raw bytes.
        /// </summary>
        public object RawResult { get; set; }
        public string Rescan { get; set; }
        public int? CurrentVersionId { get; set; }

        public AnalyticsData Analytics { get; set; }
        public string Password { get; set; }
        public string Scenario { get; set; }

        /// <summary>
        /// Sent as the use_type form field when set.
        /// </summary>
        public string UseType { get; set; }

        /// <summary>
        /// Sent as the kinds form field when set; absence ⇒ no kind.
        /// </summary>
        public IReadOnlyList<string> Kinds { get; set; }

        /// <summary>
        /// Parses JSON checks if the result is good.
        /// </summary>
        /// <param name="stringContent">result as json string</param>
        /// <returns></returns>
        public bool CreateDocumentResponseParseResult(string stringContent)
        {
            // Content that deserializes to null gives false without touching RawResult or
            // CreatedDocumentVersion; otherwise the response is decoded before the latest version
            // id is read, and success needs that id above 0.
            var res = stringContent.Deserialize<CreateDocumentResponse>();
            if (res == null)
            {
                return false;
            }
            res.DoDecode();
            CreatedDocumentVersion = res.GetSafeDocumentLatestVersionId();
            this.RawResult = res;
            return CreatedDocumentVersion > 0;
        }

        /// <summary>
        /// Keeps the returned bytes as the raw result.
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public bool ExportAsValuesParseResult(byte[] content)
        {
            this.RawResult = content;
            return true;
        }

        /// <summary>
        /// Parses Upload Config JSON response
        /// </summary>
        /// <param name="stringContent">result as json string</param>
        /// <returns></returns>
        public bool UploadConfigResponseParseResult(string stringContent)
        {
            // Unlike the create parser, RawResult is overwritten even when deserialization yields
            // null, and success only needs a non-null Bucket.
            var res = stringContent.Deserialize<UploadConfigResponse>();
            this.RawResult = res;
            if (res == null)
            {
                return false;
            }

            return (res.Bucket != null);
        }

        protected override bool ShouldSync()
        {
            // A DocumentId of 0 means there is no target document, so no sync is attempted.
            return (this.DocumentId != 0);
        }

        /// <summary>
        /// Unlike FileSyncer, this checks neither the directory, the file nor the FolderID; it only
        /// initializes the Excel supply.
        /// </summary>
        public override bool InitSync()
        {
            // init Excel
            if (!this.ExcelPhysicalSupply.Init(this.FileSyncRequest.FilePath, this.FileSyncRequest.FileNameOnly))
            {
                this.LastError = "Error processing " + this.FileSyncRequest.FilePath + " Fail.";
                LogHelper.Error(this.LastError);
                this.Result = SyncResult.InitFail;
                return false;
            }   
            return true;
        }

        public override bool Sync()
        {
            bool res = true;

            // Status ends as Finished whether the upload succeeds or not; only Result (Ok or
            // ErrorSending) and the return value tell the two apart.
            this.Status = SyncStatus.Running;
            if (this.UploadFile())
            {
                //tell to go to status = OK and res = true
                this.Result = SyncResult.Ok;
                this.Status = SyncStatus.Finished;
            }
            else
            {
                this.Result = SyncResult.ErrorSending;
                this.Status = SyncStatus.Finished;
                res = false;
            }

            return res;
        }

        protected virtual MultipartFormDataContent PrepareDataContent()
        {
            // Example: with DocumentName blank and OrigFileNameOnly "Book.xlsx", name is
            // "Book.xlsx" and file_format is ".xlsx" because GetExtension keeps the dot. A null
            // DocumentVersionGuid sends badge_uuid "-1", and include_file is "1" only when
            // ShowInDashboard is true.
            var multiContent = new MultipartFormDataContent
            {
                RestUtils.AddContentDispositionParam(GeneralUtils.APPLICATION_JSON, "Accept"),
                RestUtils.AddContentDispositionParam(GeneralUtils.APPLICATION_JSON, "Content-Type"),
                RestUtils.AddContentDispositionParam(!DocumentName.IsNullOrWhiteSpace() ? DocumentName : this.ExcelPhysicalSupply.OrigFileNameOnly, "name"),
                RestUtils.AddContentDispositionParam(DocumentVersionGuid == null ? "-1" : DocumentVersionGuid, "badge_uuid"),
                RestUtils.AddContentDispositionParam("REGULAR_VERSION", "type"),
                RestUtils.AddContentDispositionParam("0", "auto_save"),
                RestUtils.AddContentDispositionParam(this.ShowInDashboard ? "1" : "0", "include_file"),
                RestUtils.AddContentDispositionParam(this.ExcelPhysicalSupply.OrigFileFullPath, "local_file_name"),
                RestUtils.AddContentDispositionParam(System.IO.Path.GetExtension(this.ExcelPhysicalSupply.OrigFileNameOnly), "file_format")
            };

            // Each optional field below is added only when its value is present, so the server
            // sees it missing rather than empty.
            if (!this.ExcelPhysicalSupply.MD5.IsNullOrWhiteSpace())
            {
                multiContent.Add(RestUtils.AddContentDispositionParam(this.ExcelPhysicalSupply.MD5, "file_md5"));
            }

            if (!this.Password.IsNullOrWhiteSpace())
            {
                multiContent.Add(RestUtils.AddContentDispositionParam(this.Password, "passwd"));
            }

            if (!this.Scenario.IsNullOrWhiteSpace())
            {
                multiContent.Add(RestUtils.AddContentDispositionParam(this.Scenario, "scenario"));
            }

            if (CurrentVersionId != null)
            {
                multiContent.Add(RestUtils.AddContentDispositionParam(CurrentVersionId.Value.ToString(), "current_version_id"));
            }

            if (!Tags.IsNullOrEmpty())
            {
                // The same serialized tags JSON is sent under both the tags and tags_str field
                // names.
                var tagsStr = this.Tags.Serialize();
                LogHelper.Info("tagsStr=" + tagsStr);
                multiContent.Add(RestUtils.AddContentDispositionParam(tagsStr, "tags"));
                multiContent.Add(RestUtils.AddContentDispositionParam(tagsStr, "tags_str"));
            }
            if (!TagConfigs.IsNullOrEmpty())
            {
                var tagsConfigStr = this.TagConfigs.Serialize();
                LogHelper.Info("tagsConfigStr=" + tagsConfigStr);
                multiContent.Add(RestUtils.AddContentDispositionParam(tagsConfigStr, "tags_config_str"));
            }
            if (!Rescan.IsNullOrWhiteSpace())
            {
                multiContent.Add(RestUtils.AddContentDispositionParam(Rescan, "rescan"));
            }
            
            if (Parent != null)
            {
                multiContent.Add(RestUtils.AddContentDispositionParam(Parent.Value.ToString(), "parent"));
            }
            // This check uses IsNullOrEmpty, so unlike the string fields above, a whitespace-only
            // UseType is still sent.
            if (!UseType.IsNullOrEmpty())
            {
                multiContent.Add(RestUtils.AddContentDispositionParam(UseType, "use_type"));
            }
            // ToFormValue returning null means no kinds field is added.
            var kindsFormValue = FileboxKinds.ToFormValue(Kinds);
            if (kindsFormValue != null)
            {
                multiContent.Add(RestUtils.AddContentDispositionParam(kindsFormValue, "kinds"));
            }
            
            return multiContent;
        }

        protected override bool UploadFile()
        {
            LogHelper.Info("Uploading " + this.ExcelPhysicalSupply.OrigFileFullPath);

            MultipartFormDataContent multiContent = PrepareDataContent();

            LogHelper.Info($"{this.UrlForUpload} - {this.Method}");

            return PostMultiParamGeneric(this.UrlForUpload, multiContent, ResultParser, Method, BytesResultParser, false);
        }

        /// <summary>
        /// Analytics must be set before an upload, because the URL is built from Url through it;
        /// subclasses can override this property to build the URL differently.
        /// </summary>
        public override string UrlForUpload => this.Analytics.BuildUrl(this.Url);


    }
}
