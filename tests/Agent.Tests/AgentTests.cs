using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FileSync.Tests;
using FileSyncAgent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.XML;
using Talvezo.DotNet.WinUtils;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// The tray agent's screens against the file sync service (in the test process) and the backend
    /// stand-in, driven through their own controls and handlers.
    /// </summary>
    public class AgentTests : IDisposable
    {
        public void Dispose() => Directory.Delete(Temp.Root, true);

        private static string Folders(params string[] paths) =>
            JsonConvert.SerializeObject(paths.Select((p, i) => new { id = i + 1, path = p, autosync = true, subfolders = true, version = "1" }));

        private static AgentForm StartAgent(AgentConfiguration context) =>
            Ui.Do(() => { var agent = new AgentForm { AppContext = context }; agent.Show(); return agent; });

        private static void Close(Form form, AgentConfiguration context)
        {
            Ui.Do(form.Close);
            context.ShutDown();
        }

        private static FoldersConfiguration OpenFolders(AgentConfiguration context) =>
            Ui.Do(() => { var form = new FoldersConfiguration { AppContext = context }; form.Show(); return form; });

        private static DataGridView Grid(FoldersConfiguration form) => Ui.Field<DataGridView>(form, "foldersDataGrid");

        private static string Status(FoldersConfiguration form) => Ui.Do(() => Ui.Field<Label>(form, "labelCheckStatusMessage").Text);

        private static List<string> GridFolders(FoldersConfiguration form) =>
            Ui.Do(() => Grid(form).Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => (string)r.Cells[0].Value).ToList());

        /// <summary>Types a folder into a row's first cell, as a user does, and gives the row's error.</summary>
        private static string TypeFolder(FoldersConfiguration form, int row, string text) => Ui.Do(() =>
        {
            var grid = Grid(form);
            // The grid skips the check while the pointer is over its Delete column.
            Cursor.Position = new System.Drawing.Point(0, 0);
            grid.CurrentCell = grid.Rows[row].Cells[0];
            grid.BeginEdit(true);
            grid.EditingControl.Text = text;
            grid.NotifyCurrentCellDirty(true);
            grid.EndEdit();
            var error = grid.Rows[row].ErrorText;
            grid.CancelEdit();
            return error;
        });

        private static string TrayText(AgentForm agent) => Ui.Do(() => Ui.Field<NotifyIcon>(agent, "notifyIconAgent").Text);

        [Fact]
        public void TrayIcon_ShowsTheServiceSyncState()
        {
            using (var backend = new StandIn())
            {
                var watch = Temp.NewDir("watch");
                backend.Seed("directories.json", Folders(watch));
                using (var service = new SyncService(backend))
                {
                    Assert.True(service.Start());
                    var context = new TestAgentContext(service.Context);
                    var agent = StartAgent(context);
                    try
                    {
                        Assert.True(Temp.WaitUntil(() => TrayText(agent).EndsWith("Sync is idle")));
                        File.WriteAllText(Path.Combine(watch, "budget.xlsx"), "b");
                        Assert.True(Temp.WaitUntil(() => TrayText(agent).EndsWith("Uploading budget.xlsx")));
                        Assert.StartsWith("TalveZo " + context.Version, TrayText(agent));
                    }
                    finally
                    {
                        Close(agent, context);
                    }
                }
            }
        }

        [Fact]
        public void Login_WithoutSettings_OpensAtStart_SavesThemAndTheServiceLogsIn()
        {
            using (var backend = new StandIn())
            using (var service = new SyncService(backend))
            {
                File.Delete(Path.Combine(service.Context.WorkingDir, service.Context.ConfigFileName));
                Assert.False(service.Start());
                var context = new TestAgentContext(service.Context);
                Assert.Null(context.ConfigSettings);
                var agent = StartAgent(context);
                try
                {
                    var login = Ui.WaitForm<ConfigurationForm>();
                    Assert.True(Temp.WaitUntil(() => TrayText(agent).EndsWith("Sync is idle")));
                    Ui.Do(() =>
                    {
                        Ui.Field<TextBox>(login, "textBoxServer").Text = backend.Host;
                        Ui.Field<TextBox>(login, "textBoxUser").Text = "sync";
                        Ui.Field<TextBox>(login, "textBoxPassword").Text = "pw";
                        Ui.Field<Button>(login, "buttonOK").PerformClick();
                    });

                    var saved = XmlUtils.Deserialize<ConfigSettings>(new EncryptedConfig().Read(Path.Combine(context.WorkingDir, context.ConfigFileName), "Tz$ync08"));
                    Assert.Equal((backend.Host, "sync", "pw"), (saved.Host, saved.UserName, saved.Password));
                    Assert.True(Temp.WaitUntil(() => backend.Received("login").Count == 1));
                    Assert.True(Temp.WaitUntil(() => service.Context.ConfigSettings?.UserName == "sync"));
                }
                finally
                {
                    Close(agent, context);
                }
            }
        }

        [Fact]
        public void FoldersScreen_LoadsTheServerFolders_AddsOne_AndSavesIt()
        {
            using (var backend = new StandIn())
            {
                var watch = Temp.NewDir("watch");
                backend.Seed("directories.json", Folders(watch));
                using (var service = new SyncService(backend))
                {
                    Assert.True(service.Start());
                    var context = new TestAgentContext(service.Context);
                    var form = OpenFolders(context);
                    try
                    {
                        Assert.True(Temp.WaitUntil(() => GridFolders(form).Count == 1));
                        Assert.Equal(watch, GridFolders(form).Single());

                        var added = Temp.NewDir("added");
                        Assert.Equal("", TypeFolder(form, 1, added));
                        Assert.Equal(new[] { watch, added }, GridFolders(form));
                        // Mono's grid raises no DefaultValuesNeeded for a typed row: its two choices are picked.
                        Ui.Do(() =>
                        {
                            Grid(form).Rows[1].Cells["SubFolders"].Value = "false";
                            Grid(form).Rows[1].Cells["AutoSync"].Value = "true";
                        });
                        Ui.Do(() => Ui.Field<Button>(form, "buttonSave").PerformClick());

                        Assert.True(Temp.WaitUntil(() => Status(form) == "Folders saved to the server."));
                        var saved = JArray.Parse(backend.ReceivedText("directories", context.MachineKey + ".json"));
                        Assert.Equal(new[] { $"1 {watch} True", $"0 {added} False" }, saved.Select(d => $"{d["id"]} {d["path"]} {d["subfolders"]}"));
                    }
                    finally
                    {
                        Close(form, context);
                    }
                }
            }
        }

        [Fact]
        public void FoldersScreen_WithoutServerFolders_ShowsTheLegacyFile()
        {
            using (var backend = new StandIn())
            using (var service = new SyncService(backend))
            {
                var legacy = Temp.NewDir("legacy");
                File.WriteAllText(service.Context.FolderSettings, $"<?xml version=\"1.0\"?><ArrayOfFolderSettings><FolderSettings><FolderPath><![CDATA[{legacy}]]></FolderPath><FolderIncludeSub>true</FolderIncludeSub></FolderSettings></ArrayOfFolderSettings>");
                var context = new TestAgentContext(service.Context);
                context.CommitConfigFile(new ConfigSettings { Host = backend.Host, UserName = "sync", Password = "pw" });
                context.Init(null);
                var form = OpenFolders(context);
                try
                {
                    Assert.True(Temp.WaitUntil(() => GridFolders(form).Count == 1));
                    Assert.Equal(legacy, GridFolders(form).Single());
                }
                finally
                {
                    Close(form, context);
                }
            }
        }

        [Fact]
        public void FoldersGrid_RejectsAnEmptyFolder_AFolderInsideAnother_AndADuplicate()
        {
            using (var backend = new StandIn())
            {
                var watch = Temp.NewDir("watch");
                backend.Seed("directories.json", Folders(watch));
                using (var service = new SyncService(backend))
                {
                    Assert.True(service.Start());
                    var context = new TestAgentContext(service.Context);
                    var form = OpenFolders(context);
                    try
                    {
                        Assert.True(Temp.WaitUntil(() => GridFolders(form).Count == 1));
                        Assert.Equal("The folder can not be empty.", TypeFolder(form, 0, " "));
                        // Mono's grid commits a typed new row after validating it, so the checks run on an added row.
                        var other = Temp.NewDir("other");
                        Assert.Equal("", TypeFolder(form, 1, other));
                        var inside = Path.Combine(watch, "sub");
                        Assert.Equal($"The folder {inside} is inside the folder {watch}.", TypeFolder(form, 1, inside));
                        Assert.Equal($"The folder {other} is inside the folder {Temp.Root}.", TypeFolder(form, 0, Temp.Root));
                        Assert.Equal($"The folder {watch} is already in the list.", TypeFolder(form, 1, watch + "/"));
                        Assert.Equal(new[] { watch, other }, GridFolders(form));
                    }
                    finally
                    {
                        Close(form, context);
                    }
                }
            }
        }

        [Fact]
        public void FoldersScreen_RunsTheEnvironmentTests_AndShowsEachResult()
        {
            using (var backend = new StandIn())
            {
                var watch = Temp.NewDir("watch");
                var missing = watch + "-missing";
                backend.Seed("directories.json", Folders(watch, missing));
                using (var service = new SyncService(backend))
                {
                    Assert.True(service.Start());
                    var context = new TestAgentContext(service.Context);
                    var form = OpenFolders(context);
                    try
                    {
                        Assert.True(Temp.WaitUntil(() => GridFolders(form).Count == 2));

                        // The folder tests, as the screen runs them after the Windows service check.
                        Ui.Do(() => Ui.Call(form, "RunTests", new List<string> { "Sync Folders", "Sync Folders Full Report" }));
                        var report = Path.Combine(context.LogPath, "FolderResults.log");
                        Assert.True(Temp.WaitUntil(() => File.Exists(report) && Ui.Do(() => Ui.Field<Button>(form, "buttonSave").Enabled), 30000));
                        Assert.Equal(new[] { "The service can reach this folder.", "The service can not reach this folder." },
                            Ui.Do(() => Grid(form).Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => r.Cells["Status"].ToolTipText).ToArray()));
                        var lines = File.ReadAllLines(report);
                        Assert.Equal("Count=2, Errors=1", lines[1]);
                        Assert.Contains(lines, l => l.StartsWith($"True\t{watch}\t"));
                        Assert.Contains(lines, l => l.StartsWith($"False\t{missing}\t"));

                        // The buttons' runs start with that check, which Mono lacks: the run stops there,
                        // saying so, and the screen is usable again.
                        Ui.Post(() => Ui.Field<Button>(form, "buttonCheckFolder").PerformClick());
                        var dialog = Ui.WaitForm<CommonUI.CheckFolderDialog>();
                        Ui.Do(() => dialog.DialogResult = DialogResult.OK);
                        Assert.StartsWith("Checking every folder", Ui.Answer("Yes"));
                        Assert.True(Temp.WaitUntil(() => Status(form).StartsWith($"{context.ServiceName} is not running."), 40000));
                        Assert.True(Temp.WaitUntil(() => Ui.Do(() => Ui.Field<Button>(form, "buttonCheckFolder").Enabled)));
                    }
                    finally
                    {
                        Close(form, context);
                    }
                }
            }
        }

        [Fact]
        public void Menu_SwitchesTheServiceDebugLogs_AndZipsTheLogs()
        {
            using (var backend = new StandIn())
            using (var service = new SyncService(backend))
            {
                Assert.True(service.Start());
                var context = new TestAgentContext(service.Context);
                // The agent runs in the service's folder, beside the service's config.
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, context.SyncAppDotNetConfig), Path.Combine(context.WorkingDir, context.SyncAppDotNetConfig));
                File.WriteAllText(Path.Combine(context.LogPath, "service.log"), "a log line");
                // A payload, beside the payloads.zip of an earlier bundle.
                Directory.CreateDirectory(context.PayloadDir);
                File.WriteAllText(Path.Combine(context.PayloadDir, "1.json"), "{}");
                File.WriteAllText(Path.Combine(context.PayloadDir, "payloads.zip"), "old");
                var cwd = Environment.CurrentDirectory;
                Environment.CurrentDirectory = context.WorkingDir;
                var agent = StartAgent(context);
                try
                {
                    var menu = Ui.Do(() => Ui.Field<ContextMenu>(agent, "contextMenu1"));
                    MenuItem Item(Menu m, string text) => m.MenuItems.Cast<MenuItem>().Select(i => i.Text == text ? i : Item(i, text)).FirstOrDefault(i => i != null);
                    bool PopupAndCheck() => Ui.Do(() => { Ui.Call(menu, "OnPopup", EventArgs.Empty); return Item(menu, "Debug Logs").Checked; });

                    Assert.False(PopupAndCheck());
                    Ui.Do(() => Item(menu, "Debug Logs").PerformClick());
                    Assert.True(PopupAndCheck());
                    Assert.Equal("DEBUG", ServiceUtils.ServiceUtils.GetDebugFileState(context.SyncAppDotNetConfig));
                    Ui.Do(() => Item(menu, "Debug Logs").PerformClick());
                    Assert.False(PopupAndCheck());

                    // The zip is made; Explorer, which would show it, is not on this system.
                    Ui.Post(() => Item(menu, "Zip Logs").PerformClick());
                    Assert.StartsWith("Error zipping logs message=", Ui.Answer("OK"));
                    var zip = Directory.GetFiles(context.ZippedLogPath, "*.zip").Single();
                    using (var archive = System.IO.Compression.ZipFile.OpenRead(zip))
                    {
                        Assert.Contains(archive.Entries, e => e.Name == "service.log");
                        Assert.Contains(archive.Entries, e => e.Name == "payloads.zip");
                    }
                }
                finally
                {
                    Environment.CurrentDirectory = cwd;
                    Close(agent, context);
                }
            }
        }
    }
}
