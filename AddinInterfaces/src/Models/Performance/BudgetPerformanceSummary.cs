namespace AddinInterfaces.Models.Performance
{
    /// <summary>
    /// This class represents the performance summary for a budget report.
    /// </summary>
    public class BudgetPerformanceSummary : ReportPerformanceSummary
    {
    }
}
