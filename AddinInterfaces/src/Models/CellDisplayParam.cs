/*
 * Display formatting per position: OLE background and font colours plus a bold flag.
 */
using System.Collections.Generic;

namespace AddinInterfaces.Models
{
    public class CellDisplayParams : List<CellDisplayParam>
    {
        /// <summary>
        /// An index past the end reuses the last entry, e.g. with 2 entries index 5 returns
        /// this[1]; an empty list throws.
        /// </summary>
        internal CellDisplayParam GetByIndexOrDefault(int index)
        {
            if (index >= Count)
                return this[Count - 1];

            return this[index];

        }
    }
    public class CellDisplayParam
    {
        public int? OleBackgroundColor { get; set; }
        public bool BoldFont { get; set; }
        public int? OleFontColor { get; set; }
    }
}
