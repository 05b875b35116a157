/*
 * Line style for a highlight outline, defaulting to a lime green dash, thickness 1.0, offset 2.0.
 */
using System.Drawing;
using Microsoft.Office.Core;

namespace AddinInterfaces.Interfaces.Highlight
{
    public class HighlightFeatures
    {
        public Color LineColor { get; set; } = Color.LimeGreen;
        public float LineThickness { get; set; } = 1.0f;
        public MsoLineDashStyle LineDashStyle { get; set; } = MsoLineDashStyle.msoLineDash;
        public float LineOffset { get; set; } = 2.0f;
    }
}
