/*
 * Picks a new sheet name for a prefix, numbering it one past the highest "prefix N" among the
 * existing names.
 */
using TalveZo.DotNet.Infra.Abstracts;
using System.Collections.Generic;
using System.Linq;

namespace TalveZo.DotNet.Infra.Services
{
    public class WorksheetsNamesProvider : IWorksheetsNamesProvider
    {
        /// <summary>
        /// Example: ["Data", "Data 1", "Data 3"] with prefix "Data" gives "Data 4"; an empty list
        /// gives "Data 1", or "Data" when addCounter is false. A non-numeric suffix counts as -1,
        /// and when there is no exact match and no counter, the prefix plus a trailing space is
        /// returned.
        /// </summary>
        public string GetUniqueSheetName(IList<string> sheetNames, string prefix, bool addCounter = true)
        {
            var prefixForm = $"{prefix} ";

            var exactNameExists = sheetNames.Any(n => n == prefix);
            bool anyWithPrefix = false;
            int maxNum = 0;

            foreach (var name in sheetNames)
            {
                if (!string.IsNullOrEmpty(name) && name.StartsWith(prefixForm))
                {
                    if (!int.TryParse(name.Replace(prefixForm, string.Empty), out int num))
                    {
                        num = -1;
                        if (!exactNameExists && !addCounter)
                        {
                            return prefixForm;
                        }
                    }

                    anyWithPrefix = true;
                    if (num > maxNum)
                    {
                        maxNum = num;
                    }
                }
            }

            if (exactNameExists || anyWithPrefix || addCounter)
            {
                return $"{prefixForm}{maxNum + 1}";
            }

            return prefix;
        }
    }
}
