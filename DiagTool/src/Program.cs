/*
 * Command-line diagnostic tool that parses options, opens a log and runs one of three commands
 * over a list of directories, reporting mostly through the log. "checkPerm" reads one root per
 * line, lists entries under each, then checks that directory extra info can be read and that each
 * entry is writable. "tryUpdateiNodes" and "updateiNodes" read a headerless CSV of location guid
 * and path and compare each directory's sync config inode and drive with freshly read values. Only
 * "updateiNodes" rewrites the config; both log SQL UPDATE statements at the end. Exceptions are
 * caught per entry, so one bad path does not stop the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using CommandLine;

using CsvHelper;
using CsvHelper.Configuration;

using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.WinUtils.IO;

using SyncInterfaces.Models;

namespace DiagTool
{
    internal class Program
    {
        /// <summary>
        /// Bound by the CommandLine parser; only an instance that parses without errors reaches
        /// RunOptionsAndReturnExitCode.
        /// </summary>
        private class Options
        {
            [Option('c', "command", Required = true, HelpText = "Command to process.")]
            public string InputCommand { get; set; }

            /// <summary>
            /// Used as a directory: Main writes DiagTool.log inside it via Path.Combine.
            /// </summary>
            [Option('l', "logfile", Required = true, HelpText = "Log file full path.")]
            public string LogFilePath { get; set; }

            [Option('i', "inputfile", Required = true, HelpText = "Input file with root directories. One dir per line")]
            public string InputFile { get; set; }

            /// <summary>
            /// Only checkPerm passes this on, to GetFilesOrDirsRecursive; the update commands
            /// process the listed paths alone.
            /// </summary>
            [Option('r', "recursive", Required = false, HelpText = "Scan the dirs recursivly. Default false.")]
            public bool Recursive { get; set; }

            /// <summary>
            /// In checkPerm, true suppresses the per-entry listing so only errors and progress
            /// lines reach the log.
            /// </summary>
            [Option('e', "printerrorsonly", Default = true, Required = false, HelpText = "Print errors only.")]
            public bool PrintErrorsOnly { get; set; }
        }

        private static int Main(string[] args)
        {
            // Static setting made before any command runs, because TryUpdateINodes builds the ini
            // path from it and passes it to SaveToFile.
            SyncFileConfig.INI_FILE_NAME = "dr_file_sync.ini";
            // Exit codes: 0 when a command returns text, -1 for an unknown command, -2 when
            // arguments fail to parse.
            int exitCode = -1;
            Parser.Default.ParseArguments<Options>(args)
                .WithParsed(opts =>
                {
                    string appName = "DiagTool";
                    // The logger must exist before RunOptionsAndReturnExitCode, since every
                    // command reports only through LogHelper.
                    LogHelper.InitLogger(appName, Path.Combine(opts.LogFilePath, appName +  ".log"), true);
                    LogHelper.Info("Initializing under user {0}", Environment.UserName);
                    exitCode = RunOptionsAndReturnExitCode(opts);
                })
                .WithNotParsed(errs =>
                {
                    exitCode = -2;
                });

            return exitCode;
        }

        /// <summary>
        /// Returns "OK" even when every path failed, so the exit code is 0 and failures show only
        /// in the log.
        /// </summary>
        private static string DoCheckPerm(string inputFile, bool recursive, bool printErrorsOnly)
        {
            LogHelper.Info(String.Format("DoCheckPerm {0}, recursive={1}", inputFile, recursive));
            try
            {
                // Splitting on '\r' and '\n' separately leaves an empty entry between the two
                // characters of each CRLF; the whitespace check below skips them.
                string[] paths = FilesUtils.GetAllFileText(inputFile).Split(new[] { '\r', '\n' });
                foreach (string path in paths)
                {
                    try
                    {
                        if (String.IsNullOrWhiteSpace(path))
                        {
                            continue;
                        }

                        // Starts empty so that if the scan throws, the two checks below still run,
                        // log a count of 0 and do nothing.
                        List<string> collectedDirs = new List<string>();
                        try
                        {
                            LogHelper.Info("Start Scan " + path);
                            collectedDirs = DirectoryUtils.GetFilesOrDirsRecursive(path, recursive: recursive);
                            if (!printErrorsOnly)
                            {
                                foreach (string dir in collectedDirs)
                                {
                                    LogHelper.Info(dir ?? "");
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Error(String.Format("Error scanning {0}, message={1}", path, ex.Message));
                        }

                        // Each entry's info is read only to log failures; the values are
                        // discarded.
                        TryGetInodes(path, collectedDirs);

                        CheckDirectoryWritePermissions(path, collectedDirs);

                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(String.Format("Error processing {0}, message={1}", path, ex.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(String.Format("Error in reading {0}, message={1}", inputFile, ex.Message));
            }
            return "OK";
        }

        /// <summary>
        /// With HasHeaderRecord false, CsvHelper maps columns by position: the first column fills
        /// LocationGuid, the second Path.
        /// </summary>
        public class LocationData
        {
            public string LocationGuid { get; set; }
            public string Path { get; set; }
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a '...' SQL literal, e.g. a'b becomes
        /// a''b; null becomes an empty string.
        /// </summary>
        private static string SqlQuote(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// dryRun defaults to true, which "tryUpdateiNodes" relies on; only "updateiNodes" passes
        /// false and writes configs.
        /// </summary>
        private static string TryUpdateINodes(string inputFile, bool recursive, bool printErrorsOnly, bool dryRun = true)
        {
            LogHelper.Info(String.Format("TryUpdateINodes {0}, recursive={1}, dry={2}", inputFile, recursive, dryRun));
            List<string> updates = new List<string>();
            try
            {
                List<LocationData> lines = null;

                using (var reader = new StreamReader(inputFile))
                {
                    var config = new CsvConfiguration(System.Globalization.CultureInfo.InvariantCulture);
                    config.HasHeaderRecord = false;
                    using (var csv = new CsvReader(reader, config))
                    {
                        // ToList reads every record while the reader is still open; GetRecords is
                        // lazy and would fail after disposal.
                        lines = csv.GetRecords<LocationData>().ToList();
                    }
                }

                LogHelper.Info(String.Format("Total dirs {0}", lines.Count));

                foreach (LocationData line in lines)
                {
                    try
                    {
                        if (String.IsNullOrWhiteSpace(line.Path))
                        {
                            continue;
                        }

                        List<string> collectedDirs = new List<string>();
                        try
                        {
                            LogHelper.Info("Dir " + line.Path);

                            // A directory that fails the write check is skipped entirely, so it
                            // gets neither a config rewrite nor an SQL line.
                            var checkWritable = WinDirectoryUtils.IsDirectoryWritable(line.Path);
                            if (!checkWritable.Success)
                            {
                                LogHelper.Error("Dir no permission -> " + line.Path);
                                continue;
                            }

                            collectedDirs.Add(line.Path);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Error(String.Format("Error scanning {0}, message={1}", line.Path, ex.Message));
                        }

                        // Null means the extra info could not be read or the call threw;
                        // TryGetInode already logged any exception.
                        var res = TryGetInode(line.Path);
                        if (res == null)
                        {
                            LogHelper.Error("GetDirectoryExtraInfo failed. Error dir=" + line.Path);
                            continue;
                        }

                        // Null skips the row, since there is no stored FolderID, INode or Drive to
                        // compare.
                        SyncFileConfig cfg = SyncFileConfig.GetConfig(line.Path);

                        if (cfg == null)
                        {
                            LogHelper.Error("TryInitConfigFile failed. Error dir=" + line.Path);
                            continue;
                        }

                        // A row whose guid does not match the directory's own FolderID under
                        // CmpNoCase is left alone, so a path listed under another location is not
                        // overwritten.
                        if (!cfg.FolderID.CmpNoCase(line.LocationGuid))
                        {
                            LogHelper.Info("Different locations for same path " + line.Path);
                            continue;
                        }

                        // Stays empty when the parent's info cannot be read, and that empty string
                        // is written to the config and the SQL.
                        string parentINode = "";
                        var parent = DirectoryUtils.GetParentDir(line.Path);
                        Talvezo.DotNet.WinUtils.IO.WinDirectoryUtils.DirectoryExtraInfo resParent;
                        if (Talvezo.DotNet.WinUtils.IO.WinDirectoryUtils.GetDirectoryExtraInfo(parent, out resParent))
                        {
                            parentINode = resParent.INode.ToString();
                        }

                        // Compares the string forms stored in the ini; ParentINode is not
                        // compared, so a row where only the parent changed counts as unchanged.
                        // Unchanged rows produce no SQL.
                        if (cfg.INode == res.INode.ToString() && cfg.Drive == res.DeviceId.ToString())
                        {
                            LogHelper.Info("Inode and drive are same -> do nothing");
                            continue;
                        }

                        if (!dryRun)
                        {
                            cfg.Drive = res.DeviceId.ToString();
                            cfg.INode = res.INode.ToString();
                            cfg.ParentINode = parentINode;

                            LogHelper.Info("Try to save file " + line.Path);

                            var iniPathFolder = Path.Combine(line.Path, SyncFileConfig.INI_FILE_NAME);
                            // The timestamp is captured before saving and restored after, so
                            // rewriting the config leaves the ini's last-write time as it was; the
                            // restore runs even when the save fails.
                            DateTime lastWriteTimeUtc = Directory.GetLastWriteTimeUtc(iniPathFolder);

                            if (!cfg.SaveToFile(line.Path, SyncFileConfig.INI_FILE_NAME))
                            {
                                LogHelper.Error("Failed to save file to " + line.Path + " " + SyncFileConfig.INI_FILE_NAME);
                            }

                            Directory.SetLastWriteTimeUtc(iniPathFolder, lastWriteTimeUtc);
                        }

                        // The UPDATE is logged in dry runs too, so a dry run lists the statements
                        // a real run would produce: the values are the freshly read ones, not cfg's.
                        updates.Add("UPDATE public.\"Documents_location\" set device='" + SqlQuote(res.DeviceId.ToString()) + "', inode='" + SqlQuote(res.INode.ToString()) + "', parent_inode='" + SqlQuote(parentINode) + "' where uuid = '" + SqlQuote(cfg.FolderID) + "'; ");
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(String.Format("Error processing {0}, message={1}", line.Path, ex.Message));
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(String.Format("Error in reading {0}, message={1}", inputFile, ex.Message));
            }

            // Statements are gathered during the loop and logged together after it, so they form
            // one block even when errors were logged in between.
            LogHelper.Info("********* SQL **************************");
            updates.ForEach(a => LogHelper.Info(a));
            return "OK";
        }

        /// <summary>
        /// Wraps GetDirectoryExtraInfo so a false result and an exception both come back as null,
        /// with only the exception logged here.
        /// </summary>
        private static WinDirectoryUtils.DirectoryExtraInfo TryGetInode(string dir)
        {
            try
            {
                WinDirectoryUtils.DirectoryExtraInfo res;
                if (Talvezo.DotNet.WinUtils.IO.WinDirectoryUtils.GetDirectoryExtraInfo(dir, out res))
                {
                    return res;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Error scanning, Root=" + dir + ", message=" + ex.Message);
            }

            return null;
        }
        /// <summary>
        /// Probes each collected entry for directory extra info; it only reports failures and
        /// changes nothing.
        /// </summary>
        private static void TryGetInodes(string root, List<string> collectedDirs)
        {
            LogHelper.Info(String.Format("Start getting iNode for collected dirs. Root={0}, Count={1}", root, collectedDirs.Count));
            try
            {
                foreach (string col in collectedDirs)
                {
                    try
                    {
                        Talvezo.DotNet.WinUtils.IO.WinDirectoryUtils.DirectoryExtraInfo inode = null;
                        if (!Talvezo.DotNet.WinUtils.IO.WinDirectoryUtils.GetDirectoryExtraInfo(col, out inode))
                        {
                            LogHelper.Error("GetDirectoryExtraInfo failed. Error dir=" + col);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("TryGetInodes Error dir=" + col + ", message=" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Error scanning, Root=" + root + ", message=" + ex.Message);
            }
        }
        /// <summary>
        /// Runs IsDirectoryWritable on every collected entry and logs check.Data for each failure;
        /// one failure does not stop the rest.
        /// </summary>
        private static void CheckDirectoryWritePermissions(string root, List<string> collectedDirs)
        {
            LogHelper.Info(String.Format("Start trying to write. Root={0}, Count={1}", root, collectedDirs.Count));
            try
            {
                foreach (string col in collectedDirs)
                {
                    try
                    {
                        var check = Talvezo.DotNet.WinUtils.IO.WinDirectoryUtils.IsDirectoryWritable(col);
                        if (!check.Success)
                        {
                            LogHelper.Error("IsDirectoryWritable " + col + ": " + check.Data);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error("IsDirectoryWritable Error dir=" + col + ", message=" + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Error IsDirectoryWritable, Root=" + root + ", message=" + ex.Message);
            }
        }

        /// <summary>
        /// Dispatches on the exact command text; any other text matches no case, leaves res empty
        /// and returns -1.
        /// </summary>
        private static int RunOptionsAndReturnExitCode(Options opt)
        {
            string res = "";

            int exitCode = -1;
            switch (opt.InputCommand)
            {
                case "checkPerm":
                    res = DoCheckPerm(opt.InputFile, opt.Recursive, opt.PrintErrorsOnly);
                    break;
                case "tryUpdateiNodes":
                    res = TryUpdateINodes(opt.InputFile, opt.Recursive, opt.PrintErrorsOnly);
                    break;
                case "updateiNodes":
                    res = TryUpdateINodes(opt.InputFile, opt.Recursive, opt.PrintErrorsOnly, false);
                    break;
            }

            // A non-empty result is the only thing written to stdout, and it is what turns the
            // exit code to 0.
            if (!string.IsNullOrWhiteSpace(res))
            {
                exitCode = 0;
                Console.Out.WriteLine(res);
            }
            LogHelper.Info("Final result: " + res);
            return exitCode;
        }
    }
}
