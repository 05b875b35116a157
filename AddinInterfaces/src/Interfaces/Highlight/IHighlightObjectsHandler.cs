/*
 * Declares a highlight handler for one kind of object. It lists its highlight objects, optionally
 * for one worksheet, and carries out each highlight operation through the IHighlightHelper the
 * caller passes in.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AddinInterfaces.Interfaces.Highlight
{
    public interface IHighlightObjectsHandler
    {
        List<IHighlightObject> GetHighlightObjects(ICallContext context, string worksheet = null);
        Task<bool> Highlight(ICallContext context, IHighlightObject obj, IHighlightHelper helper);
        Task<bool> RemoveHighlight(ICallContext context, IHighlightObject obj, IHighlightHelper helper);
        Task<bool> RefreshHighlight(ICallContext context, IHighlightObject obj, IHighlightHelper helper);
        Task<bool> ClearHighlights(ICallContext context, IHighlightHelper helper, string worksheet = null);

        /// <summary>
        /// The handled object type and the highlight name prefix correspond to the manager's Type
        /// filter and its prefix listing.
        /// </summary>
        System.Type GetHighlightObjectType();
        string GetHighlightNamePrefix();
    }
}
