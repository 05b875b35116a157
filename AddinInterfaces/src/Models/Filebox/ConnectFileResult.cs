using System.Net;

namespace AddinInterfaces.Models.Filebox
{
    /// <summary>
    /// The outcome of connecting a file. It can only be built through Success, Rejected and Failed,
    /// and its only mutable state is IdentityRestoreFailed.
    /// </summary>
    public sealed class ConnectFileResult
    {
        public const int ServerErrorMaxLength = 255;

        private ConnectFileResult(
            bool connected,
            ConnectFileFailure failure,
            int fileboxId,
            HttpStatusCode? httpCode,
            string serverError,
            string serverErrorCode = null)
        {
            Connected = connected;
            Failure = failure;
            FileboxId = fileboxId;
            HttpCode = httpCode;
            ServerError = Cap(serverError);
            ServerErrorCode = serverErrorCode;
        }

        public bool Connected { get; }
        public ConnectFileFailure Failure { get; }
        public int FileboxId { get; }

        public HttpStatusCode? HttpCode { get; }

        public string ServerError { get; }
        public string ServerErrorCode { get; }

        /// <summary>
        /// This depends on the declared order of ConnectFileFailure: every value declared before
        /// UploadRejected counts as retry-safe. A rejection counts only with a 4xx code other than
        /// 408. For example, 404 gives true, while 408, 500 and no code give false.
        /// </summary>
        public bool RetrySafe => Failure switch
        {
            < ConnectFileFailure.UploadRejected => true,
            ConnectFileFailure.UploadRejected => HttpCode is HttpStatusCode code
                && (int)code >= 400 && (int)code < 500 && code != HttpStatusCode.RequestTimeout,
            _ => false,
        };

        public static ConnectFileResult Success(int fileboxId)
        {
            return new ConnectFileResult(true, ConnectFileFailure.None, fileboxId, null, null, null);
        }

        public static ConnectFileResult Rejected(HttpStatusCode? httpCode, string serverError, int fileboxId = 0, string serverErrorCode = null)
        {
            return new ConnectFileResult(
                false,
                ConnectFileFailure.UploadRejected,
                fileboxId,
                httpCode is null || (int)httpCode.Value == 0 ? null : httpCode,
                serverError,
                serverErrorCode);
        }

        public static ConnectFileResult Failed(ConnectFileFailure failure)
        {
            return new ConnectFileResult(false, failure, 0, null, null, null);
        }

        /// <summary>
        /// Once set, this is never cleared.
        /// </summary>
        public bool IdentityRestoreFailed { get; private set; }

        public void MarkIdentityRestoreFailed()
        {
            IdentityRestoreFailed = true;
        }

        private static string Cap(string value)
        {
            // The server text is cut to 255 characters, so a 300-character message keeps its first
            // 255 and shorter or null values pass through unchanged.
            return value is null || value.Length <= ServerErrorMaxLength
                ? value
                : value.Substring(0, ServerErrorMaxLength);
        }
    }
}
