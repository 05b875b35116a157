/*
 * Turns a structured ReportBuilderFormula into spreadsheet formula text: the function name
 * followed by its parameters, in order, inside parentheses. Address parameters become offset
 * addresses on report or budget named ranges, and formula parameters recurse. The report or budget
 * provider is chosen by reportKind, and the offset address provider resolves the range name on the
 * worksheet.
 */
#region

using System;
using System.Linq;
using System.Text;
using TalveZo.DotNet.Infra.Abstracts;
using Talvezo.DotNet.Models.ReportBuilder;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Logging;
using Microsoft.Extensions.Logging;
using static Talvezo.DotNet.Utils.Extensions.StringUtils;
using static Talvezo.DotNet.Utils.Extensions.CollectionUtils;

#endregion

namespace TalveZo.Dotnet.Infra.Services
{
    public class ReportFormulaBuilder<T> : IReportFormulaBuilder<T> where T : class
    {
        private const string EqualsLiteral = "=";
        private const string OpenParenthesisLiteral = "(";
        private const string CloseParenthesisLiteral = ")";
        private const string CommaLiteral = ",";
        private const string OffsetOperator = "OFFSET";

        private readonly IReportNameRangesProvider _reportNameRangesProvider;
        private readonly IBudgetNameRangesProvider _budgetNameRangesProvider;
        private readonly IOffsetAddressProvider<T> _offsetAddressProvider;

        public ReportFormulaBuilder(IReportNameRangesProvider reportNameRangesProvider, IBudgetNameRangesProvider budgetNameRangesProvider, IOffsetAddressProvider<T> offsetAddressProvider)
        {
            _reportNameRangesProvider = reportNameRangesProvider;
            _budgetNameRangesProvider = budgetNameRangesProvider;
            _offsetAddressProvider = offsetAddressProvider;
        }

        /// <summary>
        /// Parameters are concatenated with no separator of their own, so commas must come as
        /// delimiter parameters. Example: Function "SUM" with parameters value 1, delimiter ",",
        /// value 2 gives "=SUM(1,2)". Nested formulas are built without the equals sign. Returns
        /// null for a null formula or on any exception, such as null Parameters.
        /// </summary>
        public string BuildFormula(T worksheet, ReportBuilderFormula formula, int reportId, string reportKind, bool useEqualsPrefix = true)
        {
            if (formula == null)
            {
                return null;
            }

            var formulaStr = new StringBuilder();
            try
            {
                if (useEqualsPrefix)
                {
                    formulaStr.Append(EqualsLiteral);
                }

                formulaStr.Append(formula.Function);
                formulaStr.Append(OpenParenthesisLiteral);

                foreach (var parameter in formula.Parameters)
                {
                    string parameterStr = null;
                    // Parameters with no type, an unknown type or a null result add nothing,
                    // because appending a null string does nothing.
                    if (parameter.Type.IsNullOrWhiteSpace())
                    {
                        continue;
                    }

                    switch (parameter.Type)
                    {
                        case "address":
                            parameterStr = BuildSource(worksheet, parameter.Address, reportId, reportKind);
                            break;
                        case "delimiter":
                            if (!parameter.Delimiter.IsNullOrWhiteSpace())
                            {
                                parameterStr = parameter.Delimiter;
                            }

                            break;
                        case "formula":
                            // A failed nested build returns null and is dropped silently instead
                            // of failing the outer formula.
                            parameterStr = BuildFormula(worksheet, parameter.Formula, reportId, reportKind, false);
                            break;
                        case "value":
                            if (parameter.Value != null)
                            {
                                parameterStr = parameter.Value.ToString();
                            }

                            break;
                    }

                    formulaStr.Append(parameterStr);
                }

                formulaStr.Append(CloseParenthesisLiteral);

                return formulaStr.ToString();
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, $"{GetType().Name}.BuildFormula - Failed!");
                return null;
            }
        }

        /// <summary>
        /// Needs RefId and both offsets, otherwise returns null. Kind "row" picks the row name
        /// range and any other kind picks the column one; an empty name yields null instead of an
        /// address.
        /// </summary>
        private string BuildSource(T worksheet, ReportBuilderFormulaAddress source, int reportId, string reportKind)
        {
            if (source == null || source.RefId.IsNullOrEmpty() || !source.ColumnOffset.HasValue || !source.RowOffset.HasValue)
            {
                return null;
            }

            var nameRange = source.Kind == "row" ? GetRowNameRange(source, reportId, reportKind)  : GetColumnNameRange(source, reportId, reportKind);

            return !string.IsNullOrEmpty(nameRange) ? _offsetAddressProvider.GetOffsetAddress(worksheet, nameRange, source) : null;
        }

        /// <summary>
        /// reportKind "report" uses the report provider; any other value, null included, uses the
        /// budget provider with reportId passed as the budget id.
        /// </summary>
        private string GetRowNameRange(ReportBuilderFormulaAddress source, int reportId, string reportKind)
        {
            return reportKind == "report" ? _reportNameRangesProvider.GetReportRowNameRange(reportId, source?.RefId) 
                : _budgetNameRangesProvider.GetBudgetRowNameRange(reportId, source?.RefId);
        }

        private string GetColumnNameRange(ReportBuilderFormulaAddress source, int reportId, string reportKind)
        {
            return reportKind == "report" ? _reportNameRangesProvider.GetReportColumnNameRange(reportId, source?.RefId) 
                : _budgetNameRangesProvider.GetBudgetColumnNameRange(reportId, source?.RefId);
        }
    }
}
