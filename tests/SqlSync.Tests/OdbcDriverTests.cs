using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.IO;
using System.Threading;
using Talvezo.SyncToAll.Drivers;
using Talvezo.SyncToAll.Drivers.Odbc;
using Xunit;

namespace SqlSync.Tests
{
    // The ODBC driver over Debian's unixODBC and the SQLite ODBC driver, on a database file the test makes.
    public class OdbcDriverTests : IDisposable
    {
        private const string SqliteOdbc = "/usr/lib/x86_64-linux-gnu/odbc/libsqlite3odbc.so";
        private readonly string _db = Path.Combine(Path.GetTempPath(), "odbc-" + Guid.NewGuid().ToString("N") + ".db");

        private string ConnectionString { get { return "Driver=" + SqliteOdbc + ";Database=" + _db; } }

        public OdbcDriverTests()
        {
            using (var connection = new OdbcConnection(ConnectionString))
            {
                connection.Open();
                foreach (var sql in new[] { "CREATE TABLE sales (id INTEGER, region TEXT, amount REAL)",
                    "INSERT INTO sales VALUES (1, 'north', 10.5), (2, 'south', 20.25), (3, 'east', 0)" })
                    using (var command = new OdbcCommand(sql, connection)) command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            File.Delete(_db);
        }

        private sealed class TableSink : IFileboxSink
        {
            public readonly List<DataTable> Tables = new List<DataTable>();
            public void WriteTable(DataTable table) { Tables.Add(table); }
        }

        [Fact]
        public void Run_QueriesTheOdbcSourceAndWritesItsRows()
        {
            var sink = new TableSink();
            int hooks = 0;
            var context = new DriverRunContext
            {
                ConnectionString = ConnectionString,
                RenderedQuery = "SELECT id, region, amount FROM sales WHERE amount > 0 ORDER BY id",
                BeforeRun = () => hooks++,
            };

            new OdbcDriver().Run(context, sink, CancellationToken.None);

            var table = Assert.Single(sink.Tables);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal("north", table.Rows[0]["region"]);
            Assert.Equal(20.25, Convert.ToDouble(table.Rows[1]["amount"]));
            Assert.Equal(2, hooks);   // before open and before the write
        }

        [Fact]
        public void TestConnection_OpensTheSource()
        {
            var result = new OdbcDriver().TestConnection(new DriverRunContext { ConnectionString = ConnectionString }, CancellationToken.None);

            Assert.True(result.Success);
        }

        [Fact]
        public void TestConnection_BadDriverThrowsTheDriverManagersError()
        {
            var context = new DriverRunContext { ConnectionString = "Driver=/nonexistent/libnoodbc.so;Database=" + _db };

            var error = Assert.Throws<OdbcException>(() => new OdbcDriver().TestConnection(context, CancellationToken.None));

            Assert.Contains("libnoodbc.so", error.Message);
        }
    }
}
