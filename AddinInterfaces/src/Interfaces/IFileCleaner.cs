/*
 * Declares an async clean over a call context that takes a HashSet<string> summary and yields a
 * bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AddinInterfaces.Interfaces;

namespace AddinInterfaces.Interfaces
{
    public interface IFileCleaner
    {
        Task<bool> Clean(ICallContext context, HashSet<string> summary);
    }
}
