/*
 * Named char constants for both parentheses and the comma.
 */
namespace Talvezo.DotNet.Models
{
    public static class CommonCharacters
    {
        public const char LeftParentheses = '(';

        public const char RightParentheses = ')';

        public const char Comma = ',';
    }
}
