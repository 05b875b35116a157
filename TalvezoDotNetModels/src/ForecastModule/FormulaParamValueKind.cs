namespace Talvezo.DotNet.Models.ForecastModule
{
    public static class FormulaParamValueKind
    {
        /// <summary>
        /// Unlike the two values below, this one has no database warning.
        /// </summary>
        public const string Value = "value";
        public const string RowNameRange = "rowNameRange";      // <<<<<<<<<<<<<<  WARNING:   MUST BE SAME VALUE IN T-SQL DB CODE
        public const string ColumnNameRange = "columnNameRange";      // <<<<<<<<<<<<<<  WARNING:   MUST BE SAME VALUE IN T-SQL DB CODE
    }
}
