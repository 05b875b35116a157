using AddinInterfaces.AgentChannels.Models;

namespace AddinInterfaces.AgentChannels
{
    /// <summary>
    /// The overrun guard's decision + output, extracted so it is unit-testable.
    /// Pure logic, no Excel: the caller serializes the wire envelope and hands
    /// the length here; the outcome is a terminal <see cref="AgentCommandResponse"/>.
    /// </summary>
    public static class OutboxGuard
    {
        /// <summary>
        /// Post cap on serialized chars per response, leaving room for the
        /// requestId/commandId/fileName/stage envelope fields.
        /// </summary>
        public const int MaxOutboxChars = 32000;

        public static bool IsOverCap(int serializedLength, int maxChars)
        {
            // The check is strictly greater than, so a response of exactly maxChars is still
            // delivered.
            return serializedLength > maxChars;
        }

        /// <summary>
        /// Structured content_too_large failure for a result that would overrun the
        /// caller's reply, instead of delivering an oversized envelope.
        /// </summary>
        public static AgentCommandResponse BuildContentTooLarge(AgentCommandResponse original, int serializedLength, int maxChars)
        {
            // The original result is dropped; the Failed response carries only the echoed ids, so
            // it fits well under the cap.
            return AgentCommandResponse.Failed(
                Cap(original.RequestId),
                Cap(original.CommandId),
                Cap(original.FileName),
                original.Sequence,
                AgentErrorCode.ContentTooLarge,
                $"Response was {serializedLength} chars, over the {maxChars}-char cell limit; " +
                "narrow the request or page it with cursor/maxCells.");
        }

        // Defensive cap on caller-controlled echoes.
        private static string Cap(string s) { return !string.IsNullOrEmpty(s) && s.Length > 256 ? s.Substring(0, 256) : s; }
    }
}
