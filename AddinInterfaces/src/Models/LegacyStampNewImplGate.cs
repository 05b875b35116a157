using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace AddinInterfaces.Models
{
    /// <summary>
    /// Admission gate that decides whether the legacy in-place provisioning stamp may take ownership of a sheet.
    /// Deny-by-default: only a list matching our addressing contract (dr_tbl_col_{schemaId}_N /
    /// dr_tbl_pvt_{schemaId}_N_suffix, optionally sheet-qualified "Sheet!name") with anchors on every column
    /// from the first up to the right-most anchored one may pass; everything else is refused.
    /// Pure function.
    /// </summary>
    public static class LegacyStampNewImplGate
    {
        private const string ColPrefix = "dr_tbl_col_";
        private const string PivotPrefix = "dr_tbl_pvt_";

        public enum Verdict
        {
            /// <summary>Every parsed dr_* anchor is our list for the schema id, anchors exist, and every
            /// column up to the right-most anchor is anchored — stamping may run.</summary>
            Admitted = 0,
            /// <summary>No parsable same-template anchor found.</summary>
            NoAnchors = 1,
            /// <summary>At least one dr_* name is not our <c>schemaId</c> list — a foreign list; the stamp
            /// must not run.</summary>
            ForeignName = 2,
            /// <summary>One header carries more than one dr_* anchor (ambiguous list identity).</summary>
            MultipleNamesOnHeader = 3,
            /// <summary>An unanchored column has an anchored column to its right.</summary>
            UnanchoredColumnBeforeAnchor = 4,
        }

        /// <summary>
        /// Admission verdict over the per-cell names of the candidate sheet. Match is case-insensitive;
        /// sheet scope is stripped.
        /// </summary>
        /// <param name="schemaId">Expected <c>DocumentSchemaId</c> of the provider.</param>
        /// <param name="columnCount">Bare columnId of the provider's last table column (1-based grid width).</param>
        /// <param name="headerNames">(column number, name) pairs; names outside 1..columnCount are ignored.</param>
        public static Verdict Evaluate(
            int schemaId,
            int columnCount,
            IEnumerable<KeyValuePair<int, string>> headerNames)
        {
            // The schema id is spliced in as digits, so "dr_tbl_col_7_3" matches schema 7 but not
            // 17; the pivot form needs exactly one underscore-free suffix after the index.
            var colRe = new Regex($"^{ColPrefix}{schemaId}_\\d+$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            var pivRe = new Regex($"^{PivotPrefix}{schemaId}_\\d+_[^_]+$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

            var byColumn = new Dictionary<int, HashSet<string>>();
            // A null sequence behaves like an empty one and ends in NoAnchors.
            foreach (var kv in headerNames ?? Enumerable.Empty<KeyValuePair<int, string>>())
            {
                // Out-of-range columns and blank names are skipped before any prefix test, so they
                // can never make the verdict ForeignName.
                if (kv.Key < 1 || kv.Key > columnCount || string.IsNullOrWhiteSpace(kv.Value)) continue;
                var bare = StripSheetScope(kv.Value);
                // Names without a dr_ table prefix are other workbook names and do not count for
                // or against admission.
                if (!IsDrTableName(bare)) continue;
                // The first dr_ name that is not this schema's list denies at once, even if
                // earlier anchors were valid.
                if (!colRe.IsMatch(bare) && !pivRe.IsMatch(bare)) return Verdict.ForeignName;
                if (!byColumn.TryGetValue(kv.Key, out var set))
                    byColumn[kv.Key] = set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // Case-insensitive set, so the same name seen twice on one header collapses to one
                // entry and is not treated as ambiguous.
                set.Add(bare);
            }

            if (byColumn.Count == 0) return Verdict.NoAnchors;
            if (byColumn.Values.Any(s => s.Count > 1)) return Verdict.MultipleNamesOnHeader;
            // Every column from 1 up to the right-most anchored one must carry an anchor; a hole left of
            // an anchor is denied.
            var lastAnchored = byColumn.Keys.Max();
            // Keys are distinct and all lie in 1..columnCount, so the count equals the largest key
            // only when every column from 1 to it is present. Example: anchors on columns 1, 2 and
            // 4 give a count of 3 against a maximum of 4, which is denied.
            if (byColumn.Count != lastAnchored) return Verdict.UnanchoredColumnBeforeAnchor;
            return Verdict.Admitted;
        }

        public static bool IsDrTableName(string bareName)
        {
            return bareName != null
                   && (bareName.StartsWith(ColPrefix, StringComparison.OrdinalIgnoreCase)
                       || bareName.StartsWith(PivotPrefix, StringComparison.OrdinalIgnoreCase));
        }

        public static string StripSheetScope(string name)
        {
            // The last '!' is used, so a sheet name that itself contains '!' is still removed in
            // full. A null name throws here.
            var bang = name.LastIndexOf('!');
            return bang < 0 ? name : name.Substring(bang + 1);
        }
    }
}
