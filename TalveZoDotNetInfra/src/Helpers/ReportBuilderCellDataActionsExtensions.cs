using Talvezo.DotNet.Infra.Constants;
using Talvezo.DotNet.Models.ReportBuilder;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Json;

namespace Talvezo.DotNet.Infra.Helpers
{
    public static class ReportBuilderCellDataActionsExtensions
    {
        /// <summary>
        /// This function checks if the server action value can be reconstructed from the bundle.
        /// If the bundle already has the value - there is no need to add it to the project file.
        /// Improves performance on project upload.
        /// </summary>
        public static bool IsValueRedundant(this ReportBuilderCellDataActions cellDataActions) =>
            !cellDataActions.Formula.IsNullOrEmpty() && !cellDataActions.Formula.CanBeJson() &&
            (cellDataActions.Value?.ToString()).CanBeJson();
    }
}
