namespace Talvezo.DotNet.Utils.RestSharp
{
    public interface IRestClientContextInfo
    {
        bool OverrideLogCalls { get; set; }

        bool RetryOn404 { get; set; }

        bool RetryOnBadGateWay { get; set; }
    }
}
