/*
 * Four scenario names as string constants; None is the text "None", not null.
 */
namespace Talvezo.DotNet.Models
{
    public static class DocumentScenarios
    {
        public const string Budget = "Budget";

        public const string Forecast = "Forecast";

        public const string Actuals = "Actuals";

        public const string None = "None";
    }
}
