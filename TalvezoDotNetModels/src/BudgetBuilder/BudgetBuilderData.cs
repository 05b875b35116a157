/*
 * Adds a budget cycle string, serialized as budget_cycle, to the members that ReportBuilderData
 * already carries.
 */
using System.Runtime.Serialization;
using Talvezo.DotNet.Models.ReportBuilder;
using Talvezo.DotNet.Utils.Extensions;

namespace Talvezo.DotNet.Models.BudgetBuilder
{
    [DataContract]
    public class BudgetBuilderData : ReportBuilderData
    {
        [DataMember(Name = "budget_cycle")]
        public string BudgetCycle { get; set; }
    }
}
