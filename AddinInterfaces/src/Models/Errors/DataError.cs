/*
 * Declares a resolver for one kind of data error: asynchronous validation over ControlObjects, a
 * resolve attempt and a help action, plus synchronous per-error queries for labels, help text and
 * codes. TryResolve's ConfirmOperation, a callback that takes a string and returns a bool, is
 * optional and defaults to null. UseCacheForValidate is the only settable property.
 */
using AddinInterfaces.Interfaces;
using Talvezo.DotNet.Models;
using Talvezo.DotNet.ServerModels;

namespace AddinInterfaces.Models.Errors
{
    public interface IDataErrorResolver
    {
        System.Threading.Tasks.Task<bool> TryResolve(ICallContext context, ControlObjects controlObjects, DataError err, ConfirmOperation confirmOperation = null);
        System.Threading.Tasks.Task<bool> Validate(ICallContext context, ControlObjects controlObjects);
        System.Threading.Tasks.Task DoHelpAction(ICallContext context, ControlObjects controlObjects, DataError err);

        void ClearResult();
        bool UseHelpAction(DataError err);
        string HelpActionLabel(DataError err);
        bool CanTryResolve(DataError err);
        string HelpString(DataError err);
        string FriendlyCode(DataError err);
        string DisplayName(DataError err);

        bool IsSelectable { get; }
        bool NeedPostRefresh { get; }
        bool RunOnFileOpen { get; }
        ErrorTestResult Result { get; }
        string Name { get; }
        bool UseCacheForValidate { get; set; }
    }

    public delegate bool ConfirmOperation(string str);
}
