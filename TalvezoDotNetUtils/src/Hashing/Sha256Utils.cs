using System.Security.Cryptography;
using System.Text;

namespace Talvezo.DotNet.Utils.Hashing
{
    public static class Sha256Utils
    {
        /// <summary>Hex SHA-256 of the UTF-8 text, cut to its first 16 characters.</summary>
        public static string CalculateSha256Short(string text)
        {
            return CalculateSha256(text).Substring(0, 16);
        }

        public static string CalculateSha256(string text)
        {
            using var sha = SHA256.Create();
            var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty));
            var sb = new StringBuilder(hash.Length * 2);
            foreach (var b in hash)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        /// Hex SHA-256 of the text, cut to 40 characters: the pivot column names of table widgets
        /// carry it, and 007's FIELD_PIVOT_ID_NON_DATE_REG_EX reads exactly 40 characters back.
        /// </summary>
        public static string Hash(this string text)
        {
            return CalculateSha256(text).Substring(0, 40);
        }
    }
}
