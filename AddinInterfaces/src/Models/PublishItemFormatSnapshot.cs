/*
 * Stores the fill and border formatting of a published item as plain data: a snapshot holds
 * borders keyed by edge index, and each border holds one entry per cell in list order.
 */
using System.Collections.Generic;
using System.Linq;

namespace AddinInterfaces.Models
{
    public class PublishItemFormatSnapshot
    {
        public string Name { get; set; }
        public int? FillPattern { get; set; }
        public int? FillPatternColor { get; set; }
        public List<BorderFormatSnapshot> Borders { get; set; } = new List<BorderFormatSnapshot>();

        public BorderFormatSnapshot GetBorder(int edgeIndex)
        {
            // Returns null when Borders is null or no border has that edge index; duplicate edge
            // indexes resolve to the first.
            return Borders?.FirstOrDefault(b => b.EdgeIndex == edgeIndex);
        }
    }

    public class BorderFormatSnapshot
    {
        public int EdgeIndex { get; set; }
        public List<CellBorderSnapshot> Cells { get; set; } = new List<CellBorderSnapshot>();

        public CellBorderSnapshot GetCell(int index)
        {
            // A null list or a negative or out-of-range index returns null instead of throwing.
            if (Cells == null || index < 0 || index >= Cells.Count)
            {
                return null;
            }
            return Cells[index];
        }
    }

    public class CellBorderSnapshot
    {
        public int? LineStyle { get; set; }
        public int? Color { get; set; }
        public int? Weight { get; set; }
    }
}
