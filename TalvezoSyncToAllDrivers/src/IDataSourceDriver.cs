using System.Data;

namespace Talvezo.SyncToAll.Drivers
{
    public enum DriverTarget
    {
        Filebox,
        Outbox,
        // The name the ODBC driver gives its filebox target.
        DataSource = Filebox,
    }

    public interface IDataSourceDriver
    {
        string Type { get; }
        DriverTarget Target { get; }
        TestConnectionResult TestConnection(DriverRunContext context, System.Threading.CancellationToken ct);
    }

    public interface IFileboxDriver : IDataSourceDriver
    {
        void Run(DriverRunContext context, IFileboxSink sink, System.Threading.CancellationToken ct);
    }

    public interface IFileboxSink
    {
        void WriteTable(DataTable table);
    }

    public interface IOutboxDriver : IDataSourceDriver
    {
        void Run(DriverRunContext context, IOutboxSink sink, System.Threading.CancellationToken ct);
    }

    /// <summary>
    /// Runs in-process with a plain delegate, unlike IsolatedDriverHost, which needs a marshalled
    /// upload.
    /// </summary>
    public interface IOutboxRunner
    {
        OutboxOutcome RunOutbox(DriverRunContext context, System.Action<string> uploadManifestCsv);
    }

    public interface IOutboxSink
    {
        void Begin(OutboxRequest request);
        void WritePage(int chunk, int page, byte[] body);
        /// <summary>
        /// Rows is a long, so counts beyond the int range are allowed.
        /// </summary>
        void Complete(int chunks, long rows);
        void Fail(string message);
    }

    public interface IOutboxSinkFactory
    {
        IOutboxSink CreateSink(DriverRunContext context, System.Action<string> uploadManifestCsv);
    }

    public interface IOutboxFileSink : IOutboxSink
    {
        void WriteFile(System.IO.Stream content);
    }

    public enum DriverLogLevel
    {
        Info,
        Warn,
        Error,
        // The names the outbox writer uses: Diagnostic is the chattiest level, Warning is Warn.
        Diagnostic,
        Warning = Warn,
    }

    // A driver can live in its own AppDomain, so its callbacks into the host
    // go through this interface.
    public interface IDriverDiagnostics
    {
        void Report(string action, string json);
        void Log(DriverLogLevel level, string message);
    }
}
