using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using RestSharp;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.RestSharp;

namespace LormeVio.Providers
{
   /// <summary>
   /// Reads an upload reply given as text; true when the reply is a success.
   /// </summary>
   public delegate bool GenericFileUploadResult(string content);

   /// <summary>
   /// Reads an upload reply given as bytes; true when the reply is a success.
   /// </summary>
   public delegate bool GenericBytesFileUploadResult(byte[] content);

   /// <summary>
   /// Base of the uploaders: sends the prepared file (ExcelPhysicalSupply) as a multipart form to
   /// UrlForUpload on the context's host, with the context's HTTP handler, auth header, cookies
   /// and proxy, and takes status, result and document id from the server's reply.
   /// </summary>
   public abstract class MidaLorBase : IFileSync
   {
      public const string MIME_TYPE_EXCEL = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

      public SyncItemRequest FileSyncRequest { get; set; }
      public IAppContext AppContext { get; set; }
      public SyncStatus Status { get; set; }
      public SyncResult Result { get; set; }
      public ServerError ServerError { get; protected set; }
      public HttpStatusCode LastHttpStatusCode { get; set; }
      public IExcelPhysicalSupply ExcelPhysicalSupply { get; set; }
      public string LastError { get; set; }

      /// <summary>
      /// The target document; set from the server's reply after an upload.
      /// </summary>
      public int DocumentId { get; set; }

      /// <summary>
      /// Uploads even when ShouldSync says no.
      /// </summary>
      public bool ForceSyncServiceUpload { get; set; }

      public CancellationTokenSource Cts { get; set; } = new CancellationTokenSource();

      public abstract string UrlForUpload { get; }

      public abstract bool InitSync();

      public virtual bool IsSyncable()
      {
         return ForceSyncServiceUpload || ShouldSync();
      }

      protected virtual bool ShouldSync()
      {
         return true;
      }

      public virtual bool Sync()
      {
         Status = SyncStatus.Uploading;
         var res = UploadFile();
         Result = res ? SyncResult.Success : SyncResult.ErrorSending;
         Status = SyncStatus.Finished;
         return res;
      }

      /// <summary>
      /// Removes what the file preparation left behind (the cache copy).
      /// </summary>
      public virtual bool FinalizeSync()
      {
         return ExcelPhysicalSupply?.PostProcess() ?? true;
      }

      protected virtual bool UploadFile()
      {
         LogHelper.Info("Uploading " + ExcelPhysicalSupply.OrigFileFullPath + " to " + UrlForUpload);
         var multipartForm = new MultipartFormDataContent();
         TryAddMoreParameters(multipartForm);
         return PostMultiParamGeneric(UrlForUpload, multipartForm, CreateDocumentResponseParse, Method.POST, null, false);
      }

      /// <summary>
      /// The fields every upload carries; uploaders add theirs after calling this.
      /// </summary>
      protected virtual void TryAddMoreParameters(MultipartFormDataContent multipartForm)
      {
         AddField(multipartForm, "machine_id", AppContext.MachineKey);
         AddField(multipartForm, "location_uuid", FileSyncRequest.SyncFileConfig?.FolderID);
         AddField(multipartForm, "filename", ExcelPhysicalSupply.OrigFileNameOnly);
         AddField(multipartForm, "path", FileSyncRequest.DirectoryName);
         AddField(multipartForm, "local_file_name", ExcelPhysicalSupply.OrigFileFullPath);
         AddField(multipartForm, "file_format", Path.GetExtension(ExcelPhysicalSupply.OrigFileNameOnly));
         AddField(multipartForm, "file_md5", ExcelPhysicalSupply.MD5);
      }

      private static void AddField(MultipartFormDataContent multipartForm, string name, string value)
      {
         if (!value.IsNullOrWhiteSpace())
         {
            multipartForm.Add(RestUtils.AddContentDispositionParam(value, name));
         }
      }

      /// <summary>
      /// The reply to an upload is a CreateDocumentResponse; its document id becomes DocumentId.
      /// </summary>
      private bool CreateDocumentResponseParse(string content)
      {
         var res = content.Deserialize<CreateDocumentResponse>();
         if (res == null)
         {
            LastError = content;
            return false;
         }
         res.DoDecode();
         var documentId = res.GetSafeDocumentId();
         if (documentId > 0)
         {
            DocumentId = documentId;
         }
         return true;
      }

      /// <summary>
      /// Adds the file as the "file" part and sends the form with the given method. A 2xx reply
      /// goes to the bytes parser (unless contentAsString) or the text parser; any other reply
      /// leaves its body in LastError and its status in LastHttpStatusCode.
      /// </summary>
      protected bool PostMultiParamGeneric(string url, MultipartFormDataContent multipartForm, GenericFileUploadResult resultParser,
         Method method, GenericBytesFileUploadResult bytesResultParser, bool contentAsString)
      {
         LastHttpStatusCode = 0;
         try
         {
            var baseAddress = new Uri(AppContext.Urls.Host);
            var cookieContainer = new CookieContainer();
            cookieContainer.Add(AppContext.GetCookieCollection(null) ?? new CookieCollection());
            var proxy = AppContext.GetProxy();
            var handlerParams = new MessageHandlerParams
            {
               UseCookies = true,
               CookieContainer = cookieContainer,
               UseProxy = proxy != null,
               Proxy = proxy
            };
            var handler = AppContext.HttpMessageHandlerProvider?.GetMessageHandler(handlerParams)
                          ?? new HttpClientHandler { UseCookies = true, CookieContainer = cookieContainer, UseProxy = proxy != null, Proxy = proxy };

            using (var httpClient = new HttpClient(handler) { BaseAddress = baseAddress, Timeout = TimeSpan.FromMinutes(15) })
            using (var fileStream = new FileStream(ExcelPhysicalSupply.LocalDiskFullPathToForUpload, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
               httpClient.DefaultRequestHeaders.Authorization = AppContext.AuthenticationHeaderValue;
               httpClient.DefaultRequestHeaders.Referrer = baseAddress;
               var traceHeader = GeneralUtils.BuildTraceId(AppContext.RequestSettings.RestRequestTraceFormat);
               if (traceHeader != null)
               {
                  httpClient.DefaultRequestHeaders.TryAddWithoutValidation(GeneralUtils.TraceIdHeaderName, traceHeader);
               }
               var csrfToken = AppContext.ConfigSettings?.CsrfToken;
               if (!csrfToken.IsNullOrWhiteSpace())
               {
                  multipartForm.Headers.Add("X-CSRFToken", csrfToken);
               }

               var fileContent = new StreamContent(fileStream);
               fileContent.Headers.ContentType = new MediaTypeHeaderValue(MIME_TYPE_EXCEL);
               multipartForm.Add(fileContent, "file", ExcelPhysicalSupply.OrigFileNameOnly);

               var request = new HttpRequestMessage(new HttpMethod(method.ToString()), url) { Content = multipartForm };
               using (var response = httpClient.SendAsync(request, Cts.Token).Result)
               {
                  LastHttpStatusCode = response.StatusCode;
                  if (!response.IsSuccessStatusCode)
                  {
                     LastError = response.Content.ReadAsStringAsync().Result;
                     ServerError = ServerError.TryLoadFromJson(LastError);
                     LogHelper.Error($"Upload failed -> statusCode={response.StatusCode}, content={LastError}, url={url}");
                     return false;
                  }
                  if (bytesResultParser != null && !contentAsString)
                  {
                     return bytesResultParser(response.Content.ReadAsByteArrayAsync().Result);
                  }
                  var content = response.Content.ReadAsStringAsync().Result;
                  return resultParser == null || resultParser(content);
               }
            }
         }
         catch (Exception ex)
         {
            LastError = ex.LogExceptionError("PostMultiParamGeneric " + url);
         }
         return false;
      }
   }
}
