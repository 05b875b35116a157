/*
 * Declares conversion in both directions between forecast-module function text and its
 * ForecastModuleFunction model. It also covers formula normalizing and checking whether two
 * formulas are equivalent in representation by comparing canonical forms.
 */
using System.Collections.Generic;
using Talvezo.DotNet.Models.ForecastModule;

namespace Talvezo.DotNet.Infra.Abstracts
{
    public interface IForecastModuleFunctionParser
    {
        string GetFunction(ForecastModuleFunction functionModel, Dictionary<string, string> paramsValuesMap = null, bool normalize = false);
        ForecastModuleFunction ParseFunction(string function);
        string NormalizeParamForNameRange(string param);
        string NormalizeFormula(string formula);
        string CanonicalizeFormulaForRepresentationCompare(string formula, string sameSheetName = null);
        /// <summary>
        /// Like the canonicalizing member, this takes an optional sheet name that defaults to null.
        /// </summary>
        bool AreFormulasRepresentationEquivalent(string formulaA, string formulaB, string sameSheetName = null);
    }
}
