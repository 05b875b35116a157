using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Threading;
using Microsoft.AnalysisServices.AdomdClient;

namespace Talvezo.SyncToAll.Drivers.Odbc
{
    /// <summary>
    /// The ODBC driver. The connection string's markers pick the client library this driver builds:
    /// <c>MSOLAP</c> means <see cref="Client.Adomd"/> (an Analysis Services cube), <c>ODBC</c> or
    /// <c>DSN=</c> means <see cref="Client.Odbc"/>, and anything else means <see cref="Client.SqlClient"/>.
    /// </summary>
    public sealed class OdbcDriver : IFileboxDriver, IDataSourceDriver
    {
        /// <summary>
        /// The driver-type id the driver registry binds this driver to.
        /// </summary>
        public const string DriverType = "ODBC";

        /// <summary>
        /// Fixed command timeout, in seconds, applied to each command.
        /// </summary>
        internal const int CommandTimeoutSeconds = 3000;

        #region IFileboxDriver

        /// <inheritdoc cref="IFileboxDriver.Target"/>
        public DriverTarget Target { get { return DriverTarget.DataSource; } }

        /// <summary>
        /// The driver-type id, <see cref="DriverType"/>.
        /// </summary>
        public string Type { get { return DriverType; } }

        /// <inheritdoc cref="IDataSourceDriver.TestConnection"/>
        /// <remarks>
        /// Opens the client selected by <see cref="ClientKind"/> on
        /// <see cref="DriverRunContext.ConnectionString"/>. For the ODBC and SQL clients,
        /// <see cref="DriverRunContext.BeforeRun"/>, when set, fires before the connection opens.
        /// </remarks>
        public TestConnectionResult TestConnection(DriverRunContext context, CancellationToken ct)
        {
            if (context == null) throw new ArgumentNullException("context");
            // ADOMD opens through its own AdomdConnection; the SQL clients go through a DbConnection.
            switch (ClientKind(context.ConnectionString))
            {
                case Client.Adomd:
                    OpenAdomd(context.ConnectionString);
                    break;
                case Client.Odbc:
                    // Open takes ownership of the new connection and disposes it.
                    Open(context.BeforeRun, new OdbcConnection(), context.ConnectionString);
                    break;
                default:
                    Open(context.BeforeRun, new SqlConnection(), context.ConnectionString);
                    break;
            }
            // This is reached only when the open succeeded. A failed open throws out of this
            // method instead of returning a failed result.
            return new TestConnectionResult { Success = true };
        }

        /// <summary>
        /// Runs the query and writes the result table. The client comes from
        /// <see cref="ClientKind"/>: ADOMD for an Analysis Services cube, the ADO.NET ODBC client
        /// for an ODBC connection string, otherwise the SQL client. For the ADOMD and ODBC clients,
        /// <see cref="DriverRunContext.BeforeRun"/> fires before the connection opens and again
        /// before the table is written.
        /// </summary>
        public void Run(DriverRunContext context, IFileboxSink sink, CancellationToken ct)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (sink == null) throw new ArgumentNullException("sink");

            switch (ClientKind(context.ConnectionString))
            {
                case Client.Adomd:
                    RunAdomd(context, sink);
                    break;
                case Client.Odbc:
                    RunDb(context, sink, context.BeforeRun,
                        delegate () { return (DbConnection)new OdbcConnection(); },
                        delegate () { return (DbCommand)new OdbcCommand(); },
                        delegate () { return (DbDataAdapter)new OdbcDataAdapter(); });
                    break;
                default:
                    // The SQL client passes no hook, so BeforeRun never fires on this run path,
                    // although TestConnection fires it for the same client.
                    RunDb(context, sink, null,
                        delegate () { return (DbConnection)new SqlConnection(); },
                        delegate () { return (DbCommand)new SqlCommand(); },
                        delegate () { return (DbDataAdapter)new SqlDataAdapter(); });
                    break;
            }
        }
        #endregion

        /// <summary>
        /// The client library a connection string is run with.
        /// </summary>
        internal enum Client
        {
            SqlClient, // Microsoft SQL Server, the fallback
            Odbc,      // ADO.NET ODBC client
            Adomd,     // Analysis Services cube (MSOLAP)
        }

        internal static Client ClientKind(string connectionString)
        {
            // MSOLAP identifies an Analysis Services cube, run through ADOMD.
            if (ContainsNoCase(connectionString, "MSOLAP")) return Client.Adomd;
            // An ODBC marker or a DSN keyword selects the ODBC client.
            if (ContainsNoCase(connectionString, DriverType) || ContainsNoCase(connectionString, "DSN=")) return Client.Odbc;
            return Client.SqlClient;
        }

        /// <summary>
        /// Shared ADO.NET query flow: <paramref name="beforeRun"/> fires first, then the connection
        /// opens and the command runs; when a result table is found, <paramref name="beforeRun"/>
        /// fires again immediately before <c>sink.WriteTable</c>.
        /// </summary>
        internal static void RunDb(DriverRunContext context, IFileboxSink sink, Action beforeRun,
            Func<DbConnection> connectionFactory, Func<DbCommand> commandFactory, Func<DbDataAdapter> adapterFactory)
        {
            if (beforeRun != null) beforeRun();
            using (DbConnection connection = connectionFactory())
            {
                // The connection string must be set before Open, on a freshly created connection.
                connection.ConnectionString = context.ConnectionString;
                connection.Open();

                DbCommand command = commandFactory();
                command.Connection = connection;
                command.CommandText = context.RenderedQuery;
                // 3000 seconds is 50 minutes. The same value is used on the ADOMD path.
                command.CommandTimeout = CommandTimeoutSeconds;
                // The command is disposed inside the connection's using block, so it is released
                // before the connection closes.
                using (command)
                {
                    DbDataAdapter adapter = adapterFactory();
                    adapter.SelectCommand = command;
                    // The adapter is disposed first, then the command, then the connection, in
                    // reverse order of creation.
                    using (adapter)
                    {
                        DataSet dataSet = new DataSet();
                        adapter.Fill(dataSet);
                        // A batch can return several result sets. The last one with rows wins, and
                        // an all-empty batch falls back to its first table. For example, tables
                        // with 0, 5, 0 and 3 rows give the fourth table, while tables with 0 and 0
                        // rows give the first.
                        DataTable resultTable = LastTableWithRows(dataSet);
                        // When the dataset has no tables, nothing is written and the second hook
                        // call is skipped.
                        if (resultTable == null) return;
                        // The hook fires a second time here, after the query has finished, so it
                        // runs twice on every run that writes.
                        if (beforeRun != null) beforeRun();
                        sink.WriteTable(resultTable);
                    }
                }
            }
        }

        /// <summary>
        /// The last table of the dataset that carries at least one row; when no table carries rows,
        /// the first table; <c>null</c> when the dataset has no tables.
        /// </summary>
        internal static DataTable LastTableWithRows(DataSet dataSet)
        {
            DataTable resultTable = null;
            foreach (DataTable table in dataSet.Tables)
            {
                // The first table is remembered so that a batch with no rows still yields a table.
                if (resultTable == null) resultTable = table;
                // Empty tables never replace an earlier pick.
                if (table.Rows.Count == 0) continue;
                resultTable = table;
            }
            return resultTable;
        }

        #region ADOMD query flow (Analysis Services cube)

        /// <summary>
        /// ADOMD query flow for <c>MSOLAP</c> connection strings: fires
        /// <see cref="DriverRunContext.BeforeRun"/>, runs the query, fires it again and writes the table.
        /// </summary>
        private static void RunAdomd(DriverRunContext context, IFileboxSink sink)
        {
            if (context.BeforeRun != null) context.BeforeRun();
            using (AdomdConnection connection = new AdomdConnection())
            {
                connection.ConnectionString = context.ConnectionString;
                connection.Open();

                AdomdCommand command = new AdomdCommand
                {
                    Connection = connection,
                    CommandText = context.RenderedQuery,
                    CommandTimeout = CommandTimeoutSeconds
                };

                using (command)
                {
                    AdomdDataAdapter adapter = new AdomdDataAdapter
                    {
                        SelectCommand = command
                    };

                    using (adapter)
                    {
                        DataTable sourceDataTable = new DataTable();

                        // ADOMD fills a single table, and it is written even when it holds no
                        // rows. This differs from the ADO.NET path, which skips writing when there
                        // are no tables.
                        adapter.Fill(sourceDataTable);
                        // As on the ADO.NET path, the hook fires again after the query and before
                        // the write.
                        if (context.BeforeRun != null) context.BeforeRun();
                        sink.WriteTable(sourceDataTable);
                    }
                }
            }
        }

        /// <summary>Opens the ADOMD connection (no query).</summary>
        private static void OpenAdomd(string connectionString)
        {
            using (AdomdConnection connection = new AdomdConnection())
            {
                connection.ConnectionString = connectionString;
                connection.Open();
            }
        }
        #endregion

        /// <summary>
        /// Fires <paramref name="beforeRun"/> when set, then opens and disposes the connection.
        /// </summary>
        private static void Open(Action beforeRun, DbConnection connection, string connectionString)
        {
            // The hook fires even if the open then fails.
            if (beforeRun != null) beforeRun();
            using (connection)
            {
                connection.ConnectionString = connectionString;
                connection.Open();
            }
        }

        /// <summary>Case-insensitive substring test.</summary>
        private static bool ContainsNoCase(string value, string part)
        {
            // A null connection string matches nothing, so it falls through to the SQL client.
            return value != null && value.IndexOf(part, StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
    }
}
