/*
 * Declares one call that returns a filebox date string for a call context.
 */
using AddinInterfaces.Interfaces;

namespace AddinInterfaces.Interfaces
{
    public interface IFileBoxDate
    {
        string GetFileBoxDate(ICallContext context);
    }
}
