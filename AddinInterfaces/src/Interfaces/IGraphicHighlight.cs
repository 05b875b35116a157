/*
 * Declares graphic highlight tracking per file and sheet: cells are added as sets of absolute
 * addresses, queried one address at a time, and cleared per sheet.
 */
using System.Collections.Generic;
using AddinInterfaces.Interfaces;

namespace AddinInterfaces.Interfaces
{
    public interface IGraphicHighlight
    {
        bool IsForGraphicalHighlight(string file, string sheet, string address);
        void ClearGraphicalHighlight(string file, string sheet);

        /// <param name="addresses">Absolute Addresses addresses</param>
        void AddCellsForGraphicalHighlight(string file, string sheet, HashSet<string> addresses);
    }
}
