/*
 * Extension methods that log an exception at error, warning or debug level and return the text
 * they logged. Each builds the same message and sends it to the supplied ILogger when one is
 * given, or to LogHelper otherwise. Each can also rethrow the exception after logging.
 */
using Talvezo.DotNet.Utils.Logging;
using Microsoft.Extensions.Logging;
using System;

namespace Talvezo.DotNet.Utils
{

    public static class ExceptionUtils
    {

        public static string LogExceptionError(this Exception exception, string msg = null, ILogger logger = null, bool stackTrace = true, bool throwException = false)
        {
            // A null msg adds nothing, so the text starts with " message="; the trace follows the
            // message with no separator, e.g. "load message=boomStackTrace=   at ...".
            string logMsg = msg + " message=" + exception.Message + ((stackTrace) ? ("StackTrace=" + exception.StackTrace) : "");
            if (logger != null)
            {
                logger.LogError(logMsg);
            }
            else
            {
                LogHelper.Error(logMsg);
            }
            // The message is built and logged before the throw, so the return value is reached
            // only when throwException is false.
            if (throwException)
                throw exception;
            return logMsg;
        }
        public static string LogExceptionWarn(this Exception exception, string msg = null, ILogger logger = null, bool stackTrace = true, bool throwException = false)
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
            if (throwException)
                throw exception;
            return logMsg;
        }

        public static string LogExceptionDebug(this Exception exception, string msg = null, ILogger logger = null, bool stackTrace = true, bool throwException = false)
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
            if (throwException)
                throw exception;
            return logMsg;
        }
    }
}
