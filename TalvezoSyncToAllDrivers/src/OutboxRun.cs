/*
 * Runs one outbox driver from start to finish and reduces the result to a serializable
 * OutboxOutcome. The driver must also implement IOutboxSinkFactory so it can create its own sink,
 * which is wrapped in ObservedOutboxSink before Run is called. The outcome counts as completed
 * only if Complete was the last state the driver set on the sink. Exceptions are caught and
 * returned as message, type name and stack trace, and the sink is disposed afterwards if it is
 * disposable.
 */
using System;

namespace Talvezo.SyncToAll.Drivers
{
    [Serializable]
    public sealed class OutboxOutcome
    {
        public bool Completed;
        public string Message;
        public string ExceptionType;
        public string StackTrace;
    }

    public static class OutboxRun
    {
        public static OutboxOutcome Execute(
            IOutboxDriver driver,
            DriverRunContext context,
            Action<string> uploadManifestCsv,
            System.Threading.CancellationToken ct)
        {
            if (driver == null)
            {
                throw new ArgumentNullException(nameof(driver));
            }

            // Without a factory there is no sink, so Execute returns a not-completed outcome
            // instead of throwing.
            var factory = driver as IOutboxSinkFactory;
            if (factory == null)
            {
                return new OutboxOutcome { Message = "Driver '" + driver.Type + "' writes to an outbox but cannot create it" };
            }

            IOutboxSink sink = null;
            try
            {
                // Exceptions from CreateSink are caught below as well. In that case the sink stays
                // null and there is nothing to dispose.
                sink = factory.CreateSink(context, uploadManifestCsv);
                var observed = new ObservedOutboxSink(sink);
                driver.Run(context, observed, ct);
                // A driver that returns without calling Complete or Fail gets the generic message.
                // One that called Fail gets its own message.
                if (observed.Completed)
                {
                    return new OutboxOutcome { Completed = true };
                }

                return new OutboxOutcome
                {
                    Message = observed.FailMessage ?? "Driver '" + driver.Type + "' ended without completing its outbox run",
                };
            }
            catch (Exception ex)
            {
                return new OutboxOutcome { Message = ex.Message, ExceptionType = ex.GetType().Name, StackTrace = ex.StackTrace };
            }
            finally
            {
                // Disposal errors are swallowed so they cannot replace the outcome already chosen.
                try { (sink as IDisposable)?.Dispose(); } catch { }
            }
        }
    }

    // Passes every call on to the sink it wraps and records whether the run
    // completed or failed.
    internal sealed class ObservedOutboxSink : IOutboxFileSink
    {
        private readonly IOutboxSink _inner;

        public ObservedOutboxSink(IOutboxSink inner)
        {
            _inner = inner;
        }

        public bool Completed { get; private set; }
        public string FailMessage { get; private set; }

        public void Begin(OutboxRequest request)
        {
            _inner.Begin(request);
        }

        public void WritePage(int chunk, int page, byte[] body)
        {
            _inner.WritePage(chunk, page, body);
        }

        public void WriteFile(System.IO.Stream content)
        {
            // WriteFile is always exposed so a driver can cast the sink, but it only works when
            // the wrapped sink takes files.
            var files = _inner as IOutboxFileSink;
            if (files == null)
            {
                throw new NotSupportedException("this outbox sink does not take files");
            }

            files.WriteFile(content);
        }

        public void Complete(int chunks, long rows)
        {
            // Completed is set after the inner call, so if the inner Complete throws, the run is
            // not counted as completed.
            _inner.Complete(chunks, rows);
            Completed = true;
        }

        public void Fail(string message)
        {
            // The message is recorded before the inner Fail so it survives an exception there. A
            // later Complete still sets Completed, and the last call wins.
            Completed = false;
            FailMessage = message;
            _inner.Fail(message);
        }
    }
}
