using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Excel;

namespace ExcelExtensions
{
    /// <summary>
    /// Written from their caller (Draw/PublishObjectDraw, which imports this namespace): the range
    /// cast through the application and the workbook names that match a pattern.
    /// </summary>
    public static class PublishExcelExtensions
    {
        /// <summary>The object as a range of this application, or null when it is no range.</summary>
        public static Range AsRange(this Application app, object o)
            => o as Range;

        /// <summary>The workbook's names whose text matches the pattern (a sheet's name reads "Sheet1!name").</summary>
        public static Names GetMatchingNamesByRegEx(this Workbook workbook, Regex regex)
            => new MatchingNames(workbook.Names, regex);

        private sealed class MatchingNames : Names
        {
            private readonly Names _all;
            private readonly Regex _regex;

            public MatchingNames(Names all, Regex regex)
            {
                _all = all;
                _regex = regex;
            }

            private List<Name> Matching() => _all.Cast<Name>().Where(n => _regex.IsMatch(n.Name)).ToList();

            public int Count => Matching().Count;

            public Name Item(object Index = null, object IndexLocal = null, object RefersTo = null)
                => _all.Item(Index, IndexLocal, RefersTo);

            public Name Add(object Name = null, object RefersTo = null, object Visible = null, object MacroType = null, object ShortcutKey = null, object Category = null,
                object NameLocal = null, object RefersToLocal = null, object CategoryLocal = null, object RefersToR1C1 = null, object RefersToR1C1Local = null)
                => _all.Add(Name, RefersTo, Visible, MacroType, ShortcutKey, Category, NameLocal, RefersToLocal, CategoryLocal, RefersToR1C1, RefersToR1C1Local);

            public IEnumerator GetEnumerator() => Matching().GetEnumerator();
        }
    }
}
