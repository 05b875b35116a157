/*
 * Fronts a driver loaded into a separate AppDomain. TestConnection and RunOutbox wrap the
 * context's Diagnostics and BeforeRun callbacks, plus any upload delegate, in cross-domain
 * wrappers, forward the call to the IsolatedDriverHost, and call Disconnect on the wrappers
 * afterwards. A counter guarded by _sync tracks calls in flight: Enter raises it before the host
 * call, and Leave lowers it in the finally block and pulses waiters so WaitIdle can tell when the
 * domain is quiet. The in-process Run entry is refused.
 */
namespace Talvezo.SyncToAll.Drivers
{
    using System;
    using System.Threading;

    /// <summary>
    /// An outbox driver that runs in its own AppDomain: calls go through its host, and the run context's
    /// callbacks cross the domain boundary as proxies that are disconnected after each call.
    /// </summary>
    public sealed class IsolatedOutboxDriver : IOutboxDriver, IDataSourceDriver, IOutboxRunner
    {
        private readonly IsolatedDriverHost _host;
        private int _active;                  // RunOutbox/TestConnection calls in flight (monitor-guarded)
        private readonly object _sync = new object();

        internal IsolatedOutboxDriver(IsolatedDriverHost host, string type, AppDomain domain)
        {
            _host = host;
            Type = type;
            Domain = domain;
        }

        public string Type { get; }
        public DriverTarget Target { get { return DriverTarget.Outbox; } }
        /// <summary>The domain the driver runs in.</summary>
        internal AppDomain Domain { get; }
        public string[] LoadedAssemblies() { return _host.LoadedAssemblies(); }

        /// <summary>Calls in flight; 0 once the driver's current exchange finished.</summary>
        internal int ActiveCalls { get { lock (_sync) { return _active; } } }

        /// <summary>Waits for the driver's current exchange to finish.</summary>
        internal bool WaitIdle(TimeSpan timeout)
        {
            // The deadline is fixed once, so repeated wakeups never stretch the total wait: with a
            // 5s timeout, a wakeup at 2s with calls still active waits only the remaining 3s.
            DateTime deadline = DateTime.UtcNow + timeout;
            lock (_sync)
            {
                while (_active > 0)
                {
                    TimeSpan left = deadline - DateTime.UtcNow;
                    // Monitor.Wait returns false on timeout; the final check still reports idle if
                    // the last call ended just as the wait ran out.
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_sync, left))
                    {
                        return _active == 0;
                    }
                }
                return true;
            }
        }

        public TestConnectionResult TestConnection(DriverRunContext context, CancellationToken ct)
        {
            if (context == null) { throw new ArgumentNullException("context"); }

            // Only non-null callbacks are wrapped; null ones stay null and are skipped when
            // disconnecting.
            var (diagnostics, beforeRun) = Proxies(context);
            Enter();
            try
            {
                return _host.TestConnection(context, diagnostics, beforeRun);
            }
            finally
            {
                // Leave runs before the disconnects and also when the host call throws, so the
                // in-flight count never stays raised.
                Leave();
                diagnostics?.Disconnect();
                beforeRun?.Disconnect();
            }
        }

        public OutboxOutcome RunOutbox(DriverRunContext context, Action<string> uploadManifestCsv)
        {
            if (context == null) { throw new ArgumentNullException("context"); }

            var (diagnostics, beforeRun) = Proxies(context);
            // A null upload delegate stays null, so the host receives no upload callback.
            var upload = uploadManifestCsv == null ? null : new CrossDomainUpload(uploadManifestCsv);
            Enter();
            try
            {
                return _host.RunOutbox(context, diagnostics, beforeRun, upload);
            }
            finally
            {
                Leave();
                diagnostics?.Disconnect();
                beforeRun?.Disconnect();
                upload?.Disconnect();
            }
        }

        public void Run(DriverRunContext context, IOutboxSink sink, CancellationToken ct)
        {
            // Always throws; this driver is reachable only through RunOutbox or TestConnection.
            throw new NotSupportedException("Driver '" + Type + "' runs in its own AppDomain; use IOutboxRunner.RunOutbox");
        }

        private void Enter() { lock (_sync) { _active++; } }
        /// <summary>
        /// PulseAll wakes every WaitIdle caller, and each rechecks the count under the lock.
        /// </summary>
        private void Leave() { lock (_sync) { _active--; Monitor.PulseAll(_sync); } }

        private static (CrossDomainDiagnostics, CrossDomainCallback) Proxies(DriverRunContext context)
        {
            return (context.Diagnostics == null ? null : new CrossDomainDiagnostics(context.Diagnostics),
                    context.BeforeRun == null ? null : new CrossDomainCallback(context.BeforeRun));
        }
    }
}
