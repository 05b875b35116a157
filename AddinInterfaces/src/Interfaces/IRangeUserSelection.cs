/*
 * Declares an async prompt that lets the user pick a range and returns the selected object.
 */
using System.Threading.Tasks;
using AddinInterfaces.Models;
using ExcelExtensions;

namespace AddinInterfaces.Interfaces
{
    public interface IRangeUserSelection
    {
        Task<ISelectedObject> UserSelectRange(
           
            RangeUserSelectionParams selectionParams);
    }
}
