/*
 * Two-level lookup for highlighted cells: file key to a sheet dictionary, then sheet key to one
 * GraphicHighlightCells. Readers get null, not an exception, for unknown keys at either level.
 */
using System.Collections.Generic;

namespace AddinInterfaces.Models
{
    public class GraphicHighlightSheetStorage : Dictionary<string, GraphicHighlightCells>
    {
        /// <summary>
        /// Returns null for an unknown sheet instead of throwing as the indexer would.
        /// </summary>
        public GraphicHighlightCells GetForSheet(string sheet)
        {
            if (!ContainsKey(sheet))
            {
                return null;
            }
            return this[sheet];
        }
        /// <summary>
        /// Keyed by data.Sheet, so a second entry for the same sheet replaces the first rather than
        /// merging addresses.
        /// </summary>
        public void AddOrUpdate(GraphicHighlightCells data)
        {
            this[data.Sheet] = data;
        }
        public void RemoveForSheet(string sheet)
        {
            if (ContainsKey(sheet))
            {
                Remove(sheet);
            }
        }
    }

    public class GraphicHighlightFileStorage : Dictionary<string, 
        GraphicHighlightSheetStorage>
    {
        /// <summary>
        /// Creates the sheet dictionary on first use of a file, then stores a fresh
        /// GraphicHighlightCells, replacing any earlier set for that sheet.
        /// </summary>
        public void AddOrUpdate(string file, string sheet, 
            HashSet<string> addresses)
        {
            GraphicHighlightSheetStorage sheetStorage = null;
            if (!ContainsKey(file))
            {
                sheetStorage = new GraphicHighlightSheetStorage();
                Add(file, sheetStorage);
            }
            // Reads back through GetForFile so the new and the existing cases share one path; the
            // entry is known to exist here.
            sheetStorage = GetForFile(file);
            var cells = new GraphicHighlightCells()
            {
                Addresses = addresses,
                File = file,
                Sheet = sheet
            };
            sheetStorage.AddOrUpdate(cells);
        }
        public GraphicHighlightSheetStorage GetForFile(string file)
        {
            if (!ContainsKey(file))
            {
                return null;
            }
            return this[file];
        }
        /// <summary>
        /// Null when either the file or the sheet is unknown.
        /// </summary>
        public GraphicHighlightCells Get(string file, string sheet)
        {
            if (!ContainsKey(file))
            {
                return null;
            }
            return this[file].GetForSheet(sheet);
        }
    }
}
