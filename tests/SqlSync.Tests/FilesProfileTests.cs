using System;
using System.Collections.Generic;
using System.IO;
using Talvezo.SyncToAll.Drivers.Files;
using Xunit;

namespace SqlSync.Tests
{
    // The Files driver's profile.json rules. Its paths must be Windows drive paths (X:\...) and its scripts .exe
    // files, so a Linux path is refused as written.
    public class FilesProfileTests
    {
        private const string Valid = @"{""enabled"": true, ""max_file_bytes"": 1000,
            ""folders"": {""out"": ""C:/Export/""},
            ""scripts"": {""export"": {""exe"": ""C:\\Tools\\export.exe"", ""args"": [""--month"", ""{Month}"", ""{Kind}""], ""timeout_seconds"": 60,
                ""working_folder"": ""out"", ""params"": {""Month"": {""type"": ""date"", ""format"": ""yyyyMM""}, ""Kind"": {""type"": ""enum"", ""values"": [""full"", ""delta""]}}}}}";

        [Fact]
        public void Parse_ReadsTheProfileAndScriptArgumentsCheckTheirValues()
        {
            var profile = FilesProfile.Parse(Valid);

            Assert.True(profile.Enabled);
            Assert.Equal(@"C:\Export", profile.Folders["out"]);
            var script = profile.Scripts["export"];
            Assert.Equal(@"C:\Tools\export.exe", script.Exe);
            Assert.Equal(TimeSpan.FromSeconds(60), script.Timeout);
            Assert.Equal(new[] { "--month", "202401", "full" }, script.Arguments(new Dictionary<string, string> { { "Month", "202401" }, { "Kind", "full" } }));
            Assert.Contains("must be a date as yyyyMM",
                Assert.Throws<FilesSpecException>(() => script.Arguments(new Dictionary<string, string> { { "Month", "2024-01" }, { "Kind", "full" } })).Message);
            Assert.Contains("may not start with",
                Assert.Throws<FilesSpecException>(() => script.Arguments(new Dictionary<string, string> { { "Month", "202401" }, { "Kind", "-x" } })).Message);
            Assert.Contains("missing parameter(s) Kind",
                Assert.Throws<FilesSpecException>(() => script.Arguments(new Dictionary<string, string> { { "Month", "202401" } })).Message);
        }

        [Theory]
        [InlineData("[1]", "is not a JSON object")]
        [InlineData(@"{""enable"": true}", "profile.json has unknown setting(s) enable")]
        [InlineData(@"{""folders"": {""out"": ""/srv/export""}}", @"folders.out must be an absolute path on a local drive (X:\...)")]
        [InlineData(@"{""folders"": {""out"": ""C:\\a\\..\\b""}}", "must not contain '..'")]
        [InlineData(@"{""scripts"": {""s"": {""exe"": ""C:\\run.bat"", ""args"": []}}}", "scripts.s.exe must name an .exe")]
        [InlineData(@"{""scripts"": {""s"": {""exe"": ""C:\\run.exe"", ""args"": [""{X}""]}}}", "scripts.s.args uses {X}, which scripts.s.params does not declare")]
        [InlineData(@"{""scripts"": {""s"": {""exe"": ""C:\\run.exe"", ""args"": [], ""params"": {""N"": {""type"": ""int"", ""min"": 1, ""max"": 9}}}}}", "declares N, which scripts.s.args never uses")]
        [InlineData(@"{""scripts"": {""s"": {""exe"": ""C:\\run.exe"", ""args"": [], ""timeout_seconds"": 0}}}", "timeout_seconds must be an integer from 1 to 86400")]
        public void Parse_RefusesWhatTheRulesDoNotAllow(string json, string message)
        {
            Assert.Contains(message, Assert.Throws<FilesProfileException>(() => FilesProfile.Parse(json)).Message);
        }

        [Fact]
        public void Load_WithoutProfileSaysWhoWritesIt()
        {
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            Assert.Contains("no profile.json in the driver folder", Assert.Throws<FilesProfileException>(() => FilesProfile.Load(folder)).Message);
        }
    }
}
