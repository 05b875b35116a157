/*
 * Groups the highlighted cell addresses of one sheet in one file.
 */
using System.Collections.Generic;

namespace AddinInterfaces.Models
{
    public class GraphicHighlightCells
    {
        public string File { get; set; }
        public string Sheet { get; set; }
        public HashSet<string> Addresses { get; set; }
    }
}
