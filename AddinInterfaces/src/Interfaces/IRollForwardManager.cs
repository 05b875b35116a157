/*
 * Declares adding and removing roll-forward named ranges, and running a roll-forward step in which
 * the caller supplies the Move delegate that maps one range to another.
 */
using AddinInterfaces.Models;

namespace AddinInterfaces.Interfaces
{
    public delegate Microsoft.Office.Interop.Excel.Range Move(Microsoft.Office.Interop.Excel.Range from);
    
    public interface IRollForwardManager
    {
        AddRemoveRollForwardRangeResult AddRollForwardRange(ICallContext context);
        AddRemoveRollForwardRangeResult RemoveRollForwardRange(NamedRangeItem rollforwardItem);
        void RollForwardDo(NamedRangeItem rollforwardItem, Move move);
    }
}
