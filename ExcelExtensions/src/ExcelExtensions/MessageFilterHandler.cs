/*
 * Lets calls to a busy COM server from this thread be retried instead of failing, and stops
 * waiting when the shared CancellationTokenSource is cancelled or after five minutes. Register
 * installs this object with CoRegisterMessageFilter and keeps the filter it replaced, and Revoke
 * puts that one back, so Revoke belongs after Register on the same thread. COM then calls the
 * interface methods during outgoing calls. HandleInComingCall accepts everything,
 * RetryRejectedCall decides whether a rejected call is retried, and MessagePending decides whether
 * a long wait goes on. Registration errors are logged, never thrown.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.Date;

namespace ExcelExtensions
{
    public class MessageFilterHandler : MessageFilterHandler.IOleMessageFilter
    {
        public enum SERVERCALL
        {
            SERVERCALL_ISHANDLED = 0,
            SERVERCALL_REJECTED = 1,
            SERVERCALL_RETRYLATER = 2
        }

        public enum PENDINGTYPE
        {
            PENDINGTYPE_TOPLEVEL = 0,
            PENDINGTYPE_NESTED = 1
        }

        public enum PENDINGMSG
        {
            PENDINGMSG_CANCELCALL = 0,
            PENDINGMSG_WAITNOPROCESS = 1,
            PENDINGMSG_WAITDEFPROCESS = 2
        }

        /// <summary>
        /// The GUID is the system IID of IOleMessageFilter, and PreserveSig makes each method's int
        /// go back to COM unchanged as its result.
        /// </summary>
        [ComImport(), Guid("00000016-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IOleMessageFilter
        {
            [PreserveSig]
            int HandleInComingCall(
                int dwCallType,
                IntPtr hTaskCaller,
                int dwTickCount,
                IntPtr lpInterfaceInfo);

            [PreserveSig]
            int RetryRejectedCall(
                IntPtr hTaskCallee,
                int dwTickCount,
                int dwRejectType);

            [PreserveSig]
            int MessagePending(
                IntPtr hTaskCallee,
                int dwTickCount,
                int dwPendingType);
        }

        [DllImport("ole32.dll")]
        public static extern int CoRegisterMessageFilter(
            IOleMessageFilter lpMessageFilter,
            out IOleMessageFilter lplpMessageFilter);

        private readonly CancellationTokenSource _cts;
        /// <summary>
        /// Holds the filter that Register displaced and is null before Register runs; Revoke passes
        /// whatever it holds back to CoRegisterMessageFilter.
        /// </summary>
        private IOleMessageFilter _oldFilter = null;

        public MessageFilterHandler(CancellationTokenSource cts)
        {
            this._cts = cts;
        }

        public void Register()
        {
            // A nonzero HRESULT is only logged, so the caller carries on without this filter in
            // place.
            var hr = CoRegisterMessageFilter(this, out this._oldFilter);
            if (hr != 0)
            {
                LogHelper.Error(String.Format("CoRegisterMessageFilter failed with error : {0}", hr));
            }
        }

        public void Revoke()
        {
            var hr = CoRegisterMessageFilter(this._oldFilter, out var _);
            if (hr != 0)
            {
                LogHelper.Error(String.Format("CoRegisterMessageFilter Revoke failed with error : {0}", hr));
            }
        }

        /*
         * IOleMessageFIlter
         *
         */
        int IOleMessageFilter.HandleInComingCall(
            int dwCallType,
            IntPtr hTaskCaller,
            int dwTickCount,
            IntPtr lpInterfaceInfo)
        {
            // Logs only on whole-second tick counts, such as 3000 but not 3001, so frequent calls
            // rarely reach the log.
            if (dwTickCount > 0 && dwTickCount % 1000 == 0)
            {
                LogHelper.Info(String.Format("IOleMessageFilter->HandleInComingCall: dwCallType={0} hTaskCaller={1} dwTickCount={2}", dwCallType, hTaskCaller, dwTickCount));
            }

            return (int)SERVERCALL.SERVERCALL_ISHANDLED;
        }

        int IOleMessageFilter.RetryRejectedCall(
            IntPtr hTaskCallee,
            int dwTickCount,
            int dwRejectType)
        {
            LogHelper.Info(String.Format("IOleMessageFilter->RetryRejectedCall: dwRejectType={0} hTaskCallee={1} dwTickCount={2}", dwRejectType, hTaskCallee, dwTickCount));
            // COM treats -1 as "cancel the call" and a non-negative value as "retry". Only a
            // RETRYLATER rejection is retried here, and only while the token has not been
            // cancelled.
            if (dwRejectType == (int)SERVERCALL.SERVERCALL_RETRYLATER)
            {
                if (this._cts != null && this._cts.IsCancellationRequested)
                {
                    return -1;
                }
                return 99; //RETRYAFTERMS
            }

            // Any other reject type, such as SERVERCALL_REJECTED, fails the call at once.
            return -1;
        }

        int IOleMessageFilter.MessagePending(
            IntPtr hTaskCallee,
            int dwTickCount,
            int dwPendingType)
        {
            // Uses the same whole-second log throttle as HandleInComingCall.
            if (dwTickCount > 0 && dwTickCount % 1000 == 0)
            {
                LogHelper.Info(String.Format("IOleMessageFilter->MessagePending: dwPendingType={0} hTaskCallee={1} dwTickCount={2}",((PENDINGTYPE)dwPendingType).ToString(), hTaskCallee, dwTickCount));
            }
            // Gives up after 5 minutes, even when nothing cancelled the token.
            if ((this._cts != null && this._cts.IsCancellationRequested) || dwTickCount > DateUtils.MillisecondsIn5Minutes)
            {
                return (int)PENDINGMSG.PENDINGMSG_CANCELCALL;
            }

            // return PENDINGMSG_WAITDEFPROCESS to tell OLE to dispatch the waiting message and
            // wait for it normally, without showing the busy dialog box
            return (int)PENDINGMSG.PENDINGMSG_WAITDEFPROCESS;
        }
    }
}
