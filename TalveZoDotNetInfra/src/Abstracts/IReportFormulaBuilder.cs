/*
 * Declares turning a report formula model into formula text for a worksheet, with a leading equals
 * sign unless turned off.
 */
using Talvezo.DotNet.Models.ReportBuilder;

namespace TalveZo.DotNet.Infra.Abstracts
{
    public interface IReportFormulaBuilder<in T> where T : class
    {
        string BuildFormula(T worksheet, ReportBuilderFormula formula, int reportId, string reportKind, bool useEqualsPrefix = true);
    }
}
