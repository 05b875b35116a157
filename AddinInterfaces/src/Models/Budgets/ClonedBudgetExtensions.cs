/*
 * Builds a new ClonedBudget by copying only Id, Name, Range and WorksheetName from any cloned
 * report.
 */
using AddinInterfaces.Models.Reports;

namespace AddinInterfaces.Models.Budgets
{
    public static class ClonedBudgetExtensions
    {
        public static ClonedBudget CreateFromClonedReport(this ClonedReport clonedBudget)
        {
            return new ClonedBudget {Id = clonedBudget.Id, Name= clonedBudget.Name,Range = clonedBudget.Range, WorksheetName = clonedBudget.WorksheetName};
        }
    }
}
