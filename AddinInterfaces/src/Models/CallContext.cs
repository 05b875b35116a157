/*
 * Carries the per-call state an operation works with: the managed file, UI context, ribbon
 * control, cancellation source, agent context and call parameters. The constructor fixes the file
 * and UI, and the other properties are set afterwards. CloneWithNewToken builds a sibling context
 * that has a fresh cancellation source. ReInitFile swaps the file in place, and FilePath follows
 * it.
 */
using AddinInterfaces.Interfaces;
using AddinInterfaces.Models.Widgets;
using AddinInterfaces.AgentChannels;
using Microsoft.Office.Core;

namespace AddinInterfaces.Models
{
    public class CallContext : ICallContext
    {
        private IRibbonControl _ribbonControl;

        public CallContext(ManagedFileServerData file, IUIContext ui)
        {
            File = file;
            UI = ui;
        }



        public IRunningAppContextArgs RunningApp { get; set; }

        public IRibbonControl RibbonControl
        {
            get => _ribbonControl;
            set
            {
                _ribbonControl = value;
                // Keeps RibbonControlId in step with the control; assigning null clears the id as
                // well.
                RibbonControlId = value?.Id;
            }
        }

        public string RibbonControlId { get; private set; }

        public ManagedFileServerData File { get; private set; }

        public System.Threading.CancellationTokenSource Cts { get; set; }

        public IUIContext UI { get; }

        public object Param { get; set; }
        public ApplicationEvents AppEventSource { get; set; }
        public string FilePath => File?.FilePath;

        public IAgentInvocationContext Agent { get; set; }

        /// <summary>
        /// Every new context starts with ManageDataErrors on and the other flags off.
        /// </summary>
        public CallContextParams CallParams { get; set; } = new() { ManageDataErrors = true };

        public bool UITriggered { get; set; } = true;

        /// <summary>
        /// Param and RibbonControl are not carried over. CallParams is shared by reference, so
        /// changing a flag through either context affects both.
        /// </summary>
        public static ICallContext CloneWithNewToken(ICallContext context)
        {
            return new CallContext(context.File, context.UI)
            {
                Cts = new System.Threading.CancellationTokenSource(),
                RunningApp = context.RunningApp,
                AppEventSource = context.AppEventSource,
                CallParams = context.CallParams,
                Agent = context.Agent,
                UITriggered = context.UITriggered
            };
        }

        public void ReInitFile(ManagedFileServerData file)
        {
            File = file;
        }




    }
}
