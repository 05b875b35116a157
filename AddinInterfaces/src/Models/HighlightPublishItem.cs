/*
 * Pairs an Excel range with a name and shape features, as an object for the highlight code to
 * draw.
 */
using AddinInterfaces.Interfaces.Highlight;
using Microsoft.Office.Interop.Excel;

namespace AddinInterfaces.Models
{
    public class HighlightPublishItem : IHighlightObject
    {
        public Range RangeToHighlight { get; set; }
        public string Name { get; set; }
        public HighlightFeatures ShapeFeatures { get; set; }
    }
}
