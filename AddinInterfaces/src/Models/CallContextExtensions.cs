/*
 * Null-tolerant readers of the file ids held by a context; any missing link yields null.
 */
using AddinInterfaces.Interfaces;

namespace AddinInterfaces.Models
{
    public static class CallContextExtensions
    {
        public static int? FileBoxId(this ICallContext callContext)
        {
            return callContext?.File?.Document?.id;
        }

        public static int? FileVersionId(this ICallContext callContext)
        {
            var res = callContext?.File?.DocumentVersionId;
            // A version id of 0 is reported as null rather than as version 0.
            return res == 0 ? (int?)null : res;
        }
    }
}
