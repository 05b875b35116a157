namespace Talvezo.DotNet.Models.ForecastModule
{
    public static class ForecastModuleActions
    {
        /// <summary>
        /// Values are matched as exact text.
        /// </summary>
        public const string PasteFormula = "PasteFormula";        // <<<<<<<<<<<<<<  WARNING:   MUST BE SAME VALUE IN T-SQL DB CODE
        public const string DoNothing = "DoNothing";            // <<<<<<<<<<<<<<  WARNING:   MUST BE SAME VALUE IN T-SQL DB CODE
    }
}
