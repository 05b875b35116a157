/*
 * A budget request that adds nothing to the report request it extends.
 */
using System.Runtime.Serialization;
using AddinInterfaces.Models.Reports;

namespace AddinInterfaces.Models.Budgets
{
    [DataContract]
    public class BudgetCommandsRequest : ReportsCommandsRequest
    {
    }
}
