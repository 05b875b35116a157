/*
 * A RestSharp request that, according to its settings, may ask for Brotli-compressed responses and
 * may receive a trace id, which is sent as the X-Trace-id header and stored in the process-wide
 * TraceContext.
 */
using Talvezo.DotNet.Utils;

namespace Talvezo.DotNet.Utils.RestSharp
{
    public class RestRequestEx : global::RestSharp.RestRequest
    {
        public RestRequestEx(string resource, global::RestSharp.Method method, RestRequestSettings settings) : base(
            resource, method)
        {
            if (settings.AllowRestRequestCompression)
            {
                AddHeader("Accept-Encoding", "br");
            }

            TraceId = GeneralUtils.BuildTraceId(settings.RestRequestTraceFormat);
            
            // When BuildTraceId returns null, no header is added and TraceContext keeps its
            // earlier value.
            if (TraceId != null)
            {
                AddHeader("X-Trace-id", TraceId);
                TraceContext.Current = TraceId;
            }
        }

        public IRestClientContextInfo ClientContextInfo { get; set; }

        public string TraceId { get; set; }
    }
}
