/*
 * Describes something that can be highlighted: its Excel range, its name and its shape features.
 */
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.Interfaces.Highlight
{
    public interface IHighlightObject
    {
        Range RangeToHighlight { get;}
        string Name { get; }
        HighlightFeatures ShapeFeatures { get; }
    }
}
