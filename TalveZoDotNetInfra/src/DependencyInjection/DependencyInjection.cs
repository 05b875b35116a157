/*
 * Registers the infra services with the DI container through an extension method on
 * IServiceCollection, called while the container is built. The name-range and sheet-name providers
 * keep no state and are shared as singletons.
 */
using TalveZo.DotNet.Infra.Abstracts;
using TalveZo.DotNet.Infra.Services;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Json;
using Microsoft.Extensions.DependencyInjection;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.Utils.Compression;
using Talvezo.DotNet.Utils.Extensions;
using Microsoft.Extensions.Logging;
using static Talvezo.DotNet.Utils.Extensions.StringUtils;
using static Talvezo.DotNet.Utils.Extensions.CollectionUtils;
using TalveZo.Dotnet.Infra.Services;
namespace TalveZo.Dotnet.Infra.DependencyInjection
{
    public static class DependencyInjection
    {

        public static void AddInfraDependencies(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<IReportNameRangesProvider, ReportNameRangesProvider>();
            serviceCollection.AddSingleton<IBudgetNameRangesProvider, BudgetNameRangesProvider>();
            // Scoped so each request gets its own instance, because FeaturesPermissions reads the
            // current request's query string in its constructor.
            serviceCollection.AddScoped<IFeaturesPermissions, FeaturesPermissions>();
            serviceCollection.AddSingleton<IWorksheetsNamesProvider, WorksheetsNamesProvider>();
        }
    }
}
