/*
 * Edits a named range's RefersTo text. One method removes references to a sheet that now shows as
 * #REF!, and the other merges several references into one comma-separated RefersTo.
 */
using System.Collections.Generic;
using System.Text;
using Talvezo.DotNet.Utils.Extensions;

namespace Talvezo.DotNet.Infra.Helpers
{
    public static class NameRangeHelper
    {
        public static string CleanRefersToFromUndefinedRef(string refersTo, string worksheetName)
        {
            if (string.IsNullOrWhiteSpace(refersTo) || string.IsNullOrWhiteSpace(worksheetName))
            {
                return refersTo;
            }

            // Only the quoted form 'Sheet'!#REF! is removed. The form followed by a comma goes
            // first so no separator is left behind, then any remaining occurrence, e.g.
            // ='S'!#REF!,'S'!$A$1 becomes ='S'!$A$1.
            var undefinedRef = "'" + worksheetName + "'!#REF!";

            var ret = refersTo;
            if (ret.Contains(undefinedRef + ","))
            {
                ret = refersTo.Replace(undefinedRef + ",", "");
            }

            if (ret.Contains(undefinedRef ?? ""))
            {
                ret = ret.Replace(undefinedRef ?? "", "");
            }

            return ret;
        }

        public static string CreateRefersToFromSeveralRefersTos(string currentRefersTo, HashSet<string> refersToList)
        {
            if (refersToList.IsNullOrEmpty())
            {
                return null;
            }

            StringBuilder result = new StringBuilder();
            // An empty current value starts a new formula with '='. Otherwise the new references
            // follow the current text and a comma.
            result.Append(string.IsNullOrEmpty(currentRefersTo)
                ? "="
                : $"{currentRefersTo},");

            foreach (var refersTo in refersToList)
            {
                // The leading '=' is dropped so each reference joins as a plain part.
                var clean = refersTo.TrimStart('=');

                // Don't add the same refersTo twice.
                if (!result.ToString().Contains(clean))
                {
                    // The duplicate test is a substring check on everything built so far. A
                    // reference that appears inside a longer one already present is therefore
                    // skipped as well.
                    result.Append($"{clean},");
                }
            }

            // Drops the trailing comma. For example, current =A1 with {=B2, =A1} gives =A1,B2.
            return result.ToString().TrimEnd(",");
        }
    }
}
