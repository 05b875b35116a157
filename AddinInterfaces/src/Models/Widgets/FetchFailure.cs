/*
 * Records why a fetch failed and how many requests it has used in the current refresh, so the
 * caller can decide whether to ask again. After chains failures by counting one request more than
 * the previous one. ForNewRefresh resets the count and the readiness wait but keeps the reason,
 * the retry flag and the error code.
 */
namespace AddinInterfaces.Models.Widgets
{
    public sealed class FetchFailure
    {
        public const int MaxRequestsPerRefresh = 2;

        public FetchFailure(string reason, bool retryable, bool keepsLoadedValue = false, int requests = 1,
            bool waitedForReadiness = false, string errorCode = null)
        {
            Reason = reason;
            Retryable = retryable;
            KeepsLoadedValue = keepsLoadedValue;
            Requests = requests;
            WaitedForReadiness = waitedForReadiness;
            ErrorCode = errorCode;
        }

        public static FetchFailure After(FetchFailure previous, string reason, bool retryable,
            bool keepsLoadedValue = false, bool waitedForReadiness = false, string errorCode = null)
        {
            return new FetchFailure(reason, retryable, keepsLoadedValue, (previous?.Requests ?? 0) + 1,
                waitedForReadiness, errorCode);
        }

        public string Reason { get; }
        public bool Retryable { get; }
        public string ErrorCode { get; }
        public bool KeepsLoadedValue { get; }
        public int Requests { get; }
        public bool WaitedForReadiness { get; }

        public bool AskAgainThisRefresh
        {
            // For example, a retryable first failure has Requests 1 and may ask again; After
            // raises it to 2, which reaches the cap of 2 and stops further requests.
            get { return Retryable && !WaitedForReadiness && Requests < MaxRequestsPerRefresh; }
        }

        public FetchFailure ForNewRefresh()
        {
            return new FetchFailure(Reason, Retryable, KeepsLoadedValue, 0, false, ErrorCode);
        }
    }
}
