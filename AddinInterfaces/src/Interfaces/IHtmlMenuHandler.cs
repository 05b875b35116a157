/*
 * Declares hooks around a UI operation; the before hook is async and its context optional.
 */
using System.Threading.Tasks;
using AddinInterfaces.Interfaces;

namespace AddinInterfaces.Interfaces
{
    public interface IHtmlMenuHandler
    {
        Task OnBeforeUIOperation(ICallContext context = null);
        void OnAfterUIOperation();
    }
}
