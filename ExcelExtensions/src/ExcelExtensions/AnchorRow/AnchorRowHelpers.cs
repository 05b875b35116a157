namespace ExcelExtensions.AnchorRow
{
    /// <summary>
    /// Pure helpers for the dynamic-range AnchorRow concept, kept free of
    /// COM types so they can be tested directly.
    /// </summary>
    public static class AnchorRowHelpers
    {
        /// <summary>
        /// Minimum row count the AnchorRow guarantee enforces.
        /// </summary>
        public const int AnchorMinRows = 2;

        /// <summary>
        /// Decides the effective row count after zero-suppression. A negative
        /// request is treated as 0. With the AnchorRow flag OFF, or when at
        /// least <see cref="AnchorMinRows"/> rows are requested, the request is
        /// returned unchanged; otherwise <see cref="AnchorMinRows"/> is returned.
        /// </summary>
        /// <param name="requestedRows">Row count the caller asked the table to resize to.</param>
        /// <param name="anchorFlagEnabled">Whether the AnchorRow flag is ON.</param>
        public static int ComputeEffectiveRows(int requestedRows, bool anchorFlagEnabled)
        {
            // Negative requests are clamped first. For example, -3 becomes 0, and then becomes 2
            // if the flag is ON.
            if (requestedRows < 0)
            {
                requestedRows = 0;
            }
            // With the flag ON, 3 stays 3 and 1 becomes 2. With the flag OFF, 1 stays 1 and 0
            // stays 0.
            if (!anchorFlagEnabled || requestedRows >= AnchorMinRows)
            {
                return requestedRows;
            }
            return AnchorMinRows;
        }
    }
}
