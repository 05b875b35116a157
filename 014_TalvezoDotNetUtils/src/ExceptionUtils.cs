using Talvezo.DotNet.Utils.Logging;
using Microsoft.Extensions.Logging;
using System;

namespace Talvezo.DotNet.Utils
{

    public static class ExceptionUtils
    {

        public static string LogExceptionError(this Exception exception, string msg, ILogger logger = null, bool stackTrace = true)
        {
            // There is no separator before "StackTrace=", so it directly follows the message text.
            string logMsg = msg + " message=" + exception.Message + ((stackTrace) ? ("StackTrace=" + exception.StackTrace) : "");
            if (logger != null)
            {
                logger.LogError(logMsg);
            }
            else
            {
                // Without an explicit logger the message goes to the shared LogHelper.
                LogHelper.Error(logMsg);
            }
            // The composed text is returned so callers can reuse it, for example as an error
            // message.
            return logMsg;
        }
        public static string LogExceptionWarn(this Exception exception, string msg, ILogger logger = null, bool stackTrace = true)
        {

            string logMsg = msg + " message=" + exception.Message + ((stackTrace) ? ("StackTrace=" + exception.StackTrace) : "");
            if (logger != null)
            {
                logger.LogWarning(logMsg);
            }
            else
            {
                LogHelper.Warn(logMsg);
            }
            return logMsg;
        }

        public static string LogExceptionDebug(this Exception exception, string msg, ILogger logger = null, bool stackTrace = true)
        {
            string logMsg = msg + " message=" + exception.Message + ((stackTrace) ? ("StackTrace=" + exception.StackTrace) : "");
            if (logger != null)
            {
                logger.LogDebug(logMsg);
            }
            else
            {
                LogHelper.Debug(logMsg);
            }
            return logMsg;
        }
    }
}
