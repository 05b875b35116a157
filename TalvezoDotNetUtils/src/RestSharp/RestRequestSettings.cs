/*
 * Options read by RestRequestEx when it builds a request; being a struct, it is copied on
 * assignment, and Clone gives a new value with the same two fields.
 */
namespace Talvezo.DotNet.Utils.RestSharp
{
    public struct RestRequestSettings
    {
        public string RestRequestTraceFormat { get; set; }
        
        public bool AllowRestRequestCompression { get; set; }

        public RestRequestSettings Clone()
        {
            return new RestRequestSettings()
            {
                AllowRestRequestCompression = this.AllowRestRequestCompression,
                RestRequestTraceFormat = this.RestRequestTraceFormat
            };
        }
    }
}
