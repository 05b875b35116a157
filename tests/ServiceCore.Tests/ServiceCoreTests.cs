using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LormeVio.DB;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.Json;
using VelnoFen;
using WELRAREX;
using WELRAREX.Syncers;
using Xunit;

namespace ServiceCore.Tests
{
    public class ServiceCoreTests
    {
        [Fact]
        public void FilesDao_KeepsOneRowPerPathInTheSqliteFile()
        {
            using (var context = new TempServiceContext())
            {
                var dao = new FilesDao();
                Assert.True(dao.Init(context));
                Assert.True(File.Exists(Path.Combine(context.LocalSqlDatabasePath, context.LocalDBFileName)));
                var path = Path.Combine(context.WorkingDir, "a.xlsx");
                var modified = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);

                Assert.True(dao.AddOrUpdate(DBFile.Create(path, SyncStatus.Completed, 7, modified, modified)));
                // An update without a document id keeps the stored one.
                Assert.True(dao.AddOrUpdate(DBFile.Create(path, SyncStatus.Query, 0, modified.AddHours(1), modified)));
                var row = dao.GetFileByKey(path);
                Assert.Equal((SyncStatus.Query, 7, modified.AddHours(1)), (row.Status, row.DocumentId, row.Modified));

                // The start-up reset puts queries left running back to NotStarted.
                Assert.True(dao.ResetAllQueryDB());
                Assert.Equal(SyncStatus.NotStarted, dao.GetFileByKey(path).Status);
                using (var db = new System.Data.SQLite.SQLiteConnection("Data Source=" + Path.Combine(context.LocalSqlDatabasePath, context.LocalDBFileName)))
                {
                    db.Open();
                    Assert.Equal<object>(0, new System.Data.SQLite.SQLiteCommand("SELECT Status FROM files_sync_stats", db).ExecuteScalar());
                }

                Assert.True(dao.Delete(path));
                Assert.Null(dao.GetFileByKey(path));
                dao.ShutDown();
            }
        }

        [Fact]
        public void SettingsFile_WrittenEncrypted_IsReadBackByInit()
        {
            using (var writer = new TempServiceContext())
            {
                Assert.False(writer.Init(null));

                Assert.True(writer.CommitConfigFile(new ConfigSettings { UserName = "sync@example.com", Password = "pw", ServerUrl = "http://127.0.0.1:5999" }));
                Assert.DoesNotContain("sync@example.com", File.ReadAllText(Path.Combine(writer.WorkingDir, writer.ConfigFileName)));

                using (var reader = new TempServiceContext(writer.WorkingDir))
                {
                    Assert.True(reader.Init(null));
                    Assert.Equal("sync@example.com", reader.ConfigSettings.UserName);
                    // Without a Host the ServerUrl is used.
                    Assert.Equal("http://127.0.0.1:5999", reader.Urls.Host);
                    Assert.Equal("Basic", reader.AuthenticationHeaderValue.Scheme);
                    Assert.NotNull(reader.FilesDao.GetType());
                }
            }
        }

        [Fact]
        public void LegacyFolderFile_IsRead()
        {
            var file = Path.GetTempFileName();
            using (var stream = File.Create(file))
            {
                new XmlSerializer(typeof(List<FolderSettings>)).Serialize(stream, new List<FolderSettings>
                {
                    new FolderSettings { Id = 3, FolderPath = @"\\srv\share\reports", FolderIncludeSub = true, IncludeRegEx = "", ExcludeRegEx = "~.*" }
                });
            }

            var folder = ServiceUtils.ServiceUtils.LoadLegacyFolders(file).Single();
            Assert.Equal((3, @"\\srv\share\reports", true, "~.*"), (folder.Id, folder.FolderPath, folder.FolderIncludeSub, folder.ExcludeRegEx));
            Assert.Null(ServiceUtils.ServiceUtils.LoadLegacyFolders(file + ".missing"));
        }

        [Fact]
        public void DebugLevel_IsSwitchedInTheLog4netSection()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<configuration><log4net><root><level value=\"INFO\" /></root></log4net></configuration>");

            ServiceUtils.ServiceUtils.SetDebugFileState(file, ServiceUtils.ServiceUtils.DEBUG_STATE);
            Assert.Equal("DEBUG", ServiceUtils.ServiceUtils.GetDebugFileState(file));

            File.WriteAllText(file, "<configuration />");
            Assert.Equal("", ServiceUtils.ServiceUtils.GetDebugFileState(file));
        }

        [Fact]
        public void MessagesHandler_GivesATestersRequestToItsHandler()
        {
            using (var context = new TempServiceContext())
            {
                var pipes = new SentMessages();
                context.NotifyAPI = pipes;
                var handler = new MessagesHandler { Context = context };
                handler.Init();
                NotifyMessage handled = null;
                handler.AfterMessageHandler += m => handled = m;

                // What EnvTestTesters's WorkingDirectoryPermission tester sends, under the message's wire name.
                var request = JsonUtils.Serialize(NotifyMessage.Create("42", NotifyMessageType.WorkingDirectoryPermissionRequest));
                Assert.Contains("\"TestWorkingDirPermission\"", request);
                Assert.True(handler.OnMessage(request, 3));

                var (reply, pipeId) = pipes.Sent.Single();
                Assert.Equal((NotifyMessageType.WorkingDirectoryPermissionReply, "42", 3), (reply.MessageType, reply.Id, pipeId));
                var folder = JsonUtils.Deserialize<List<FolderSettings>>(reply.Data).First();
                Assert.Equal((context.WorkingDir, null), (folder.FolderPath, folder.LastError));
                Assert.Equal(NotifyMessageType.WorkingDirPermission, handled.MessageType);
            }
        }

        private class SyncManager : SyncManagerService
        {
            public DateTime? NextTry(SyncItemRequest item) => GetNextUpdateTimeForFile(item);
        }

        [Fact]
        public void FailedFile_WaitsLongerAfterEachFailure_AtMostTwoHours()
        {
            var manager = new SyncManager();
            var item = new SyncItemRequest { FailedAttempts = 3 };
            Assert.InRange((manager.NextTry(item).Value - DateTime.UtcNow).TotalSeconds, 29, 30);

            item.FailedAttempts = 1000;
            Assert.InRange((manager.NextTry(item).Value - DateTime.UtcNow).TotalSeconds, 7199, 7200);

            // A file the server holds locked is not tried again.
            item.FillResult(new FileSyncer { Result = SyncResult.FileLockedByServer });
            Assert.Null(manager.NextTry(item));
        }
    }
}
