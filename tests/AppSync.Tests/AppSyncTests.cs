using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.Json;
using Xunit;

namespace AppSync.Tests
{
    /// <summary>
    /// DRFileSyncApp's jobs against the backend stand-in. One class: the app's pipe name is fixed
    /// per host and user, so the tests take turns.
    /// </summary>
    public class AppSyncTests : IDisposable
    {
        private readonly StandIn _backend = new StandIn();
        private readonly App _app;
        private readonly string _folderId = Guid.NewGuid().ToString();
        private readonly string _dir = Temp.NewDir("files");
        private readonly string _file;

        public AppSyncTests()
        {
            try { _app = new App(); } catch { _backend.Dispose(); throw; }
            // a folder the add-in connected a workbook in: its ini carries the server's folder id
            SyncFileConfig.WriteIniFromSyncLocation(_dir, false, new SyncLocation { uuid = _folderId, path = _dir });
            _file = Path.Combine(_dir, "q1.xlsx");
            File.WriteAllText(_file, "v1");
        }

        public void Dispose()
        {
            _app.Dispose();
            _backend.Dispose();
            foreach (var dir in new[] { _dir, _app.Context.AppStoragePath, _backend.State })
                try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        private JArray Connected(bool archived = false) => new JArray(new JObject
        {
            ["id"] = "11", ["location"] = _folderId, ["uuid"] = _folderId, ["filename"] = "q1.xlsx",
            ["path"] = _dir, ["auto_sync"] = false, ["is_archive"] = archived
        });

        /// <summary>Seeds the file as the server lists it for this user: connected, and to be synced.</summary>
        private void SeedConnected()
        {
            _backend.Seed("org_list.json", Connected());
            _backend.Seed("sync_list.json", Connected());
        }

        private List<SyncLocation> ManagedFiles()
        {
            var reply = _app.Ask(NotifyMessageType.GetManagedFiles, NotifyMessageType.ReplyManagedFiles);
            Assert.True(reply.Success);
            return JsonUtils.Deserialize<List<SyncLocation>>(reply.Data);
        }

        private string[] Uploads() => _backend.Received("uploads").Where(f => !f.EndsWith(".fields.json")).ToArray();

        [Fact]
        public void LoginOverThePipeStartsTheAppPollWithTheAddinSession()
        {
            Assert.Equal($"drsyncpipe1_{Environment.MachineName}_{Environment.UserName}", _app.Context.PipeName, ignoreCase: true);
            Assert.Empty(_backend.Received("polling"));

            Assert.True(_app.Login(_backend).Success);

            Assert.True(Temp.WaitUntil(() => _backend.Received("polling").Length > 0));
            var poll = JObject.Parse(File.ReadAllText(_backend.Received("polling").Single()));
            Assert.Equal("app", (string)poll["poll_recognizer"]);
            Assert.Equal(_app.Context.MachineKey, (string)poll["machine_id"]);
        }

        [Fact]
        public void ConnectedFileIsReportedAddedAndAnsweredByGetManagedFiles()
        {
            SeedConnected();
            _app.Login(_backend);

            Assert.NotNull(_app.WaitFor(NotifyMessageType.FILES_ADDED, m => m.Data.Contains("q1.xlsx")));
            var managed = Assert.Single(ManagedFiles());
            Assert.Equal(_file, managed.FullPath);
            Assert.Equal(_folderId, managed.location);
        }

        [Fact]
        public void ConnectedFileIsUploadedAgainWhenItChanges()
        {
            SeedConnected();
            _app.Login(_backend);
            Assert.True(Temp.WaitUntil(() => Uploads().Length == 1 && _app.Context.FilesDao.GetFileByKey(_file) != null, 20000));

            File.WriteAllText(_file, "v2");

            Assert.True(Temp.WaitUntil(() => Uploads().Length == 2, 20000));
            Assert.Equal("v2", File.ReadAllText(Uploads().Last()));
        }

        [Fact]
        public void DisconnectedFileIsReportedRemovedUntrackedAndItsRowsGo()
        {
            SeedConnected();
            _app.Login(_backend);
            Assert.True(Temp.WaitUntil(() => _app.Context.FilesDao.GetFileByKey(_file) != null, 20000));

            _backend.Seed("org_list.json", Connected(archived: true));
            _app.Watcher.DoServerPollingNow();

            Assert.NotNull(_app.WaitFor(NotifyMessageType.FILES_REMOVED, m => m.Data.Contains("q1.xlsx")));
            Assert.Empty(ManagedFiles());
            Assert.Null(_app.Context.FilesDao.GetFileByKey(_file));
        }
    }
}
