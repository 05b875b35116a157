/*
 * Groups what a range-selection prompt needs: the starting selection, the allowed object kinds, a
 * cell validator, the call context and the owning window.
 */
using AddinInterfaces.Interfaces;
using Talvezo.DotNet.WinUtils.WinForms;
using ExcelExtensions;

namespace AddinInterfaces.Models
{
    public class RangeUserSelectionParams
    {
        public ISelectedObject InitialSelection { get; set; }
        public AllowedSelectedObjects AllowedSelectedObjects { get; set; }
        public ControlObjects Ctrl { get; set; }
        public CellsSelectionValidator CellsSelectionValidator { get; set; }
        public ICallContext Context { get; set; }
        public WindowWrapper OwnerWindow { get; set; }
    }
}
