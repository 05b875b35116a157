/*
 * Checks the nesting of round brackets in text. Both checks push opening brackets on a stack and
 * pop them on matching closers. The lookup sets and the map are all built from the one Parentheses
 * pair table. GetFirstBalancedPosition finds where the first group opened at or after a start
 * index closes, while ValidateParenthesesBalanced judges the whole string.
 */
using System.Collections.Generic;
using System.Linq;

namespace Talvezo.DotNet.Utils
{
    public class ParenthesesValidator
    {
        /// <summary>
        /// Checks if any opening parentheses have a corresponding closing parentheses.
        /// </summary>
        /// <param name="start">Index to resume search from</param>
        /// <returns>Position of first closing parentheses, or -1</returns>
        public static int GetFirstBalancedPosition(string text, int start)
        {
            Stack<char> parenthesesStack = new Stack<char>();
            for (int i = start; i < text.Length; i++)
            {
                char currentChar = text[i];
                if (OpeningParentheses.Contains(currentChar))
                {
                    parenthesesStack.Push(currentChar);
                    continue;
                }
                // Any character met while nothing is open, including a stray ')', is skipped, so
                // scanning ")a(b)" from 0 returns 4.
                if (parenthesesStack.Count <= 0)
                {
                    continue;
                }
                // Non-bracket characters also reach this test but fail it, leaving the stack
                // unchanged.
                if (IsCorrectClosingParenthese(parenthesesStack.Peek(), currentChar))
                {
                    parenthesesStack.Pop();
                }
                // The index is returned as soon as the stack empties, so for "a(b(c)d)e" the ')'
                // at 5 leaves one group open and the ')' at 7 returns 7; an unclosed group, or
                // text without '(', yields -1.
                if (parenthesesStack.Count == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        public bool ValidateParenthesesBalanced(string text)
        {
            Stack<char> parenthesesStack = new Stack<char>();
            // Only bracket characters are examined, so "(a)b" is balanced, ")(" fails at its first
            // character, and "(()" fails at the end with one group still open.
            foreach (var letter in text.Where(IsParentheses))
            {
                if (OpeningParentheses.Contains(letter))
                {
                    parenthesesStack.Push(letter);
                }
                else
                {
                    if (parenthesesStack.Count <= 0)
                    {
                        return false;
                    }
                    if (!IsCorrectClosingParenthese(parenthesesStack.Peek(), letter))
                    {
                        return false;
                    }
                    parenthesesStack.Pop();
                }
            }
            return parenthesesStack.Count == 0;
        }

        /// <summary>
        /// Static initializers run in the order they appear, so this table must stay above the sets
        /// and map built from it; it holds the only pair, and a new pair added here reaches every
        /// check.
        /// </summary>
        private static readonly IEnumerable<(char, char)> Parentheses = new[]
        {
            ('(', ')'),
        };

        private static readonly ISet<char> OpeningParentheses = new HashSet<char>(
                Parentheses.Select(p => p.Item1));
        private static readonly ISet<char> ClosingParentheses = new HashSet<char>(Parentheses.Select(p => p.Item2));
        private static readonly ISet<char> AllParentheses = new HashSet<char>(OpeningParentheses.Concat(ClosingParentheses));
        private static readonly IDictionary<char, char> ParenthesesMap = Parentheses.ToDictionary(p => p.Item1, p => p.Item2);

        private static bool IsParentheses(char letter) => AllParentheses.Contains(letter);

        /// <summary>
        /// Indexing the map throws KeyNotFoundException for a character that is not an opening
        /// bracket; here only opening brackets are ever pushed and peeked.
        /// </summary>
        private static bool IsCorrectClosingParenthese(char openingParenthese, char closingParenthese) =>
            ParenthesesMap[openingParenthese] == closingParenthese;
        /// <summary>
        /// Drops each double-quoted stretch together with both quotes, so a"b(c"d yields only a and
        /// d; an unclosed quote drops everything after it.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<char> SkipQuoted(System.Collections.Generic.IEnumerable<char> chars)
        {
            var escapeMode = false;
            foreach (var text in chars)
            {
                if (text == '\"' && !escapeMode)
                {
                    escapeMode = true;
                    continue;
                }
                if (escapeMode)
                {
                    if (text == '\"')
                    {
                        escapeMode = false;
                    }
                    continue;
                }
                yield return text;
            }
        }
    }
}
