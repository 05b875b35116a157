/*
 * A cloned report variant labelled Budget Builder whose repair action is fixed to Remove by
 * override.
 */
using AddinInterfaces.Interfaces.Repair;
using AddinInterfaces.Models.Reports;

namespace AddinInterfaces.Models.Budgets
{
    public class ClonedBudget : ClonedReport
    {
        public override string ObjectType => "Budget Builder";

        public override RepairAction Action => RepairAction.Remove;
    }
}
