/*
 * Splits formula text into a function name and its top-level arguments. ParseFormula scans for a
 * name. When '(' follows the name, ExtractParameters walks to the matching ')' by counting depth,
 * and SplitParameters cuts the inner text at commas outside nested parentheses. IsFormulaBalanced
 * separately compares parenthesis counts and can require an exact number.
 */
using System.Collections.Generic;

namespace Talvezo.DotNet.Infra.Helpers
{
    public class FormulaParser
    {
        public static (string baseFunction, List<string> parameters) ParseFormula(string formula)
        {
            string baseFunction = string.Empty;
            List<string> parameters = new List<string>();

            int i = 0;
            // The scan continues after a call, so a later name overwrites baseFunction while
            // parameters keep the last call's arguments. For example, SUM(A1)+X gives X with [A1].
            while (i < formula.Length)
            {
                if (char.IsLetter(formula[i]))
                {
                    int startIndex = i;
                    // Names may contain letters, digits and dots after a leading letter, so DR.GET
                    // is read as one name.
                    while (i < formula.Length && (char.IsLetterOrDigit(formula[i]) || formula[i] == '.'))
                    {
                        i++;
                    }
                    baseFunction = formula.Substring(startIndex, i - startIndex);

                    // A name not directly followed by '', even with a space between, gets no
                    // parameters.
                    if (i < formula.Length && formula[i] == '(')
                    {
                        i++; // Skip opening parenthesis
                        parameters = SplitParameters (ExtractParameters(formula, ref i));
                    }
                }
                else
                {
                    i++;
                }
            }
            return (baseFunction, parameters);
        }

        private static string ExtractParameters(string formula, ref int index)
        {
            int startIndex = index;
            // Depth starts at 1 because the caller already skipped the opening parenthesis.
            int parenthesisCount = 1;

            while (index < formula.Length && parenthesisCount > 0)
            {
                if (formula[index] == '(')
                {
                    parenthesisCount++;
                }
                else if (formula[index] == ')')
                {
                    parenthesisCount--;
                }
                index++;
            }

            // index ends just past the matching ')', which the -1 leaves out. For F(A(1),B),
            // starting after F( the result is A(1),B. F() gives an empty string.
            return index > startIndex ? formula.Substring(startIndex, index - startIndex - 1) : string.Empty;
        }

        private static List<string> SplitParameters(string parameters)
        {
            List<string> paramters = new List<string>();

            int startIndex = 0;
            int parenthesisCount = 0;

            for (int i = 0; i < parameters.Length; i++)
            {
                // Only commas at depth 0 split, and each piece is trimmed. For example, x, G(y,z)
                // gives x and G(y,z).
                if (parameters[i] == ',' && parenthesisCount == 0)
                {
                    paramters.Add(parameters.Substring(startIndex, i - startIndex).Trim());
                    startIndex = i + 1;
                }
                else if (parameters[i] == '(')
                {
                    parenthesisCount++;
                }
                else if (parameters[i] == ')')
                {
                    parenthesisCount--;
                }
            }

            // Adds the final argument. A trailing comma leaves none, so a, yields only a. Empty
            // input yields an empty list, while a,,b keeps an empty middle argument.
            if (startIndex < parameters.Length)
            {
                paramters.Add(parameters.Substring(startIndex).Trim());
            }

            return paramters;
        }

        /// <summary>
        /// Only counts are compared, not order, so )( passes and parentheses inside quoted text are
        /// counted too. With numberOfExpectedParentheses, both counts must equal it: 1 accepts F(x)
        /// but not F(G(x)).
        /// </summary>
        public static bool IsFormulaBalanced(string formula, int? numberOfExpectedParentheses = null)
        {
            int openParenthesesCount = 0;
            int closeParenthesesCount = 0;
            foreach (char c in formula)
            {
                if (c == '(')
                {
                    openParenthesesCount++;
                }
                else if (c == ')')
                {
                    closeParenthesesCount++;
                }
            }

            var hasExpectedNumberOfOpenParentheses =
                numberOfExpectedParentheses == null || openParenthesesCount == numberOfExpectedParentheses;
            var hasExpectedNumberOfCloseParentheses =
                numberOfExpectedParentheses == null || closeParenthesesCount == numberOfExpectedParentheses;

            return openParenthesesCount == closeParenthesesCount
                   && hasExpectedNumberOfOpenParentheses
                   && hasExpectedNumberOfCloseParentheses;
        }
    }
}
