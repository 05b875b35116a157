// Stands in for the Office host (Excel interop Font, Interior, Validation, Errors, Error, Areas): cell formats of the in-memory workbook. Not a rebuild of Excel.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OfficeStandIn;

namespace Microsoft.Office.Interop.Excel
{
    public class Font
    {
        private readonly SheetRange _r;
        internal Font(SheetRange r) { _r = r; }
        /// <summary>True or false when all cells agree, null when they differ.</summary>
        public dynamic Bold { get => _r.FormatOf(c => c?.Bold ?? false); set { bool v = value; _r.Format(c => c.Bold = v); } }
        public dynamic Color { get => _r.FormatOf(c => c?.FontColor ?? 0d); set { object v = value; _r.Format(c => c.FontColor = v); } }
    }

    public class Interior
    {
        private readonly SheetRange _r;
        internal Interior(SheetRange r) { _r = r; }
        public dynamic Color { get => _r.FormatOf(c => c?.InteriorColor ?? 16777215d); set { object v = value; _r.Format(c => c.InteriorColor = v); } }
    }

    /// <summary>The stand-in keeps no data validation, so no cell has an in-cell dropdown.</summary>
    public class Validation
    {
        public bool InCellDropdown => false;
    }

    /// <summary>Error-checking options of a range; the stand-in has no error checking, so they are accepted and dropped.</summary>
    public class Errors
    {
        public Error this[object Index] => new Error();
    }

    public class Error
    {
        public bool Ignore { get; set; }
    }

    public class Areas : IEnumerable
    {
        private readonly List<Range> _areas;
        internal Areas(List<Range> areas) { _areas = areas; }
        public int Count => _areas.Count;
        public Range this[int Index] => _areas.ElementAtOrDefault(Index - 1) ?? throw A1.BadIndex(Index.ToString());
        public IEnumerator GetEnumerator() => _areas.GetEnumerator();
    }
}
