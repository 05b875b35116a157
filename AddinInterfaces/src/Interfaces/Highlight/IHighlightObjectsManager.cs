/*
 * Declares a coordinator for highlighting that holds IHighlightObjectsHandler instances added
 * through RegisterHandler. It lists, highlights, unhighlights and refreshes lists of objects, and
 * can check whether the feature is enabled for a call context. The list and refresh calls take an
 * optional object type and worksheet, and both default to null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace AddinInterfaces.Interfaces.Highlight
{
    public interface IHighlightObjectsManager
    {
        bool IsHighlightObjectsFeatureEnabled(ICallContext context);

       [SuppressMessage("ReSharper", "InconsistentNaming")]
        List<IHighlightObject> GetObjectsToHighlight(ICallContext context, Type highlightObjectType=null, string worksheet = null);
        Task<bool> HighlightObjects(ICallContext context, List<IHighlightObject> objectsList);
        Task<bool> RemoveHighlightFromObjects(ICallContext context, List<IHighlightObject> objectsList);
        Task<bool> RefreshHighlightsOnObjects(ICallContext context, List<IHighlightObject> objectsList);
        Task<bool> RefreshHighlights(ICallContext context, Type highlightObjectType=null, string worksheet = null);

        void RegisterHandler(IHighlightObjectsHandler handler);
        IEnumerable<string> GetAllHighlightNamesPrefixes();
        void End();
    }
}
