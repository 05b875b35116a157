using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Talvezo.DotNet.Infra.Constants;
using Talvezo.DotNet.Infra.Abstracts;
using Talvezo.DotNet.Infra.Helpers;
using Talvezo.DotNet.Models.ForecastModule;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using FunctionConstants = Talvezo.DotNet.Infra.Constants.FunctionConstants;

namespace Talvezo.DotNet.Infra.Services
{
    /// <summary>
    /// Builds and parses forecast function text, and compares formulas by representation rather
    /// than by exact text.
    /// </summary>
    public class ForecastModuleFunctionParser : IForecastModuleFunctionParser
    {
        // Anchored cell ref (A1, $A$1, $A1, A$1) — distinguishes a cell from a Name Range.
        private const string CellAnchoredPattern = @"^\$?([A-Z]+)\$?(\d+)$";
        private const string FunctionOpenBracket = "(";
        private const string FunctionCloseBracket = ")";
        private const string ParamSeparator = ",";
        private const string ParamBracketPrefix = "\"[";
        private const string ParamBracketSuffix = "]\"";
        private const string ParamSpaceReplacement = "_";

        /// <summary>
        /// Output shape is Formula(FunctionName,param1,value1,param2,value2...), so with Formula
        /// "DR.X", name "F" and one param p=3 it gives "DR.X(F,p,3)". Values are appended unquoted
        /// and unescaped.
        /// </summary>
        public string GetFunction(ForecastModuleFunction functionModel, Dictionary<string, string> paramsValuesMap = null, bool normalize = false)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(functionModel.Formula);
            sb.Append(FunctionOpenBracket);
            sb.Append(functionModel.FunctionName);
            foreach (FormulaParamAndValue param in functionModel.Params)
            {
                sb.Append(ParamSeparator);
                sb.Append(param.Param);

                // The default value from the function model.
                var paramValue = param.ParamValue?.Value;

                // A value in the params values map overrides the default value.
                if (paramsValuesMap != null &&
                    param.Param != null &&
                    paramsValuesMap.TryGetValue(param.Param, out var newParamValue))
                {
                    paramValue = newParamValue;
                }

                // A null value appends nothing, leaving an empty slot after the separator so pairs
                // stay aligned.
                sb.Append(ParamSeparator);
                sb.Append(paramValue);
            }
            sb.Append(FunctionCloseBracket);

            var functionResult = sb.ToString();

            // Normalizing only strips a leading "=" or "=@", so the result can be compared with a
            // cell formula as read back.
            if (normalize)
            {
                functionResult = NormalizeFormula(functionResult);
            }

            return functionResult;
        }

        /// <summary>
        /// Returns null when no function name or no arguments are found. The first argument is the
        /// function name and the rest are read as param/value pairs.
        /// </summary>
        public ForecastModuleFunction ParseFunction(string function)
        {
            var (baseFunction, parameters) = FormulaParser.ParseFormula(function);
            if (string.IsNullOrEmpty(baseFunction) || parameters.IsNullOrEmpty())
            {
                return null;
            }

            ForecastModuleFunction returnValue = new ForecastModuleFunction()
            {
                Formula = baseFunction,
                FunctionName = parameters[0],
                Params = new List<FormulaParamAndValue>()
            };

            var paramsAndValues = parameters.Skip(1).ToList();
            for (int i = 0; i < paramsAndValues.Count; i += 2)
            {
                // An odd trailing argument has no value and is dropped rather than stored with a
                // null value.
                if (i + 1 >= paramsAndValues.Count)
                {
                    break;
                }

                FormulaParamAndValue param = new FormulaParamAndValue()
                {
                    Param = paramsAndValues[i],
                    ParamValue = ExtractValue(paramsAndValues[i + 1])
                };

                returnValue.Params.Add(param);
            }

            return returnValue;
        }

        /// <summary>
        /// Turns "\"[Net Sales]\"" into "Net_Sales", because name ranges cannot contain spaces. The
        /// prefix and suffix are stripped independently, so an unbalanced bracket still loses its
        /// matched side.
        /// </summary>
        public string NormalizeParamForNameRange(string param)
        {
            if (string.IsNullOrWhiteSpace(param))
            {
                return param;
            }

            if (param.StartsWith(ParamBracketPrefix))
            {
                param = param.Substring(ParamBracketPrefix.Length);
            }

            if (param.EndsWith(ParamBracketSuffix))
            {
                param = param.Substring(0, param.Length - ParamBracketSuffix.Length);
            }

            return param.Replace(" ", ParamSpaceReplacement);
        }
        
        public string NormalizeFormula(string formula)
        {
            if (string.IsNullOrWhiteSpace(formula))
            {
                return formula;
            }
            
            // If it starts with =@ trim both.
            if (formula.StartsWith("=@"))
            {
                // "=@" is checked before "=" so that the implicit-intersection marker does not
                // survive as a leading "@".
                return formula.Substring(2);
            }

            // Trim Only leading =
            if (formula.StartsWith("="))
            {
                return formula.Substring(1);
            }

            return formula;
        }

        public bool AreFormulasRepresentationEquivalent(string formulaA, string formulaB, string sameSheetName = null)
        {
            var canonicalizedA = CanonicalizeFormulaForRepresentationCompare(formulaA, sameSheetName);
            var canonicalizedB = CanonicalizeFormulaForRepresentationCompare(formulaB, sameSheetName);
            return string.Equals(canonicalizedA, canonicalizedB, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Canonical form drops storage prefixes and same-sheet qualifiers, and replaces relative
        /// column and row parts with &lt;C&gt; and &lt;R&gt;. For example "$B7" becomes
        /// "$B&lt;R&gt;" and "C$3" becomes "&lt;C&gt;$3".
        /// </summary>
        public string CanonicalizeFormulaForRepresentationCompare(string formula, string sameSheetName = null)
        {
            if (string.IsNullOrWhiteSpace(formula))
            {
                return formula;
            }

            var result = NormalizeFormula(formula);
            if (string.IsNullOrWhiteSpace(result))
            {
                return result;
            }

            // Leading "@" (SpillArray operator) is an evaluation marker, not part
            // of the representation; safe to drop at the start of the formula.
            if (result[0] == '@')
            {
                result = result.Substring(1);
            }

            // Built once per call, so each code segment is stripped with the same qualifiers.
            var sheetQualifiers = BuildSameSheetQualifierRegexes(sameSheetName);

            // Walk the formula: preserve string literals verbatim (a literal like
            // "A1" or "$C$3" must not collapse to cell-ref markers and false-positive
            // equivalence); transform everything outside them. Inside a literal,
            // "" is an escaped quote and does not terminate.
            var sb = new StringBuilder(result.Length);
            int i = 0;
            while (i < result.Length)
            {
                if (result[i] == '"')
                {
                    int start = i++;
                    while (i < result.Length)
                    {
                        if (result[i] == '"')
                        {
                            // A doubled quote is skipped as a pair. An unterminated literal runs
                            // to the end of the formula and is copied as is.
                            if (i + 1 < result.Length && result[i + 1] == '"') { i += 2; continue; }
                            i++;
                            break;
                        }
                        i++;
                    }
                    sb.Append(result, start, i - start);
                }
                else
                {
                    int start = i;
                    while (i < result.Length && result[i] != '"') { i++; }
                    sb.Append(CanonicalizeCodeSegment(result.Substring(start, i - start), sheetQualifiers));
                }
            }

            return sb.ToString();
        }

        // Qualifiers for the formula's own target sheet (caller-supplied). With no
        // sheet name: strip nothing.
        private static Regex[] BuildSameSheetQualifierRegexes(string sameSheetName)
        {
            if (string.IsNullOrWhiteSpace(sameSheetName))
            {
                return Array.Empty<Regex>();
            }

            // The quoted form doubles apostrophes, as sheet names written in quotes do: "Bob's" is
            // matched as 'Bob''s'!.
            var quotedName = Regex.Escape(sameSheetName.Replace("'", "''"));
            var unquotedName = Regex.Escape(sameSheetName);

            return new Regex[]
            {
                // 'Sheet Name'!
                new Regex(@"'" + quotedName + @"'!", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant),
                // Sheet1! — the lookbehind keeps the name from matching the tail of a
                // longer identifier or of a bracketed external prefix ("[1]Sheet1!").
                new Regex(@"(?<![A-Za-z0-9_\]])" + unquotedName + @"!", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)
            };
        }

        // Per-code-segment canonicalization: strip storage qualifiers, then
        // re-anchor cell refs.
        private string CanonicalizeCodeSegment(string segment, Regex[] sheetQualifiers)
        {
            // Prefixes are removed before cell refs are replaced, so "_xlfn.X" cannot leave a
            // fragment that the cell-ref pattern then matches.
            var canonicalizedFormula = StoragePrefixRegex.Replace(segment, string.Empty);
            foreach (var qualifier in sheetQualifiers)
            {
                canonicalizedFormula = qualifier.Replace(canonicalizedFormula, string.Empty);
            }

            return CellRefRegex.Replace(canonicalizedFormula, m =>
            {
                var colAbs = m.Groups["cd"].Success ? "$" + m.Groups["col"].Value : "<C>";
                var rowAbs = m.Groups["rd"].Success ? "$" + m.Groups["row"].Value : "<R>";
                return colAbs + rowAbs;
            });
        }

        // Matches the storage prefixes Excel writes in front of function names:
        // _xlfn._xlws. / _xlfn. / _xlws. / _xll.
        private static readonly Regex StoragePrefixRegex = new Regex(
            @"_xlfn\._xlws\.|" +
            @"_xlfn\.|" +
            @"_xlws\.|" +
            @"_xll\.",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        // Cell ref with an optional $ on the column and on the row. The lookbehind
        // keeps it from matching inside identifiers, qualified or sheet-prefixed names;
        // the trailing (?!...) keeps it from matching longer names and function calls.
        private static readonly Regex CellRefRegex = new Regex(
            @"(?<![A-Za-z0-9_$.!'])(?<cd>\$)?(?<col>[A-Za-z]{1,3})(?<rd>\$)?(?<row>\d{1,7})(?![A-Za-z0-9_(])",
            RegexOptions.Compiled);


        /// <summary>
        /// Defaults to a plain value. Only anchored cell shapes are reclassified: "$A1" becomes
        /// columnNameRange, "A$1" becomes rowNameRange, and "A1" or "$A$1" stay plain values.
        /// </summary>
        private FormulaParamValue ExtractValue(string cellValue)
        {
            FormulaParamValue retValue = new FormulaParamValue()
            {
                Value = cellValue,
                FormulaParamValueKind = "value"
            };

            try
            {
                var match = Regex.Match(cellValue, CellAnchoredPattern);
                if (match.Success) // cell address - value could be a name range as well.
                {
                    // This is true only when the single "$" is the first character, which anchors
                    // the column.
                    var isColumnName = cellValue.StartsWith(CellAddressConstants.AnchorSign) &&
                                       !(cellValue.Substring(1)).Contains(CellAddressConstants.AnchorSign);
                    var isRowName = cellValue.Contains(CellAddressConstants.AnchorSign) &&
                                    !cellValue.StartsWith(CellAddressConstants.AnchorSign);

                    retValue.FormulaParamValueKind = isColumnName
                        ? "columnNameRange"
                        : isRowName ? "rowNameRange" : "value";
                }
            }
            catch (Exception e)
            {
                e.LogExceptionError($"{GetType().Name}.ExtractValue  - Failed!");
            }

            return retValue;
        }
    }
}
