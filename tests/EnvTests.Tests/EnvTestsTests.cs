using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using EnvTest.Testers;
using Newtonsoft.Json;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Json;
using FileSync.Tests;
using Xunit;

namespace EnvTests.Tests
{
    /// <summary>
    /// Each environment tester run through TestManager against the file sync service (hosted in the
    /// test) and the backend stand-in. One class, so the services never run side by side.
    /// </summary>
    public class EnvTestsTests : IDisposable
    {
        public void Dispose() => Directory.Delete(Temp.Root, true);

        private static string Folders(params string[] paths) =>
            JsonConvert.SerializeObject(paths.Select((path, i) => new { id = i + 1, path, autosync = true, subfolders = true, version = "1" }));

        /// <summary>Runs one tester against a started service whose server lists the given folders.</summary>
        private static EnvTestResult RunAgainstService(StandIn backend, string test, string[] folders, Action<Run> before = null, Action<SyncService> after = null, Action<SyncService> started = null)
        {
            backend.Seed("directories.json", Folders(folders));
            using (var service = new SyncService(backend))
            {
                Assert.True(service.Start());
                started?.Invoke(service);
                var run = new Run(service.Context, test);
                before?.Invoke(run);
                var result = run.Go()[test].LastResult;
                after?.Invoke(service);
                return result;
            }
        }

        [Fact]
        public void ServiceHealth_FailsOnMono_WhereTheServiceControllerHasNoStatus()
        {
            using (var backend = new StandIn())
            {
                string serviceName = null;
                var result = RunAgainstService(backend, TestConstants.SERVICE_HEALTH_TEST, new[] { Temp.NewDir("watch") }, after: s => serviceName = s.Context.ServiceName);
                Assert.False(result.Success);
                Assert.StartsWith($"{serviceName} is not running. (Error querying service status message=The method or operation is not implemented.", result.Info);
                Assert.Contains("ServiceController", result.Info);
            }
        }

        [Fact]
        public void ServerHealth_ReportsTheHostItChecked()
        {
            using (var backend = new StandIn())
            {
                var result = RunAgainstService(backend, TestConstants.SERVER_HEALTH_TEST, new[] { Temp.NewDir("watch") });
                Assert.True(result.Success);
                Assert.Equal(backend.Host, result.Info);
            }
        }

        [Fact]
        public void Credentials_AreValid_WhenTheServerTakesTheLogin()
        {
            using (var backend = new StandIn())
            {
                int logins = 0;
                var result = RunAgainstService(backend, TestConstants.CREDENTIALS_TEST, new[] { Temp.NewDir("watch") },
                    before: _ => logins = backend.Received("login").Count);
                Assert.True(result.Success);
                Assert.Equal(logins + 1, backend.Received("login").Count);
            }
        }

        [Fact]
        public void SyncFolders_ListsTheFoldersWithTheirState_AndFailsOnAnOfflineOne()
        {
            using (var backend = new StandIn())
            {
                var online = Temp.NewDir("watch");
                var missing = Path.Combine(Temp.Root, "missing");
                var result = RunAgainstService(backend, TestConstants.SYNC_FOLDERS_TEST, new[] { online, missing });
                Assert.False(result.Success);
                Assert.Equal(missing + "," + Environment.NewLine, result.Info);
                var folders = JsonUtils.Deserialize<List<FolderSettings>>(result.RawData).ToDictionary(f => f.FolderPath, f => f.Status);
                Assert.Equal(new Dictionary<string, FolderSettings.FolderStatus> { [online] = FolderSettings.FolderStatus.Online, [missing] = FolderSettings.FolderStatus.Offline }, folders);
            }
        }

        [Fact]
        public void SyncFoldersFullReport_ScansTheFoldersItIsGiven()
        {
            using (var backend = new StandIn())
            {
                var watch = Temp.NewDir("watch");
                Directory.CreateDirectory(Path.Combine(watch, "sub", "deeper"));
                var missing = Path.Combine(Temp.Root, "missing");
                var result = RunAgainstService(backend, TestConstants.SYNC_FOLDERS_FULL_REPORT_TEST, new[] { watch },
                    before: run => run[TestConstants.SYNC_FOLDERS_FULL_REPORT_TEST].ExtraParamToSend = new List<FolderSettings>
                    {
                        new FolderSettings { FolderPath = watch, FolderIncludeSub = true },
                        new FolderSettings { FolderPath = missing, FolderIncludeSub = true },
                    });
                // Each folder and subfolder scanned (inode, write probe) with its outcome.
                Assert.True(result.Success);
                var report = JsonUtils.Deserialize<Dictionary<string, MultiParamResult>>(result.Info).ToDictionary(e => e.Key, e => (e.Value.Success, e.Value.Data));
                Assert.Equal(new Dictionary<string, (bool, string)>
                {
                    [watch] = (true, null),
                    [Path.Combine(watch, "sub")] = (true, null),
                    [Path.Combine(watch, "sub", "deeper")] = (true, null),
                    [missing] = (false, "Does not exists"),
                }, report);
            }
        }

        [Fact]
        public void DownloadUpload_DownloadsEachServerFile_ChecksIt_AndUploadsIt()
        {
            using (var backend = new StandIn())
            {
                backend.Seed("files/a.xlsx", "first test file");
                backend.Seed("files/b.xlsx", "second test file");
                // A cancel sent during an earlier run (the CancelTests message) does not fail this one.
                var result = RunAgainstService(backend, TestConstants.DOWNLOAD_UPLOAD_TEST, new[] { Temp.NewDir("watch") },
                    started: s => s.Watcher.CancelRunningTests());
                Assert.True(result.Success, result.Info);
                Assert.Equal("2 files tested OK", result.Info);
                Assert.Equal(new[] { "first test file", "second test file" }, backend.Received("test_upload").Select(File.ReadAllText).OrderBy(t => t));
            }
        }

        [Fact]
        public void WorkingDirectoryPermission_ProbesTheWorkingFolderAndItsSubfolders()
        {
            using (var backend = new StandIn())
            {
                string workingDir = null;
                var result = RunAgainstService(backend, TestConstants.WORKING_DIR_PERMISSION_TEST, new[] { Temp.NewDir("watch") }, after: s => workingDir = s.Context.WorkingDir);
                Assert.True(result.Success);
                var probed = JsonUtils.Deserialize<List<FolderSettings>>(result.RawData).Select(f => f.FolderPath).ToList();
                Assert.Equal(new[] { workingDir }.Concat(Directory.GetDirectories(workingDir)), probed);
                Assert.Equal($"{probed.Count} folders/subfolders tested OK.", result.Info);
            }
        }

        [Fact]
        public void ResyncDirectoryPermissions_ChecksTheFoldersAgainNow()
        {
            using (var backend = new StandIn())
            {
                var late = Path.Combine(Temp.Root, "late");
                var result = RunAgainstService(backend, TestConstants.RE_SYNC_DIRECTORY_PERMISSIONS_TEST, new[] { late },
                    before: _ => Directory.CreateDirectory(late));
                Assert.True(result.Success);
                var folder = JsonUtils.Deserialize<List<FolderSettings>>(result.Info).Single();
                Assert.Equal((late, FolderSettings.FolderStatus.Online), (folder.FolderPath, folder.Status));
            }
        }

        [Fact]
        public void ATester_TimesOut_WhenTheServiceDoesNotAnswer()
        {
            var run = new Run(new TestContext(Temp.NewDir("service")), TestConstants.SERVER_HEALTH_TEST);
            run[TestConstants.SERVER_HEALTH_TEST].TimeoutMilli = 2000;
            var clock = Stopwatch.StartNew();
            var result = run.Go()[TestConstants.SERVER_HEALTH_TEST].LastResult;
            Assert.InRange(clock.ElapsedMilliseconds, 2000, 10000);
            run.Manager.EndTests();
            Assert.False(result.Success);
            Assert.Equal("Timeout", result.Info);
        }
    }
}
