/*
 * A budget year defaulting to -1 and a cycle defaulting to null.
 */
namespace AddinInterfaces.Models.Budgets
{
    public class BudgetPeriodModel
    {
        public int BudgetYear { get; set; } = -1;
        public string? BudgetCycle { get; set; }
    }
}
