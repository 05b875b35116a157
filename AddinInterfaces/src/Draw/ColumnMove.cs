namespace AddinInterfaces.Draw
{
    /// <summary>
    /// Represents a column move operation.
    /// </summary>
    public readonly struct ColumnMove
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnMove"/> struct.
        /// </summary>
        /// <param name="from">The source column index (0-based).</param>
        /// <param name="to">The target column index (0-based).</param>
        public ColumnMove(int from, int to)
        {
            From = from;
            To = to;
        }

        /// <summary>
        /// Gets the source column index (0-based).
        /// </summary>
        public int From { get; }

        /// <summary>
        /// Gets the target column index (0-based).
        /// </summary>
        public int To { get; }
    }
}
