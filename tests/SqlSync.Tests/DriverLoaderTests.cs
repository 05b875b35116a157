using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Talvezo.SyncToAll.Drivers;
using Xunit;

namespace SqlSync.Tests
{
    // Talvezo DriverLoader over Drivers/<folder>/driver.json folders.
    public class DriverLoaderTests
    {
        [Fact]
        public void Loader_ReadsTheManifests_LoadsOdbcInProcess_AndTheOutboxDriverInItsOwnAppDomain()
        {
            using (var loader = new DriverLoader(TestDrivers.Root, new AuthenticodeVerifier(), false))
            {
                Assert.Equal(new[] { "ODBC", "Probe" }, loader.InstalledTypes);

                var odbc = loader.Get("ODBC", out var error);
                Assert.Null(error);
                Assert.Equal(Path.Combine(TestDrivers.Root, "ODBC", "Talvezo.SyncToAll.Drivers.Odbc.dll"), odbc.GetType().Assembly.Location);
                Assert.IsAssignableFrom<IFileboxDriver>(odbc);

                var probe = Assert.IsType<IsolatedOutboxDriver>(loader.Get("Probe", out error));
                Assert.Contains("SqlSync.Tests|1.0.0.0|" + Path.Combine(TestDrivers.Root, "Probe", "SqlSync.Tests.dll"), probe.LoadedAssemblies());
                Assert.All(loader.Status, s => Assert.True(s.Loaded));
            }
        }

        [Fact]
        public void Loader_RefusesUnknownTypes_BadManifests_AndUnsignedDriversUnderTheDefaultPolicy()
        {
            var root = Harness.TempDir("drivers");
            Directory.CreateDirectory(Path.Combine(root, "Broken"));
            File.WriteAllText(Path.Combine(root, "Broken", "driver.json"), "{ \"type\": ");
            Directory.CreateDirectory(Path.Combine(root, "Future"));
            File.WriteAllText(Path.Combine(root, "Future", "driver.json"), "{\"type\":\"Future\",\"assembly\":\"f.dll\",\"class\":\"F\",\"contract_major\":2}");
            TestDrivers.Copy(Path.Combine(root, "Mislabelled"), "Talvezo.SyncToAll.Drivers.Odbc.dll");
            File.WriteAllText(Path.Combine(root, "Mislabelled", "driver.json"),
                "{\"type\":\"Sql\",\"assembly\":\"Talvezo.SyncToAll.Drivers.Odbc.dll\",\"class\":\"Talvezo.SyncToAll.Drivers.Odbc.OdbcDriver\",\"contract_major\":1}");

            using (var loader = new DriverLoader(root, new AuthenticodeVerifier(), false))
            {
                Assert.Equal(new[] { "Future", "Sql" }, loader.InstalledTypes);
                Assert.StartsWith("Drivers\\Broken\\driver.json is invalid: ", loader.Status.Single(s => s.Type == "Broken").Error);
                Assert.Null(loader.Get("Nope", out var error));
                Assert.Equal("Driver 'Nope' is not installed", error);
                Assert.Null(loader.Get("Future", out error));
                Assert.Equal("Driver 'Future' is disabled: built for driver contract 2, this SyncToAll supports contract 1", error);
                Assert.Null(loader.Get("Sql", out error));
                Assert.EndsWith("reports type 'ODBC' but driver.json says 'Sql'", error);
            }

            // The default policy checks Authenticode through Windows' wintrust, which Mono lacks: the driver is refused.
            using (var loader = SyncToAllDrivers.CreateLoader(TestDrivers.Root, new NameValueCollection()))
            {
                Assert.Null(loader.Get("ODBC", out var error));
                Assert.StartsWith("Driver 'ODBC' is disabled: signature check failed: ", error);
            }
        }
    }
}
