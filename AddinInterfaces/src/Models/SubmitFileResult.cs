using System;

namespace AddinInterfaces.Models
{
    /// <summary>
    /// Why a file submit failed - drives what the user is told happened and what they
    /// can do next.
    /// </summary>
    public enum SubmitFailureReason
    {
        /// <summary>
        /// No failure. Never carried by a failed result.
        /// </summary>
        None = 0,

        /// <summary>
        /// The submitted data is not compatible with the current schema.
        /// </summary>
        SchemaOutOfSync = 1,

        /// <summary>
        /// The current version is locked, so the save was redirected to the next version.
        /// </summary>
        RedirectedToNextVersion = 2,

        /// <summary>
        /// The period is locked.
        /// </summary>
        LockedPeriod = 3,

        /// <summary>
        /// A dimension is locked.
        /// </summary>
        LockedDimensionTag = 4,

        /// <summary>
        /// No file version could be located on the server.
        /// </summary>
        FilesBoxNotReady = 5,

        /// <summary>
        /// A transient server-side lock.
        /// </summary>
        LockedFileBox = 6,

        /// <summary>
        /// Something failed on the client.
        /// </summary>
        ClientError = 7,

        /// <summary>
        /// Anything else.
        /// </summary>
        Unknown = 8,

        /// <summary>
        /// The OfficeJs Source Org doesn't behave as expected
        /// </summary>
        OfficeJsOrg = 9,
    }

    public static class SubmitFailureReasonExtensions
    {
        /// <summary>
        /// True when this failure reflects a lock (or a block built on top of one), so
        /// imports can stop and queue the file for a later retry instead of treating the
        /// result as final.
        /// </summary>
        public static bool IsServerLock(this SubmitFailureReason reason)
        {
            // OfficeJsOrg counts as a lock, so such failures are queued for retry like the real
            // locks.
            return reason == SubmitFailureReason.LockedPeriod
                || reason == SubmitFailureReason.LockedDimensionTag
                || reason == SubmitFailureReason.LockedFileBox
                || reason == SubmitFailureReason.OfficeJsOrg;
        }
    }

    /// <summary>
    /// Outcome of submitting a file, with a reason when it didn't succeed.
    /// Converts implicitly to bool, so existing "if (!Submit(...))" checks keep compiling
    /// unchanged while the new reason-aware callers inspect Result.Reason.
    /// </summary>
    public class SubmitFileResult
    {
        public bool Success { get; set; }

        public SubmitFailureReason Reason { get; set; }

        public string Message { get; set; }

        public static SubmitFileResult Ok()
        {
            return new SubmitFileResult { Success = true, Reason = SubmitFailureReason.None };
        }

        public static SubmitFileResult Fail(SubmitFailureReason reason, string message = null)
        {
            // Keeps Success and Reason consistent: a failure always carries a real reason.
            if (reason == SubmitFailureReason.None)
                throw new ArgumentOutOfRangeException(nameof(reason), "A failed result needs a reason other than None.");

            return new SubmitFileResult { Success = false, Reason = reason, Message = message };
        }

        public static implicit operator bool(SubmitFileResult result)
        {
            // A null result converts to false, so a missing result reads as a failed submit.
            return result != null && result.Success;
        }

        // Lets this object drop into places a bool is expected, e.g. String.Concat,
        // which otherwise falls back to the type name when the value is printed.
        public override string ToString()
        {
            return Success.ToString();
        }
    }
}
