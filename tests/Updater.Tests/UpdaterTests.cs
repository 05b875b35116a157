using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CalsaTra;
using DRServiceUpdaterCommon;
using Mono.Unix.Native;
using Newtonsoft.Json.Linq;
using SyncInterfaces.Models;
using SyncToAllServiceCommon;
using Talvezo.DotNet.Utils.Logging;
using WELRAREX;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// The updater as Program joins it: an UpdaterRunner over the updater's context (its first tick
    /// runs in the constructor), against the backend stand-in.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        static UpdaterTests()
        {
            // As Program runs it here: without the registry key, AppStoragePath is the current directory.
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "upd-app-" + Guid.NewGuid().ToString("N"))).FullName;
            ContextBase.InitMappers();
            LogHelper.InitLogger("Updater.Tests", Path.Combine(Environment.CurrentDirectory, "updater.log"));
        }

        private readonly StandIn _backend = new StandIn();
        private readonly UpdaterServiceContext _context = new UpdaterServiceContext();
        private readonly List<UpdaterRunner> _runners = new List<UpdaterRunner>();

        private void PointSettingsAt(StandIn backend)
        {
            Assert.True(_context.CommitConfigFile(new ConfigSettings { UserName = StandIn.User, Password = StandIn.Password, Host = backend.Host }));
        }

        private static System.Timers.Timer TickTimer(UpdaterRunner runner) =>
            (System.Timers.Timer)typeof(UpdaterRunner).GetField("_tickTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(runner);

        /// <summary>Program's runner; its constructor ticks once. The minute timer is kept from firing during the test.</summary>
        private UpdaterRunner StartRunner()
        {
            PointSettingsAt(_backend);
            var runner = new UpdaterRunner(_context, new SyncToAllServiceContext());
            TickTimer(runner).Stop();
            _runners.Add(runner);
            return runner;
        }

        private static void Tick(UpdaterRunner runner)
        {
            typeof(UpdaterRunner).GetMethod("Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(runner, null);
            TickTimer(runner).Stop();
        }

        private void SeedUpgrade(int id, string version, string file = null, string filePath = null)
        {
            _backend.SeedCommand(id, "upgrade_version", new JObject { ["version"] = version, ["file"] = file, ["file_path"] = filePath }.ToString());
        }

        private string Marker => Path.Combine(_backend.State, "installer-ran.txt");

        /// <summary>The stand-in installer: a shell script that writes its arguments to the marker file.</summary>
        private string Installer(int exitCode) => $"#!/bin/sh\necho \"$@\" > '{Marker}'\nexit {exitCode}\n";

        private string Cached(string version) => Path.Combine(_context.VersionsDownloadPath, "talvezo_ver_" + version + ".exe");

        [Fact]
        public void EachTick_ReloadsSettings_AndPollsCommands()
        {
            using (var other = new StandIn())
            {
                _backend.SeedCommand(1, "sync_now_query_for_integration", "{}");
                other.SeedCommand(2, "sync_now_query_for_integration", "{}");

                var runner = StartRunner();
                Assert.True(_backend.Handed(1));
                // An action the updater does not know is not reported back.
                Assert.Null(_backend.Result(1));

                PointSettingsAt(other);
                Tick(runner);
                Assert.True(other.Handed(2));
            }
        }

        [Fact]
        public void UpgradeToRunningVersion_DoesNothing_AndReportsSuccess()
        {
            SeedUpgrade(3, _context.Version, "files/talvezo_ver_" + _context.Version + ".exe");

            StartRunner();

            Assert.Equal("SUCCESS", (string)_backend.Result(3)["status"]);
            Assert.False(File.Exists(Cached(_context.Version)));
        }

        [Fact]
        public void UpgradeToOtherVersion_DownloadsInstaller_RunsItSilent_AndReportsSuccess()
        {
            _backend.SeedFile("talvezo_ver_7.0.1.exe", Installer(0));
            SeedUpgrade(4, "7.0.1", "files/talvezo_ver_7.0.1.exe");

            StartRunner();

            Assert.Equal("SUCCESS", (string)_backend.Result(4)["status"]);
            Assert.Equal("/S", File.ReadAllText(Marker).Trim());
            Assert.True(File.Exists(Cached("7.0.1")));
        }

        [Fact]
        public void CachedInstaller_IsRunWithoutDownload()
        {
            // A cached file counts only above 1 000 000 bytes; the padding sits after the script's exit.
            Directory.CreateDirectory(_context.VersionsDownloadPath);
            File.WriteAllText(Cached("7.0.2"), Installer(0) + "#" + new string(' ', 1000000) + "\n");
            Assert.Equal(0, Syscall.chmod(Cached("7.0.2"), NativeConvert.FromOctalPermissionString("0755")));
            SeedUpgrade(5, "7.0.2", "files/not_seeded.exe");

            StartRunner();

            Assert.Equal("SUCCESS", (string)_backend.Result(5)["status"]);
            Assert.Equal("/S", File.ReadAllText(Marker).Trim());
        }

        [Fact]
        public void InstallerExitingNonZero_IsReportedAsFailed()
        {
            _backend.SeedFile("talvezo_ver_7.0.3.exe", Installer(3));
            SeedUpgrade(6, "7.0.3", "files/talvezo_ver_7.0.3.exe");

            StartRunner();

            var result = _backend.Result(6);
            Assert.Equal("ERROR", (string)result["status"]);
            Assert.Contains("code=3", (string)result["result"]);
            Assert.True(File.Exists(Marker));
        }

        [Fact]
        public void DownloadRefusedWith404_IsReportedAsFailed_WithoutRetrying()
        {
            SeedUpgrade(7, "7.0.4", "files/talvezo_ver_7.0.4.exe");

            StartRunner();

            var result = _backend.Result(7);
            Assert.Equal("ERROR", (string)result["status"]);
            Assert.Contains("404", (string)result["result"]);
            Assert.False(File.Exists(Marker));
        }

        [Fact]
        public void ShareCopy_WithoutWindowsCmd_IsReportedAsFailed()
        {
            SeedUpgrade(8, "7.0.5", filePath: @"\\server\share\talvezo_ver_7.0.5.exe");

            StartRunner();

            var result = _backend.Result(8);
            Assert.Equal("ERROR", (string)result["status"]);
            Assert.StartsWith(@"Error copy file from \\server\share\talvezo_ver_7.0.5.exe", (string)result["result"]);
        }

        [Fact]
        public void BadDetailsJson_IsReportedAsFailed()
        {
            _backend.SeedCommand(9, "upgrade_version", "{\"version\":");

            StartRunner();

            Assert.Equal("ERROR", (string)_backend.Result(9)["status"]);
        }

        public void Dispose()
        {
            foreach (var runner in _runners)
            {
                runner.Stop();
                TickTimer(runner).Dispose();
            }
            _backend.Dispose();
        }
    }
}
