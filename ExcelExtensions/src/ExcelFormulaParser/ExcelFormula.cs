using System;
using System.Collections.ObjectModel;
using System.Text;

namespace ExcelFormulaParser
{
    public enum ExcelFormulaTokenType
    {
        /// <summary>A function name; its "(" is consumed with it.</summary>
        Function,
        /// <summary>A reference, name, number, text (without its quotes), logical, error or array constant.</summary>
        Operand,
        /// <summary>An arithmetic, text or comparison operator.</summary>
        Operator
    }

    public class ExcelFormulaToken
    {
        public ExcelFormulaToken(string value, ExcelFormulaTokenType type)
        {
            Value = value;
            Type = type;
        }

        public string Value { get; }
        public ExcelFormulaTokenType Type { get; }

        public override string ToString() => $"{Type}: {Value}";
    }

    /// <summary>
    /// Splits an Excel formula (A1 style, as Range.Formula gives it) into its function, operand and operator
    /// tokens, in formula order. Parentheses and argument separators only delimit tokens and give none.
    /// Text that does not start with "=" is one operand; an empty formula gives no tokens.
    /// An unterminated string, quoted sheet name or bracket throws FormatException.
    /// </summary>
    public class ExcelFormula : ReadOnlyCollection<ExcelFormulaToken>
    {
        public ExcelFormula(string formula) : base(new Collection<ExcelFormulaToken>())
        {
            Formula = formula ?? string.Empty;
            Tokenize(Formula);
        }

        public string Formula { get; }

        private void Add(string value, ExcelFormulaTokenType type) => Items.Add(new ExcelFormulaToken(value, type));

        private void Tokenize(string f)
        {
            if (f.Length == 0)
            {
                return;
            }
            if (f[0] != '=')
            {
                Add(f, ExcelFormulaTokenType.Operand);
                return;
            }

            var operand = new StringBuilder();
            void Flush()
            {
                if (operand.Length > 0)
                {
                    Add(operand.ToString(), ExcelFormulaTokenType.Operand);
                    operand.Clear();
                }
            }

            int i = 1;
            while (i < f.Length)
            {
                char c = f[i];
                switch (c)
                {
                    case '"':
                        // text constant: "" inside is one quote
                        Flush();
                        var text = new StringBuilder();
                        i++;
                        while (true)
                        {
                            if (i >= f.Length) throw new FormatException($"Unterminated text in formula {f}");
                            if (f[i] == '"')
                            {
                                if (i + 1 < f.Length && f[i + 1] == '"') { text.Append('"'); i += 2; continue; }
                                i++;
                                break;
                            }
                            text.Append(f[i++]);
                        }
                        Add(text.ToString(), ExcelFormulaTokenType.Operand);
                        continue;
                    case '\'':
                        // quoted sheet name, part of the reference that follows it
                        i = CopyUntil(f, i, '\'', '\'', operand);
                        continue;
                    case '[':
                        i = CopyUntil(f, i, '[', ']', operand);
                        continue;
                    case '{':
                        Flush();
                        i = CopyUntil(f, i, '{', '}', operand);
                        Flush();
                        continue;
                    case '#':
                        // error value: #N/A, or up to its "!" (#REF!, #DIV/0!)
                        int end = string.Compare(f, i, "#N/A", 0, 4, StringComparison.OrdinalIgnoreCase) == 0 ? i + 4 : f.IndexOf('!', i) + 1;
                        if (end <= i) end = f.Length;
                        operand.Append(f, i, end - i);
                        i = end;
                        continue;
                    case '(':
                        if (operand.Length > 0)
                        {
                            Add(operand.ToString(), ExcelFormulaTokenType.Function);
                            operand.Clear();
                        }
                        break;
                    case ')':
                    case ',':
                    case ';':
                    case ' ':
                    case '\n':
                    case '\r':
                    case '\t':
                        Flush();
                        break;
                    case '+':
                    case '-':
                        if (IsExponent(operand))
                        {
                            operand.Append(c);
                            break;
                        }
                        Flush();
                        Add(c.ToString(), ExcelFormulaTokenType.Operator);
                        break;
                    case '*':
                    case '/':
                    case '^':
                    case '&':
                    case '%':
                    case '=':
                        Flush();
                        Add(c.ToString(), ExcelFormulaTokenType.Operator);
                        break;
                    case '<':
                    case '>':
                        Flush();
                        bool two = i + 1 < f.Length && (f[i + 1] == '=' || (c == '<' && f[i + 1] == '>'));
                        Add(f.Substring(i, two ? 2 : 1), ExcelFormulaTokenType.Operator);
                        i += two ? 2 : 1;
                        continue;
                    default:
                        operand.Append(c);
                        break;
                }
                i++;
            }
            Flush();
        }

        // Copies f[start..] up to the matching close char (nested for brackets, '' kept inside quotes); returns the index after it.
        private static int CopyUntil(string f, int start, char open, char close, StringBuilder into)
        {
            int depth = 0;
            for (int i = start; i < f.Length; i++)
            {
                char c = f[i];
                into.Append(c);
                if (open == close)
                {
                    if (i > start && c == close)
                    {
                        if (i + 1 < f.Length && f[i + 1] == close) { into.Append(close); i++; continue; }
                        return i + 1;
                    }
                    continue;
                }
                if (c == open) depth++;
                else if (c == close && --depth == 0) return i + 1;
            }
            throw new FormatException($"Unterminated {open} in formula {f}");
        }

        // 1.5E+3: the sign belongs to the number
        private static bool IsExponent(StringBuilder operand)
        {
            int n = operand.Length;
            if (n < 2 || char.ToUpperInvariant(operand[n - 1]) != 'E') return false;
            for (int k = 0; k < n - 1; k++)
            {
                if (!char.IsDigit(operand[k]) && operand[k] != '.') return false;
            }
            return true;
        }
    }
}
