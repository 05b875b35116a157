/*
 * Default context: outbound logging allowed, retry on bad gateway on, retry on 404 off.
 */
namespace Talvezo.DotNet.Utils.RestSharp
{
    public class RestClientContextInfo : IRestClientContextInfo
    {
        public bool OverrideLogCalls { get; set; } = true;

        public bool RetryOn404 { get; set; }
        
        public bool RetryOnBadGateWay { get; set; } = true;
    }
}
