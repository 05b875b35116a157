using System.Dynamic;
using System.Threading;
using AddinInterfaces.AgentChannels;
using AddinInterfaces.Models;
using Microsoft.Office.Core;

namespace AddinInterfaces.Interfaces;

/// <summary>
/// State carried through one user or system action: file, UI, cancellation, ribbon source and
/// free-form parameters.
/// </summary>
public interface ICallContext
{
    /// <summary>
    /// Default null since many times is not relevant and I don't want to recreate the instance
    /// </summary>
    IRunningAppContextArgs RunningApp { get; }
    /// <summary>
    /// Default null since many times is not relevant, so I don't have to spin it every time as it does take around 200ms
    /// </summary>
    IRibbonControl RibbonControl { get; }
    /// <summary>
    /// The ribbon control id is exposed separately from RibbonControl, which is often null.
    /// </summary>
    string RibbonControlId { get; }
    /// <summary>
    /// File can be replaced later through ReInitFile.
    /// </summary>
    ManagedFileServerData File { get; }

    /// <summary>
    /// Cancelling this source signals every operation that shares the context.
    /// </summary>
    CancellationTokenSource Cts { get; }

    IUIContext UI { get; }
    /// <summary>
    /// In common wait for a specific object to hold some state that may be related to the action the user performs
    /// The param can hold more detailed information than what the context and emailing holds
    /// </summary>
    object Param { get; set; }

    /// <summary>
    /// Separates actions started from the UI from those started by the system.
    /// </summary>
    bool UITriggered { get; }

    /// <summary>
    /// Settable, so an event source can be attached after the context is built.
    /// </summary>
    ApplicationEvents AppEventSource { get; set; }

    /// <summary>
    /// FilePath is where the files actually writes and read <see cref="Talvezo.DotNet.Utils.Paths.GetMacroDirPath"/>
    /// File (ManagedFileServerData <see cref="Talvezo.DotNet.Utils.Paths.GetUiDirPath(AddinInterfaces.Models.ManagedFileServerData)"/>
    /// holdes more information like local path that is created while downloading the file and the actual published path <see cref="Talvezo.DotNet.Utils.Paths.GetUiDirPath(AddinInterfaces.Models.ManagedFileServerData)"/>
    /// </summary>
    string FilePath { get; }

    /// <summary>
    /// Settable parameters for the call, alongside Param.
    /// </summary>
    CallContextParams CallParams { get; set; }

    /// <summary>
    /// Settable agent channel, attached after construction when needed.
    /// </summary>
    IAgentInvocationContext Agent { get; set; }

    /// <summary>
    /// Replaces File for the rest of the call. Values read from File before this call are stale
    /// afterwards.
    /// </summary>
    void ReInitFile(ManagedFileServerData file);
}
