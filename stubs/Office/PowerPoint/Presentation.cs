// Stands in for the Office host (PowerPoint interop Presentation): a presentation held in memory with its custom XML parts. Not a rebuild of PowerPoint.
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Presentation
    {
        /// <summary>A presentation with the given full path ("" for one never saved).</summary>
        public Presentation(string fullName = "")
        {
            FullName = fullName ?? "";
        }

        public string FullName { get; private set; }
        public string Name => System.IO.Path.GetFileName(FullName.Replace('\\', '/'));
        public CustomXMLParts CustomXMLParts { get; } = new CustomXMLParts();

        /// <summary>Takes the new path; nothing is written to disk.</summary>
        public void SaveAs(string FileName) => FullName = FileName ?? "";
    }
}
