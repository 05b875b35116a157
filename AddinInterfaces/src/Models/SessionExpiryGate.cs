using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.Logging;
using System;

namespace AddinInterfaces.Models
{
    /// <summary>
    /// Two-strike tolerance for the session-expired logout triggered by a non-authenticated
    /// REST response: the first auth failure is logged and only the second one - same session -
    /// forces re-login.
    /// </summary>
    public class SessionExpiryGate
    {
        public const string LegacyImmediateLogoutFlag = "session_expired__legacy_immediate_logout";

        private readonly object _gate = new object();
        private string _armedSessionId;

        public Func<bool> LegacyImmediateLogout { get; set; }

        /// <returns>True when this failure resolves the two-strike window, i.e. the caller
        /// should force re-login.</returns>
        public bool RegisterFailure(string sessionIdAtSend, string currentSessionId)
        {
            // Sends without a session id can neither arm nor fire the gate.
            if (sessionIdAtSend.IsNullOrWhiteSpace())
                return false;
            // failures of other sessions' sends never arm or fire this session's gate
            if (currentSessionId.IsNullOrWhiteSpace() || sessionIdAtSend != currentSessionId)
                return false;
            // The legacy flag skips the two-strike window and logs out on the first failure.
            if (LegacyImmediateLogout?.Invoke() == true)
                return true;

            bool armed;
            // The check and toggle must be atomic so two concurrent failures count as two strikes,
            // not one each.
            lock (_gate)
            {
                armed = _armedSessionId == sessionIdAtSend;
                // A second strike clears the arm, so a third failure starts a fresh window rather
                // than firing again.
                _armedSessionId = armed ? null : sessionIdAtSend;
            }

            if (!armed)
                LogHelper.Warn("Non-authenticated response - waiting for a second auth failure before session-expired logout");

            return armed;
        }

        /// <summary>A successful send proves the current session is alive - drop the arm.</summary>
        public void RegisterSuccess(string sessionIdAtSend, string currentSessionId)
        {
            if (sessionIdAtSend.IsNullOrWhiteSpace())
                return;
            // successes of other sessions say nothing about the current one (and must not disarm it)
            if (!currentSessionId.IsNullOrWhiteSpace() && sessionIdAtSend != currentSessionId)
                return;

            lock (_gate)
            {
                _armedSessionId = null;
            }
        }

        // a new session gets its own fresh two-strike window
        public void Reset()
        {
            lock (_gate)
            {
                _armedSessionId = null;
            }
        }
    }
}
