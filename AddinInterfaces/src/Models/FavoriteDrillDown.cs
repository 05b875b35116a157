/*
 * Describes saved drill-down favorites: row, value, template and target details, plus a kind that
 * picks a metric or a standard widget. The list finds, removes and generates names for favorites
 * by display name.
 */
using System.Linq;

namespace AddinInterfaces.Models
{
    public class FavoriteDrillDown
    {
        public const string KindFunction = "function";
        public const string KindMetric = "metric";

        public string DisplayName { get; set; }
        public string RowName { get; set; }
        public string ValueAggregator { get; set; }
        public string ValueName { get; set; }
        public string TemplatePivotTableName { get; set; }
        public string TemplateSheetName { get; set; }
        public int TemplateId { get; set; }
        public string TemplateName { get; set; }
        public bool IsTemplateDrillDown { get; set; } = false;
        public string TemplateSourceTableName { get; set; }

        // "function" or "metric". May be empty.
        public string Kind { get; set; }

        public string Target { get; set; }

        public int? MetricId { get; set; }

        // Entries without a Kind are treated as function drill-downs.
        public bool IsMetric => string.Equals(Kind, KindMetric, System.StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Only a Kind equal to "metric", in any casing, gives METRIC; "function", null or any
        /// other value gives STANDARD.
        /// </summary>
        public Talvezo.DotNet.ServerModels.WidgetKind WidgetKind =>
            IsMetric ? Talvezo.DotNet.ServerModels.WidgetKind.METRIC : Talvezo.DotNet.ServerModels.WidgetKind.STANDARD;
    }

    public class FavoriteDrillDowns : System.Collections.Generic.List<FavoriteDrillDown>
    {

        public FavoriteDrillDown GetByDisplayName(string displayName)
        {
            if (this.Count == 0)
                return null;

            // The match is exact and case-sensitive; when names repeat, the first entry wins.
            return this.FirstOrDefault(a => a.DisplayName == displayName);
        }

        public void DeleteByName(string displayName)
        {
            // Removes every entry carrying that name, not just the first.
            this.RemoveAll(a => a.DisplayName == displayName);
        }

        public string NewUniqueName(string baseName)
        {
            var cnt = 1;

            FavoriteDrillDown fav = null;
            string newName;
            do
            {
                // Tries suffixes 1, 2 and so on, returning the first free name, e.g. with "Fav 1"
                // and "Fav 2" taken, "Fav" yields "Fav 3"; the bare base name is never returned.
                newName = $"{baseName} {cnt++}";
                fav = GetByDisplayName(newName);
            }
            while (fav != null);

            return newName;
        }
    }
}
