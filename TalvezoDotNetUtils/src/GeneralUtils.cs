/*
 * Groups small HTTP helpers around a blocking multipart file upload. UploadMultiPart builds its
 * own handler and client for each call, then adds cookies, an optional CSRF header and an optional
 * trace-id header. It posts the file and reports the outcome in a MultiParamResultHttp instead of
 * throwing. BuildTraceId supplies the trace header, which is also stored in TraceContext.Current.
 */
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.RestSharp;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace Talvezo.DotNet.Utils
{
    public static class GeneralUtils
    {

        public static string APPLICATION_JSON = "application/json";
        public static string HTTP_GET = "GET";
        public static string HTTP_POST = "POST";
        public static string HTTP_PUT = "PUT";

        /// <summary>
        /// Builds a per-request trace-id from the host-supplied format (e.g. <c>"{0}"</c>
        /// or <c>"{0}.clientCode"</c>). The single <c>{0}</c> placeholder is replaced by a new
        /// GUID. Returns <c>null</c> when the format is missing/invalid so callers can skip the
        /// header entirely. The format is expected to come from configuration, never hardcoded.
        /// </summary>
        public static string BuildTraceId(string format)
        {
            // Null, empty or whitespace-only formats yield null, which UploadMultiPart treats as
            // no trace header.
            if (format == null || format.Trim().Length == 0)
                return null;
            string traceId;
            try
            {
                // The GUID is in its default 36-character hyphenated form, so "{0}.clientCode"
                // gives that GUID followed by ".clientCode"; a format naming {1} or with an
                // unbalanced brace throws FormatException and becomes null.
                traceId = string.Format(format, Guid.NewGuid().ToString());
            }
            catch (FormatException)
            {
                return null;
            }
            // Guard against CR/LF so a misconfigured format can never inject a header.
            return (traceId.IndexOf('\r') >= 0 || traceId.IndexOf('\n') >= 0) ? null : traceId;
        }

        /// <summary>Header name carrying the per-request trace/correlation id.</summary>
        public const string TraceIdHeaderName = "X-Trace-id";

        //https://stackoverflow.com/a/15067212
        public static string GetWin32ErrorAsString(int iErr)
        {
            // Win32Exception looks up the system message for the code, giving text shaped like
            // "err=<system message>, code=5".
            return $"err={new Win32Exception(iErr).Message}, code={iErr}";

        }

        public static string GetAuthorization(string basicAuthUser, string basicAuthPassword)
        {
            // Returns only the Base64 of "user:password" in ASCII, without a "Basic " scheme
            // prefix; under ASCII encoding any non-ASCII character becomes '?'.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes($"{basicAuthUser}:{basicAuthPassword}"));
        }

        public const string CeleryIdHeaderName = "celery-id";


        public static MultiParamResultHttp UploadMultiPart(string filePath, string serverUrl, string endPoint, IWebProxy webProxy,
            AuthenticationHeaderValue authenticationHeaderValue, CookieCollection cookieCollection, string csrfToken,
            string fileNameParam, string contextType, string traceFormat = null)
        {

            // Starts as a failure with HttpCode 0; only the success branch sets Success to true.
            var resultToReturn = MultiParamResultHttp.Create();
            LogHelper.Info("Uploading " + filePath + " to " + serverUrl + " " + endPoint);
            string content = "";
            try
            {
                Uri baseAddress = new Uri(serverUrl);

                //see https://github.com/dotnet/standard/issues/475
                var cookieContainer = new CookieContainer();
                // The handler owns the cookie container filled further down, and both handler and
                // client are disposed when the call ends, so no connection is kept between
                // uploads.
                using (var httpClientHandler = new HttpClientHandler { UseCookies = true, CookieContainer = cookieContainer })
                {
                    //see https://github.com/dotnet/runtime/issues/59182#issuecomment-963809023
                    httpClientHandler.UseProxy = webProxy != null;
                    // Together with UseProxy above, a null proxy turns proxying off entirely
                    // instead of falling back to the system proxy.
                    httpClientHandler.Proxy = webProxy;


                    using (var httpClient = new HttpClient(httpClientHandler) { BaseAddress = baseAddress })
                    {
                        httpClient.DefaultRequestHeaders.Authorization = authenticationHeaderValue;


                        //see https://stackoverflow.com/questions/26281845/text-boxes-built-in-referer-and-or-referrer-header
                        httpClient.DefaultRequestHeaders.Referrer = baseAddress;

                        // Per-request trace-id. Format comes from the
                        // host's config; when null no header is sent.
                        var traceHeader = GeneralUtils.BuildTraceId(traceFormat);
                        // A built trace id goes on every request of this client and is also
                        // recorded in TraceContext.Current.
                        if (traceHeader != null)
                        {
                            httpClient.DefaultRequestHeaders.TryAddWithoutValidation(GeneralUtils.TraceIdHeaderName, traceHeader);
                            TraceContext.Current = traceHeader;
                        }

                        //see https://stackoverflow.com/questions/43648097/net-core-httpclient-downloasysstreamasync-times-out-at-100-seconds
                        httpClient.Timeout = TimeSpan.FromMinutes(30);

                        var multiFormDataContent = new MultipartFormDataContent()
                        {
                            RestUtils.AddContentDispositionParam("application/json","Accept" ),
                             RestUtils.AddContentDispositionParam("application/x-www-form-urlencoded","Content-Type" ),
                            RestUtils.AddContentDispositionParam(filePath,fileNameParam )
                        };

                        // A null cookieCollection makes CookieContainer.Add throw
                        // ArgumentNullException, which the outer catch turns into a failed result.
                        cookieContainer.Add(cookieCollection);

                        // FileShare.ReadWrite lets the file be opened even while another process
                        // has it open for writing.
                        using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            var fileDataContent = new StreamContent(fs);
                            // The CSRF token goes on the headers of the whole multipart content,
                            // not on the client defaults.
                            if (!csrfToken.IsNullOrWhiteSpace())
                            {
                                multiFormDataContent.Headers.Add("X-CSRFToken", csrfToken);
                            }
                            // Content-Type comes from the caller's contextType, and the
                            // Content-Disposition names the form field "file" and uses the full
                            // path as the filename.
                            fileDataContent.Headers.Add("Content-Type", contextType);
                            fileDataContent.Headers.Add("Content-Disposition", $"form-data; name=\"file\"; filename=\"{filePath}\"");
                            multiFormDataContent.Add(fileDataContent, fileNameParam, Path.GetFileName(filePath));

                            // Blocking on .Result holds the calling thread until the response
                            // arrives; a failure surfaces as AggregateException and lands in the
                            // outer catch.
                            var res = httpClient.PostAsync(endPoint, multiFormDataContent).Result;
                            if (res.Content != null)
                            {
                                // The body is read for failures too, so it can be logged and
                                // returned as the error text.
                                var s = res.Content.ReadAsStringAsync().Result;// Lets do something with response.
                                content += s;
                            }
                            if (!res.IsSuccessStatusCode)
                            {

                                // On a non-success status the code and body go into HttpCode and
                                // ErrorMsgHttp, and Success stays false.
                                LogHelper.Error($"Upload Failed -> statusCode={res.StatusCode}, content={content},  file={filePath}");
                                resultToReturn.HttpCode = res.StatusCode;
                                resultToReturn.ErrorMsgHttp = content;
                                return resultToReturn;
                            }
                            else
                            {
                                // Only Success is set on this path; HttpCode keeps its default 0
                                // and the response body is not copied into the result.
                                resultToReturn.Success = res.IsSuccessStatusCode;
                                return resultToReturn;
                            }
                        }
                    }
                }


            }
            catch (Exception e)
            {
                // Any exception, such as a bad URL, a missing file or a timeout, is stored by its
                // message with HttpCode still 0, which HasInternetConnection reads as no
                // connection.
                resultToReturn.ErrorMsgHttp = e.Message;
                e.LogExceptionError("Error in upload file " + filePath);
            }

            return resultToReturn;
        }
    }
}
