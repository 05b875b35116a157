/*
 * Converts between Excel column letters and 1-based column numbers, and classifies file paths by
 * spreadsheet extension. The extension sets and wildcard list hold the same extensions.
 * IsExcelFile also rejects temporary files.
 */
using Talvezo.DotNet.Utils.IO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talvezo.DotNet.WinUtils
{
    public static class ExcelUtils
    {
        /// <summary>
        /// Treats the name as base-26 with digits A=1 to Z=26. For example, AB gives 0*26+1=1, then
        /// 1*26+2=28. Characters other than letters are not rejected and produce meaningless sums.
        /// </summary>
        public static int ExcelColumnNameToNumber(string columnName)
        {
            if (string.IsNullOrEmpty(columnName))
            {
                throw new ArgumentNullException(nameof(columnName));
            }

            columnName = columnName.ToUpperInvariant();
            int sum = 0;

            for (int i = 0; i < columnName.Length; i++)
            {
                sum *= 26;
                sum += (columnName[i] - 'A' + 1);
            }

            return sum;
        }

        public static string GetColumOnly(string cell)
        {
            // Keeps only uppercase letters, so AB12 gives AB. Lowercase letters are dropped.
            return new string(cell.Where(c => char.IsLetter(c) && char.IsUpper(c)).ToArray());
        }

        /// <summary>
        /// Inverse of ExcelColumnNameToNumber. For 28: modulo=27%26=1 gives B and the dividend
        /// becomes (28-1)/26=1; then modulo=0 gives A and the dividend becomes 0, so the result is
        /// AB. Zero or negative input gives an empty string.
        /// </summary>
        public static string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = String.Empty;
            int modulo;

            while (dividend > 0)
            {
                modulo = (dividend - 1) % 26;
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (int)((dividend - modulo) / 26);
            }

            return columnName;
        }

        public static string CSV_EXT = ".csv";

        public static List<string> EXCEL_EXT_WILDCARDS = new List<string> { "*.xls", "*.xlsx", "*.xlsm", "*.xlsb", "*" + CSV_EXT, "*.xlst", "*.xlam", "*.xltm" };

        public static HashSet<string> EXCEL_EXTS = new HashSet<string>(new[] { ".xls", ".xlsx", ".xlsm", ".xlsb", CSV_EXT, ".xlst", ".xlam", ".xltm" }, StringComparer.InvariantCultureIgnoreCase);

        public static bool IsCsvFile(string file)
        {
            // The == comparison is ordinal and case-sensitive, unlike the lookups in EXCEL_EXTS.
            return FilesUtils.GetExtension(file) == CSV_EXT;
        }

        private static bool IsExcelExtension(string file)
        {
            return EXCEL_EXTS.Contains(FilesUtils.GetExtension(file));
        }

        public static bool IsExcelFile(this string filePath)
        {
            return IsExcelExtension(filePath) && !FilesUtils.IsTempFile(filePath);
        }
    }
}
