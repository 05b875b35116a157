/*
 * Null-tolerant readers of a client context: a null context allows logging but does not ask for
 * retries on 404.
 */
namespace Talvezo.DotNet.Utils.RestSharp
{
    public static class RestClientContextInfoHelpers
    {
        public static bool IsOverrideLogs(this IRestClientContextInfo context)
        {
            return context == null || context.OverrideLogCalls;
        }

        public static bool IsRetryOn404(this IRestClientContextInfo context)
        {
            // The property pattern fails for null, so only a non-null context with RetryOn404 set
            // returns true.
            return context is {RetryOn404: true};
        }
    }
}
