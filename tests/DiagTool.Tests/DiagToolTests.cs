using System;
using System.Diagnostics;
using System.IO;
using Mono.Unix.Native;
using Xunit;

namespace DiagTool.Tests
{
    /// <summary>Runs the built DiagTool.exe through mono, as its users do, on folders each test makes.</summary>
    public class DiagToolTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "diagtool_" + Guid.NewGuid().ToString("N"));
        private string LogDir => Path.Combine(_dir, "logs");

        public DiagToolTests() => Directory.CreateDirectory(LogDir);

        public void Dispose() => Directory.Delete(_dir, true);

        private (int code, string output, string log) Run(params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiagTool.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true
            };
            using (var p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEnd();
                p.StandardError.ReadToEnd();
                p.WaitForExit();
                var logFile = Path.Combine(LogDir, "DiagTool.log");
                return (p.ExitCode, output, File.Exists(logFile) ? File.ReadAllText(logFile) : "");
            }
        }

        private string MakeDir(string name, string ini = null)
        {
            var dir = Directory.CreateDirectory(Path.Combine(_dir, name)).FullName;
            if (ini != null) File.WriteAllText(Path.Combine(dir, "dr_file_sync.ini"), ini);
            return dir;
        }

        private string Input(string text)
        {
            var file = Path.Combine(_dir, "input.txt");
            File.WriteAllText(file, text);
            return file;
        }

        private static Stat StatOf(string path)
        {
            Assert.Equal(0, Syscall.stat(path, out var st));
            return st;
        }

        /// <summary>
        /// Tests run as root, for whom chmod does not stop a write. This folder's path is so long
        /// (under PATH_MAX) that it can be stat-ed but the write probe's file name does not fit,
        /// so the code's own IsDirectoryWritable check fails on it.
        /// </summary>
        private string MakeUnwritableDir()
        {
            var dir = Path.Combine(_dir, "deep");
            while (dir.Length < 4060) dir = Path.Combine(dir, new string('d', Math.Min(200, 4060 - dir.Length)));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void CheckPerm_ScansRootsAndLogsOnlyFailures()
        {
            var root = MakeDir("root");
            Directory.CreateDirectory(Path.Combine(root, "a", "b"));
            var unwritable = MakeUnwritableDir();
            var missing = Path.Combine(_dir, "missing");

            var (code, output, log) = Run("-c", "checkPerm", "-r", "-l", LogDir, "-i", Input(root + "\r\n" + missing + "\n" + unwritable + "\n"));

            Assert.Equal(0, code);
            Assert.Equal("OK", output.Trim());
            Assert.Contains("Start getting iNode for collected dirs. Root=" + root + ", Count=3", log);
            Assert.Contains("Error scanning " + missing, log);
            Assert.Contains("ERROR - IsDirectoryWritable " + unwritable + ":", log);
            Assert.DoesNotContain("IsDirectoryWritable " + root, log);
            Assert.DoesNotContain("GetDirectoryExtraInfo failed", log);
        }

        [Fact]
        public void TryUpdateINodes_LogsUpdateWithCurrentValuesAndChangesNothing()
        {
            var ini = "{\"FolderID\":\"aaaa-0001\",\"INode\":\"9\",\"Drive\":\"7\",\"ParentINode\":\"3\"}";
            var dir = MakeDir("loc", ini);
            var iniFile = Path.Combine(dir, "dr_file_sync.ini");
            File.SetLastWriteTimeUtc(iniFile, new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            Stat st = StatOf(dir), parent = StatOf(_dir);

            var (code, output, log) = Run("-c", "tryUpdateiNodes", "-l", LogDir, "-i", Input("AAAA-0001," + dir + "\n"));

            Assert.Equal(0, code);
            Assert.Equal("OK", output.Trim());
            Assert.Contains($"UPDATE public.\"Documents_location\" set device='{st.st_dev}', inode='{st.st_ino}', parent_inode='{parent.st_ino}' where uuid = 'aaaa-0001';", log);
            Assert.Equal(ini, File.ReadAllText(iniFile));
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), File.GetLastWriteTimeUtc(iniFile));
        }

        [Fact]
        public void UpdateINodes_RewritesIniAndKeepsItsTime()
        {
            var dir = MakeDir("loc");
            // The INode already matches but Drive is missing: the row must still be rewritten.
            File.WriteAllText(Path.Combine(dir, "dr_file_sync.ini"), "{\"FolderID\":\"bbbb-0002\",\"INode\":\"" + StatOf(dir).st_ino + "\",\"AutoSync\":true}");
            var iniFile = Path.Combine(dir, "dr_file_sync.ini");
            var time = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(iniFile, time);
            Stat st = StatOf(dir), parent = StatOf(_dir);

            var (code, output, log) = Run("-c", "updateiNodes", "-l", LogDir, "-i", Input("bbbb-0002," + dir + "\n"));

            Assert.Equal(0, code);
            Assert.Equal("OK", output.Trim());
            Assert.Contains("Try to save file " + dir, log);
            Assert.Contains($"set device='{st.st_dev}', inode='{st.st_ino}', parent_inode='{parent.st_ino}' where uuid = 'bbbb-0002';", log);
            var saved = File.ReadAllText(iniFile);
            Assert.Contains($"\"INode\":\"{st.st_ino}\"", saved);
            Assert.Contains($"\"Drive\":\"{st.st_dev}\"", saved);
            Assert.Contains($"\"ParentINode\":\"{parent.st_ino}\"", saved);
            Assert.Contains("\"AutoSync\":true", saved);
            Assert.Equal(time, File.GetLastWriteTimeUtc(iniFile));

            // A second run finds nothing to change.
            Assert.Contains("Inode and drive are same -> do nothing", Run("-c", "updateiNodes", "-l", LogDir, "-i", Input("bbbb-0002," + dir + "\n")).log);
        }

        [Fact]
        public void UpdateINodes_SkipsOtherGuidMissingIniAndUnwritableFolder()
        {
            var ini = "{\"FolderID\":\"cccc-0003\",\"INode\":\"9\",\"Drive\":\"7\"}";
            var other = MakeDir("other", ini);
            var noIni = MakeDir("noini");
            var unwritable = MakeUnwritableDir();

            var (code, output, log) = Run("-c", "updateiNodes", "-l", LogDir, "-i",
                Input("dddd-0004," + other + "\ncccc-0003," + noIni + "\ncccc-0003," + unwritable + "\n"));

            Assert.Equal(0, code);
            Assert.Equal("OK", output.Trim());
            Assert.Contains("Different locations for same path " + other, log);
            Assert.Contains("TryInitConfigFile failed. Error dir=" + noIni, log);
            Assert.Contains("Dir no permission -> " + unwritable, log);
            Assert.DoesNotContain("UPDATE", log);
            Assert.Equal(ini, File.ReadAllText(Path.Combine(other, "dr_file_sync.ini")));
            Assert.False(File.Exists(Path.Combine(noIni, "dr_file_sync.ini")));
        }

        [Theory]
        [InlineData("-c nosuch -l {0} -i {1}", 255)] // unknown command: -1
        [InlineData("-c checkPerm -l {0}", 254)]     // missing required option: parse error, -2
        public void BadCommandLine_ExitsNonZeroAndPrintsNothing(string args, int expected)
        {
            var (code, output, _) = Run(string.Format(args, LogDir, Input("")));

            Assert.Equal(expected, code);
            Assert.Equal("", output);
        }
    }
}
