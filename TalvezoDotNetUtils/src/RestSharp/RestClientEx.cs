/*
 * Extends RestSharp's RestClient so every request sent through it can be logged and reported to an
 * IOperationsNotify observer. Execute and ExecuteEx both run ExecuteInternal, and the async
 * ExecuteTaskAsyncEx repeats the same steps. Each call logs first, calls Begin with the request's
 * Resource, runs the base execution, then calls Success or Fail according to IsSuccessful.
 */
using System.Threading;
using System.Threading.Tasks;
using Talvezo.DotNet.Utils.Interface;
using Talvezo.DotNet.Utils.Logging;
using RestSharp;

namespace Talvezo.DotNet.Utils.RestSharp
{
    public class RestClientEx : RestClient
    {
        public RestClientEx()
        {
        }

        public RestClientEx(System.Uri baseUrl): base(baseUrl)
        {
        }

        public RestClientEx(string baseUrl): base(baseUrl)
        {
        }

        /// <summary>
        /// Optional; when null, every notification is skipped.
        /// </summary>
        public IOperationsNotify OperationsNotify { get; set; }

        /// <summary>
        /// Master switch for outbound logging, false by default; a per-call context can only
        /// suppress logging further.
        /// </summary>
        public bool LogCalls { get; set; }

        public IRestResponse ExecuteEx(IRestRequest request, IRestClientContextInfo context = null)
        {
            return ExecuteInternal(request, context);
        }

        private IRestResponse ExecuteInternal(IRestRequest request, IRestClientContextInfo context)
        {
            LogOutBound(request, context);

            OperationsNotify?.Begin(request.Resource);

            // The notifier receives the same Resource string that was passed to Begin.
            var url = request.Resource;
            var response = base.Execute(request);
            
            if (response.IsSuccessful())
            {
                OperationsNotify?.Success(url);
            }
            else
            {
                OperationsNotify?.Fail(url);
            }

            return response;
        }

        private void LogOutBound(IRestRequest request, IRestClientContextInfo context)
        {
            if (LogCalls)
            {
                // Both conditions must hold, e.g. LogCalls true with a context whose
                // OverrideLogCalls is false logs nothing.
                if (context == null || context.OverrideLogCalls)
                {
                    // LogHelper.Info throws when LogHelper.InitLogger has not run, so turning on
                    // LogCalls needs logging initialised first.
                    LogHelper.Info($"OutBound -> {request.Resource}");
                }
            }
        }

        public virtual async Task<IRestResponse> ExecuteTaskAsyncEx(IRestRequest request, 
                                                                    CancellationToken token,
                                                                    IRestClientContextInfo context = null)
        {
            LogOutBound(request, context);

            OperationsNotify?.Begin(request.Resource);

            var url = request.Resource;
            // If the base call throws, neither Success nor Fail is reported.
            var response = await base.ExecuteAsync(request, token);
            
            if (response.IsSuccessful())
            {
                OperationsNotify?.Success(url);
            }
            else
            {
                OperationsNotify?.Fail(url);
            }

            return response;
        }

        /// <summary>
        /// Overriding Execute routes plain Execute calls through the same logging and notification,
        /// with no context.
        /// </summary>
        public override IRestResponse Execute(IRestRequest request)
        {
            return ExecuteInternal(request, null);
        }
    }
}
