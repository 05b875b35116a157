namespace SyncInterfaces.Models
{
    /// <summary>
    /// Shared scenario names; the fields are not readonly, so any assignment changes them for every
    /// reader.
    /// </summary>
    public static class DocumentScenarios
    {
        public static string Budget = "Budget";
        public static string Forecast = "Forecast";
        public static string Actuals = "Actuals";
        public static string None = "None";
    }
}
