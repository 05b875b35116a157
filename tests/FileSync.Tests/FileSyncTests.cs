using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using LormeVio.DB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.Json;
using WELRAREX.FeatureFlags;
using Xunit;

namespace FileSync.Tests
{
    /// <summary>
    /// The file sync service's jobs against the backend stand-in, on folders and .xlsx files each
    /// test makes. One class, so the services never run side by side.
    /// </summary>
    public class FileSyncTests : IDisposable
    {
        static FileSyncTests() => SyncService.InitLog();

        public void Dispose() => Directory.Delete(Temp.Root, true);

        private static string Folders(params object[] folders) => JsonConvert.SerializeObject(folders);

        private static object AutoSyncFolder(int id, string path) => new { id, path, autosync = true, subfolders = true, version = "1" };

        private static JArray ReceivedArray(StandIn backend, string kind, string machine) => JArray.Parse(backend.ReceivedText(kind, machine + ".json"));

        /// <summary>Seeds a server location for the folder and the given files of it as tracked (the poll's sync list).</summary>
        private static void SeedTracked(StandIn backend, params (string Uuid, string Dir, string File)[] files)
        {
            backend.Seed("locations.json", JsonConvert.SerializeObject(files.Select(f => f.Dir).Distinct()
                .Select(d => new { uuid = files.First(f => f.Dir == d).Uuid, path = d, auto_sync = true })));
            backend.Seed("sync_list.json", JsonConvert.SerializeObject(files.Select((f, i) =>
                new { id = (i + 1).ToString(), location = f.Uuid, uuid = f.Uuid, filename = f.File, path = f.Dir, auto_sync = true })));
            foreach (var f in files) File.WriteAllText(Path.Combine(f.Dir, f.File), "v1 " + f.File);
        }

        /// <summary>A rename(2), as a user's rename is; Mono's File.Move links and unlinks, which the watcher sees as create and delete.</summary>
        private static void Rename(string from, string to) => Process.Start("mv", $"\"{from}\" \"{to}\"").WaitForExit();

        private static bool Uploaded(StandIn backend, string fileName, int count = 1, int ms = 10000) =>
            Temp.WaitUntil(() => backend.Received("uploads").Count(f => f.EndsWith("_" + fileName)) >= count, ms);

        [Fact]
        public void Start_LogsIn_TakesTheServerFolders_RegistersThemAndWatches()
        {
            using (var backend = new StandIn())
            {
                var watch = Temp.NewDir("watch");
                var sub = Directory.CreateDirectory(Path.Combine(watch, "sub")).FullName;
                File.WriteAllText(Path.Combine(sub, "s.xlsx"), "s");
                backend.Seed("directories.json", Folders(AutoSyncFolder(1, watch)));
                using (var service = new SyncService(backend))
                {
                    Assert.True(service.Start());

                    var key = service.Context.MachineKey;
                    var login = JObject.Parse(File.ReadAllText(backend.Received("login").Single()));
                    Assert.Equal(("SYNC_SERVICE", key), ((string)login["DeviceType"], (string)login["MachineKey"]));
                    Assert.Equal(FolderSettings.FolderStatus.Online, service.Watcher.Folders.Single().Status);
                    // The checked folders are written back, then the root and the subfolder holding an
                    // Excel file are registered, each with its own ini.
                    Assert.Equal(watch, (string)ReceivedArray(backend, "directories", key).Single()["path"]);
                    var locations = ReceivedArray(backend, "locations", key);
                    Assert.Equal(new[] { watch, sub }, locations.Select(l => (string)l["path"]).OrderBy(p => p, StringComparer.Ordinal));
                    Assert.Equal(SyncFileConfig.GetConfig(sub).FolderID, (string)locations.Single(l => (string)l["path"] == sub)["uuid"]);
                    Assert.Equal(key, (string)JObject.Parse(backend.ReceivedText("polling", "last_file.json"))["machine_id"]);
                    // Watching and polling run: the auto-sync folder's file goes up.
                    Assert.True(Uploaded(backend, "s.xlsx"));
                }
            }
        }

        [Fact]
        public void Start_LocationsRefused_GivesUpOnThemWhenStopped()
        {
            using (var backend = new StandIn { FailLocations = true })
            {
                backend.Seed("directories.json", Folders(AutoSyncFolder(1, Temp.NewDir("watch"))));
                using (var service = new SyncService(backend))
                {
                    var start = Task.Run(() => service.Start());
                    Assert.True(Temp.WaitUntil(() => backend.LocationAttempts > 0));
                    service.Stop();
                    // The refused page is not sent again and again: the start ends.
                    Assert.True(start.Wait(30000));
                    Assert.True(backend.LocationAttempts <= 3);
                }
            }
        }

        [Fact]
        public void Start_WithoutServerFolders_TakesTheLegacyFolderFile_AndDeletesIt()
        {
            using (var backend = new StandIn())
            using (var service = new SyncService(backend))
            {
                var watch = Temp.NewDir("watch");
                using (var file = File.Create(service.Context.FolderSettings))
                {
                    new XmlSerializer(typeof(List<FolderSettings>)).Serialize(file, new List<FolderSettings>
                    {
                        new FolderSettings { Id = 4, FolderPath = watch, FolderIncludeSub = true, AutoSync = true }
                    });
                }

                Assert.True(service.Start());

                var written = ReceivedArray(backend, "directories", service.Context.MachineKey).Single();
                Assert.Equal((4, watch), ((int)written["id"], (string)written["path"]));
                Assert.False(File.Exists(service.Context.FolderSettings));
                Assert.NotNull(SyncFileConfig.GetConfig(watch));
            }
        }

        [Fact]
        public void Status_OfflineFolders_AreReported_AndNeitherRegisteredNorWatched()
        {
            using (var backend = new StandIn())
            {
                var watch = Temp.NewDir("watch");
                // Tests run as root, for whom chmod does not stop a write. This folder's path is so long
                // (under PATH_MAX) that it exists but the write probe's file name does not fit.
                var unwritable = Temp.NewDir("deep");
                while (unwritable.Length < 4060) unwritable = Path.Combine(unwritable, new string('d', Math.Min(200, 4060 - unwritable.Length)));
                Directory.CreateDirectory(unwritable);
                var missing = watch + "-missing";
                backend.Seed("directories.json", Folders(AutoSyncFolder(1, watch), AutoSyncFolder(2, unwritable), AutoSyncFolder(3, missing)));

                using (var service = new SyncService(backend))
                {
                    Assert.True(service.Start());

                    var status = JArray.Parse(File.ReadAllText(backend.Received("directories_status").Single()));
                    Assert.Equal(new[] { "1:ONLINE", "2:OFFLINE", "3:OFFLINE" }, status.Select(s => $"{s["id"]}:{s["status"]}").OrderBy(s => s));
                    Assert.Equal(watch, (string)ReceivedArray(backend, "locations", service.Context.MachineKey).Single()["path"]);
                    Assert.Null(SyncFileConfig.GetConfig(unwritable));
                }
            }
        }

        [Fact]
        public void SyncUp_NewAndChangedFiles_AreUploadedRecordedAndReported()
        {
            using (var backend = new StandIn())
            {
                var watch = Temp.NewDir("watch");
                backend.Seed("directories.json", Folders(AutoSyncFolder(1, watch)));
                SeedTracked(backend, ("loc-1", watch, "tracked.xlsx"));
                using (var service = new SyncService(backend))
                {
                    Assert.True(service.Start());
                    // The server's tracked file goes up at start.
                    Assert.True(Uploaded(backend, "tracked.xlsx"));

                    using (var pipe = new PipeTalk(service.Context.PipeName))
                    {
                        File.WriteAllText(Path.Combine(watch, "tracked.xlsx"), "v2");
                        var created = Path.Combine(watch, "new.xlsx");
                        File.WriteAllText(created, "new");

                        Assert.True(Uploaded(backend, "tracked.xlsx", 2));
                        Assert.True(Uploaded(backend, "new.xlsx"));
                        var upload = backend.Received("uploads").Single(f => f.EndsWith("_new.xlsx"));
                        Assert.Equal("new", File.ReadAllText(upload));
                        Assert.Equal("loc-1", (string)JObject.Parse(File.ReadAllText(upload + ".fields.json"))["location_uuid"]);
                        Assert.Equal("v2", File.ReadAllText(backend.Received("uploads").Last(f => f.EndsWith("_tracked.xlsx"))));

                        Assert.True(Temp.WaitUntil(() => service.Row(created)?.Status == SyncStatus.Completed));
                        Assert.True(service.Row(created).DocumentId > 0);
                        Assert.NotNull(pipe.WaitFor(NotifyMessageType.SYNCING_FILE, m => m.Data.Contains("new.xlsx")));
                        var history = pipe.WaitFor(NotifyMessageType.HISTORY_CHANGED, m => m.Data.Contains("new.xlsx"));
                        Assert.Contains(JsonUtils.Deserialize<List<FileReport>>(history.Data), r => r.FilePath == created && r.Result == SyncResult.Success);
                    }
                }
            }
        }

        [Fact]
        public void SyncUp_FailedUpload_IsLoggedToTheServer_AndRetriedAfterTheBackOff()
        {
            using (var backend = new StandIn { FailUploads = true })
            {
                var watch = Temp.NewDir("watch");
                backend.Seed("directories.json", Folders(AutoSyncFolder(1, watch)));
                using (var service = new SyncService(backend))
                {
                    Assert.True(service.Start());
                    var file = Path.Combine(watch, "a.xlsx");
                    File.WriteAllText(file, "a");

                    Assert.True(Temp.WaitUntil(() => service.Row(file)?.Status == SyncStatus.NotStarted));
                    var failedAt = DateTime.UtcNow;
                    Assert.Equal(1, backend.UploadAttempts);
                    // What the logs timer does every 10 s; the failure's log entry is added after its row's status.
                    Assert.True(Temp.WaitUntil(() => service.Context.LogsManager.Flush() || backend.Received("logs").Any()));
                    var log = JObject.Parse(File.ReadAllText(backend.Received("logs").Single()));
                    Assert.Equal(("a.xlsx", "error_log"), ((string)log["logs"][0]["file_name"], (string)log["logs"][0]["action"]));

                    backend.FailUploads = false;
                    Assert.True(Uploaded(backend, "a.xlsx", ms: 20000));
                    // One failure waits one 10 s back-off step.
                    Assert.InRange((DateTime.UtcNow - failedAt).TotalSeconds, 8, 20);
                    Assert.Equal(2, backend.UploadAttempts);
                    Assert.True(Temp.WaitUntil(() => service.Row(file)?.Status == SyncStatus.Completed));
                }
            }
        }

        [Fact]
        public void RenameAndDelete_OfTrackedFilesAndAFolder()
        {
            using (var backend = new StandIn())
            {
                var watch = Temp.NewDir("watch");
                var sub = Directory.CreateDirectory(Path.Combine(watch, "sub")).FullName;
                backend.Seed("directories.json", Folders(AutoSyncFolder(1, watch)));
                SeedTracked(backend, ("loc-1", watch, "t.xlsx"), ("loc-1", watch, "u.xlsx"), ("loc-2", sub, "s.xlsx"));
                using (var service = new SyncService(backend))
                {
                    Assert.True(service.Start());
                    string t = Path.Combine(watch, "t.xlsx"), u = Path.Combine(watch, "u.xlsx"), s = Path.Combine(sub, "s.xlsx");
                    Assert.True(Temp.WaitUntil(() => new[] { t, u, s }.All(f => service.Row(f)?.Status == SyncStatus.Completed)));

                    // A tracked file renamed: the server relocates its box, both local rows go.
                    Rename(t, Path.Combine(watch, "r.xlsx"));
                    Assert.True(Temp.WaitUntil(() => backend.Received("relocate").Any()));
                    var relocate = JObject.Parse(File.ReadAllText(backend.Received("relocate").Single()));
                    Assert.Equal("loc-1,loc-1,t.xlsx,r.xlsx", $"{relocate["old_locationid"]},{relocate["new_locationid"]},{relocate["old_filename"]},{relocate["new_filename"]}");
                    Assert.True(Temp.WaitUntil(() => service.Row(t) == null));

                    // A tracked file deleted: its row goes and the queued file ends as not synced.
                    File.Delete(u);
                    Assert.True(Temp.WaitUntil(() => service.Row(u)?.Status == SyncStatus.NotStarted));

                    // A folder renamed: its ini follows, the server gets the same location under the
                    // new path, and the old folder's rows go, not those of a folder whose name it begins.
                    var sibling = Path.Combine(sub + "-keep", "k.xlsx");
                    service.Context.FilesDao.AddOrUpdate(DBFile.Create(sibling, SyncStatus.Completed, 3, DateTime.UtcNow, DateTime.UtcNow));
                    var sub2 = sub + "2";
                    Directory.Move(sub, sub2);
                    var key = service.Context.MachineKey;
                    Assert.True(Temp.WaitUntil(() => ReceivedArray(backend, "locations", key).Any(l => (string)l["uuid"] == "loc-2" && (string)l["path"] == sub2)));
                    Assert.Equal(("loc-2", sub2), (SyncFileConfig.GetConfig(sub2).FolderID, SyncFileConfig.GetConfig(sub2).Directory));
                    Assert.True(Temp.WaitUntil(() => service.Row(s) == null));
                    Assert.NotNull(service.Row(sibling));
                    Assert.Equal(1, backend.Received("uploads").Count(f => f.EndsWith("_u.xlsx")));
                }
            }
        }

        [Fact]
        public void PipeMessages_ReachTheirHandlers_AndAreAnswered()
        {
            using (var backend = new StandIn())
            {
                backend.Seed("directories.json", Folders(AutoSyncFolder(1, Temp.NewDir("watch"))));
                using (var service = new SyncService(backend))
                {
                    Assert.True(service.Start());
                    using (var pipe = new PipeTalk(service.Context.PipeName))
                    {
                        Assert.Equal("I am ok", pipe.Ask(NotifyMessageType.DoTestService, NotifyMessageType.DoTestService).Data);
                        Assert.Equal("enterprise", JsonUtils.Deserialize<ConfigSettings>(pipe.Ask(NotifyMessageType.GetUserData, NotifyMessageType.ReplyUserData).Data).AccountType);
                        Assert.Equal("[]", pipe.Ask(NotifyMessageType.GetManagedFiles, NotifyMessageType.ReplyManagedFiles).Data);

                        // Added and removed files drop their local rows and are confirmed to every client.
                        foreach (var (type, reply) in new[] { (NotifyMessageType.AddFiles, NotifyMessageType.AddFileConfirmation), (NotifyMessageType.RemoveFiles, NotifyMessageType.RemoveFileConfirmation) })
                        {
                            var file = Path.Combine(Temp.NewDir("files"), type + ".xlsx");
                            service.Context.FilesDao.AddOrUpdate(DBFile.Create(file, SyncStatus.Completed, 3, DateTime.UtcNow, DateTime.UtcNow));
                            pipe.Send(type, JsonConvert.SerializeObject(new[] { new { file, guid = "loc-9" } }));
                            var state = JsonUtils.Deserialize<List<FileState>>(pipe.WaitFor(reply).Data).Single();
                            Assert.Equal((file, "loc-9"), (state.FilePath, state.FolderId));
                            Assert.Null(service.Row(file));
                        }

                        // A login restarts the service on its settings file: it logs in again.
                        var logins = backend.Received("login").Count;
                        var login = pipe.Ask(NotifyMessageType.ReplyLogin, NotifyMessageType.ReplyLogin, JsonUtils.Serialize(new ConfigSettings { UserName = "sync", Host = backend.Host }));
                        Assert.True(login.Success);
                        Assert.Equal(logins + 1, backend.Received("login").Count);
                        Assert.True(pipe.Ask(NotifyMessageType.Logout, NotifyMessageType.ReplyLogout).Success);

                        // Cancel has no reply; the service goes on answering.
                        pipe.Send(NotifyMessageType.CancelTests);
                        Assert.Equal("I am ok", pipe.Ask(NotifyMessageType.DoTestService, NotifyMessageType.DoTestService).Data);
                    }
                }
            }
        }

        [Fact]
        public void PipeLogin_RestartsTheService_WhichThenPollsTheServerOncePerInterval()
        {
            using (var backend = new StandIn())
            {
                backend.Seed("directories.json", Folders(AutoSyncFolder(1, Temp.NewDir("watch"))));
                using (var service = new SyncService(backend))
                {
                    service.Watcher.ServerPollingIntervalMilli = 1000;
                    Assert.True(service.Start());
                    using (var pipe = new PipeTalk(service.Context.PipeName))
                    {
                        Assert.True(pipe.Ask(NotifyMessageType.ReplyLogin, NotifyMessageType.ReplyLogin, JsonUtils.Serialize(new ConfigSettings { UserName = "sync", Host = backend.Host })).Success);

                        // Each poll re-arms the one-shot timer at its end: about one poll an interval.
                        // A handler attached again at the restart would make it two.
                        var before = backend.FilePolls;
                        Thread.Sleep(6 * 1000);
                        var perInterval = (backend.FilePolls - before) / 6.0;
                        Assert.InRange(perInterval, 0.5, 1.5);
                    }
                }
            }
        }

        [Fact]
        public void FeatureFlags_OnTheServiceContext_AreReadFromTheServer_AndCached()
        {
            using (var backend = new StandIn())
            {
                backend.Seed("feature_flags.json", "{\"drill\":true,\"budgets\":false}");
                var context = new TestContext(Temp.NewDir("service"));
                context.CommitConfigFile(new ConfigSettings { Host = backend.Host, UserName = "sync", Password = "pw" });
                Assert.True(context.Init(null));
                try
                {
                    var flags = FeatureFlagsBootstrap.Initialize(context);
                    var user = new FeatureFlagsContext(1, 1, "local");
                    Assert.Equal((true, false, false), (flags.IsEnabled("drill", user), flags.IsEnabled("budgets", user), flags.IsEnabled("nosuch", user)));

                    // An answer is kept for its TTL; an invalidated cache asks the server again.
                    backend.Seed("feature_flags.json", "{\"drill\":false}");
                    Assert.True(flags.IsEnabled("drill", user));
                    FeatureFlagsBootstrap.InvalidateInstance();
                    Assert.False(flags.IsEnabled("drill", user));
                }
                finally
                {
                    FeatureFlagsBootstrap.Reset();
                    context.ShutDown();
                }
            }
        }

        [Fact]
        public void Start_LoginRefused_RetriesAndGoesNoFurther_UntilStopped()
        {
            using (var backend = new StandIn())
            using (var service = new SyncService(backend, password: "wrong"))
            {
                var start = Task.Run(() => service.Start());
                Assert.True(Temp.WaitUntil(() => service.Context.Urls != null));
                var login = service.Watcher.DoLogin(1);
                Assert.False(login.Success);
                Assert.Contains("Unauthorized", login.Data);

                Assert.False(start.Wait(2000));
                Assert.Empty(backend.Received("directories"));
                service.Stop();
                Assert.True(start.Wait(15000));
                Assert.False(start.Result);
            }
        }

        [Fact]
        public void StartedAsUsersStartIt_UploadsADroppedFile_AnswersThePipe_AndClosesOnRequest()
        {
            using (var backend = new StandIn())
            {
                var installDir = Temp.NewDir("installed");
                var watch = Temp.NewDir("watch");
                backend.Seed("directories.json", Folders(AutoSyncFolder(1, watch)));
                var settings = new TestContext(installDir);
                settings.CommitConfigFile(new ConfigSettings { Host = backend.Host, UserName = "sync", Password = "pw" });

                var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DRFileSync.exe");
                var service = Process.Start(new ProcessStartInfo("mono-service", $"--no-daemon -l:{installDir}/service.lock -d:{installDir} \"{exe}\"") { UseShellExecute = false });
                try
                {
                    var connect = Task.Run(() => new PipeTalk("drsyncpipeC027DE42"));
                    Assert.True(connect.Wait(20000));
                    using (var pipe = connect.Result)
                    {
                        var file = Path.Combine(watch, "report.xlsx");
                        File.WriteAllText(file, "report");
                        Assert.True(Uploaded(backend, "report.xlsx"));
                        Assert.Equal("I am ok", pipe.Ask(NotifyMessageType.DoTestService, NotifyMessageType.DoTestService).Data);

                        pipe.Send(NotifyMessageType.CloseApp);
                        Assert.True(service.WaitForExit(20000));
                        Assert.Equal(0, service.ExitCode);

                        var dao = new FilesDao();
                        Assert.True(dao.Init(settings));
                        Assert.Equal(SyncStatus.Completed, dao.GetFileByKey(file).Status);
                        dao.ShutDown();
                    }
                }
                finally
                {
                    if (!service.HasExited) service.Kill();
                }
            }
        }
    }
}
