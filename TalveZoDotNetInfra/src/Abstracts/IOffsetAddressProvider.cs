/*
 * Declares resolving an offset address on a worksheet from a named range and a formula source
 * address.
 */
using Talvezo.DotNet.Models.ReportBuilder;

namespace TalveZo.DotNet.Infra.Abstracts
{
    public interface IOffsetAddressProvider<in T> where T : class
    {
        string GetOffsetAddress(T worksheet, string nameRange, ReportBuilderFormulaAddress source);
    }
}
