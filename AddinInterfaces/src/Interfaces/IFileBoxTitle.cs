/*
 * Declares one call that returns a filebox title string for a call context.
 */
using AddinInterfaces.Interfaces;

namespace AddinInterfaces.Interfaces
{
    public interface IFileBoxTitle
    {
        string GetFileBoxTitle(ICallContext context);
    }
}
