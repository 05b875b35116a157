using System;
using System.Collections.Generic;
using System.IO;
using Mono.Unix.Native;
using SyncInterfaces.Models;
using Xunit;

namespace Base.Tests
{
    public class SyncInterfacesTests
    {
        static SyncInterfacesTests() => TestLog.Init();

        [Fact]
        public void SyncFileConfig_SavedAndReadBack_CarriesTheFolderIdentity()
        {
            SyncFileConfig.INI_FILE_NAME = "dr_file_sync.ini";
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Syscall.stat(dir, out var stat);
            var config = new SyncFileConfig { FolderID = Guid.NewGuid().ToString(), Directory = dir, AutoSync = true };

            Assert.True(config.InitDriveParameters());
            Assert.True(config.SaveToFile(dir, SyncFileConfig.INI_FILE_NAME));

            var read = SyncFileConfig.TryInitConfigFile(dir);
            Assert.Equal(config.FolderID, read.FolderID);
            Assert.Equal(stat.st_ino.ToString(), read.INode);
            Assert.Equal(stat.st_dev.ToString(), read.Drive);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void SyncFileConfig_CopiedFolder_GetsANewId()
        {
            SyncFileConfig.INI_FILE_NAME = "dr_file_sync.ini";
            var root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var source = Directory.CreateDirectory(Path.Combine(root, "a")).FullName;
            var copy = Directory.CreateDirectory(Path.Combine(root, "b")).FullName;
            var config = new SyncFileConfig { FolderID = "id-1", Directory = source };
            config.InitDriveParameters();
            config.SaveToFile(source, SyncFileConfig.INI_FILE_NAME);
            File.Copy(Path.Combine(source, SyncFileConfig.INI_FILE_NAME), Path.Combine(copy, SyncFileConfig.INI_FILE_NAME));

            var read = SyncFileConfig.TryInitConfigFile(copy);
            Assert.NotEqual("id-1", read.FolderID);
            Assert.Equal(copy, read.Directory);
            Directory.Delete(root, true);
        }

        [Fact]
        public void FolderSettings_ServerStatus_SkipsFoldersWithoutServerId()
        {
            var folders = new List<FolderSettings>
            {
                new FolderSettings { Id = 4, Status = FolderSettings.FolderStatus.OFFLINE },
                new FolderSettings { Id = 0 }
            };
            var statuses = FolderSettings.ToServerSyncPathsStatus(folders);
            Assert.Single(statuses);
            Assert.Equal(4, statuses[0].id);
            Assert.Equal(FolderSettings.FolderStatus.OFFLINE, statuses[0].status);
        }

        [Fact]
        public void Urls_BuildPathsForTheMachine()
        {
            var urls = new Urls("pc1");
            Assert.Equal("/api/badge/pc1/directories_v2", urls.GetSyncDirectories);
            Assert.Equal("/api/documents/sync_test/v2?machine_id=pc1&md5=m1&location=f1&filename=a+b%26c.xlsx",
                urls.SyncTestFile("m1", "f1", "a b&c.xlsx"));
        }
    }
}
