/*
 * Runs a hidden form whose only visible part is a tray icon with a context menu for credentials,
 * folder setup, two services, logs and diagnostics. On Load it builds the menu and icon, starts a
 * pipe client on AppContext.PipeName and, if no user name is stored yet, opens the credentials
 * dialog. Pipe events are marshalled to the UI thread with BeginInvoke, and JSON status messages
 * from the service become an icon and tooltip. AppContext must be assigned before the form loads,
 * because Load, the menu handlers and the tooltip text all read it. Closing the form stops the
 * pipe client.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Talvezo.DotNet.Utils;
using SyncInterfaces.Models;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.WinUtils;
using ServiceUtils;
using Talvezo.DotNet.WinUtils.Pipes;
using System.Threading.Tasks;
using System.Threading;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.WinUtils.IO;
using System.Drawing;
using WELRAREX;

namespace FileSyncAgent
{
    public partial class AgentForm : Form, IPipeMessage
    {
        /// <summary>
        /// Can be set from outside but read only inside the form; the same configuration object is
        /// handed to each dialog the form opens.
        /// </summary>
        public AgentConfiguration AppContext
        {
            private get; set;
        }

        // Fields

        private NotifyIcon notifyIconAgent;
        private ContextMenu contextMenu1;
        /// <summary>
        /// Non-null only while a zip runs and its wait dialog is shown; menuItem_ZipLogs checks it
        /// before starting another zip.
        /// </summary>
        private GenericDialog _zipDialog;

        /// <summary>
        /// Created in Form1_Load and stopped in AgentForm_FormClosing; until Load runs it is null,
        /// so SendMessage sends nothing before then.
        /// </summary>
        private PipeClient _pipeClient;
        /// <summary>
        /// This field and the next hold the open modal dialog, if any, so a second menu click
        /// cannot open another copy; each is reset to null once ShowDialog returns.
        /// </summary>
        private ConfigurationForm _openedCredentialsForm;
        private FoldersConfiguration _openedFoldersConfigurationForm;

        private MenuItem _debugLogsMenu;
        /// <summary>
        /// Read from the sync configuration each time the context menu pops up; menuItem_DebugLogs
        /// toggles relative to this cached value instead of reading the file again.
        /// </summary>
        private string _currentDebugState;

        /// <summary>
        /// NotifyIcon.Text accepts at most 63 characters and throws when given more, so every
        /// tooltip passes through IconMessage, which cuts the text to this limit.
        /// </summary>
        private int TOOLTIP_MAX_COUNT = 63;

        public AgentForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Items on the top level act on AppContext.ServiceName, while the "Sync Service" submenu
        /// acts on AppContext.SyncAllContext.ServiceName. This must run before the NotifyIcon is
        /// created in Form1_Load, because the icon is given contextMenu1.
        /// </summary>
        private void InitMenu()
        {
            this.contextMenu1 = new System.Windows.Forms.ContextMenu();

            _debugLogsMenu = new System.Windows.Forms.MenuItem("Debug Logs", new EventHandler(menuItem_DebugLogs));
            // Popup of the whole context menu is used, so the debug item's check mark is refreshed
            // each time the menu opens, before any item can be clicked.
            contextMenu1.Popup += DebugLogsMenu_Popup;

            MenuItem advanced = new System.Windows.Forms.MenuItem(
                    "Advanced",
                    new MenuItem[] {
                        _debugLogsMenu,
                        new System.Windows.Forms.MenuItem(
                            "Delete Local DB",
                            new System.EventHandler(this.menuItem_DeleteLocalDB)),
                        new System.Windows.Forms.MenuItem(
                            "Diagnostics...",
                            new System.EventHandler(this.menuItem_Diagnostics))
                        });

            MenuItem syncService = new System.Windows.Forms.MenuItem(
                "Sync Service",
                new MenuItem[]
                {
                    new System.Windows.Forms.MenuItem("-"),
                    new System.Windows.Forms.MenuItem(
                        "Start Service",
                        new System.EventHandler(this.menuItem_SQLStartService)),
                    new System.Windows.Forms.MenuItem(
                        "Stop Service",
                        new System.EventHandler(this.menuItem_SQLStopService)),
                    new System.Windows.Forms.MenuItem(
                        "Restart Service",
                        new System.EventHandler(this.menuItem_SQLRestartService))
                });

            this.contextMenu1.MenuItems.AddRange(
                new System.Windows.Forms.MenuItem[] {
                    new System.Windows.Forms.MenuItem(
                        "Credentials...",
                        new System.EventHandler(this.menuItem_Settings)),
                        new System.Windows.Forms.MenuItem(
                        "Configure Folders...",
                        new System.EventHandler(this.menuItem_FolderConfiguration)),
                              new System.Windows.Forms.MenuItem("-"),
                              new System.Windows.Forms.MenuItem(
                        "Start Service",
                        new System.EventHandler(this.menuItem_StartService)),
                        new System.Windows.Forms.MenuItem(
                        "Stop Service",
                        new System.EventHandler(this.menuItem_StopService)),
                        new System.Windows.Forms.MenuItem(
                        "Restart Service",
                        new System.EventHandler(this.menuItem_RestartService)),
                              new System.Windows.Forms.MenuItem("-"),
                              new System.Windows.Forms.MenuItem(
                        "Open Folder",
                        new System.EventHandler(this.menuItem_OpenFolder)),                        
                        new System.Windows.Forms.MenuItem(
                        "Zip Logs",
                        new System.EventHandler(this.menuItem_ZipLogs)),
                              new System.Windows.Forms.MenuItem("-"),
                              advanced,
                              new System.Windows.Forms.MenuItem("-"),
                              syncService,
                              new System.Windows.Forms.MenuItem("-"),
                              new System.Windows.Forms.MenuItem(
                        "E&xit",
                        new System.EventHandler(this.menuItem_ExitAgent))
                });
        }

        private void DebugLogsMenu_Popup(object sender, EventArgs e)
        {
            _currentDebugState = ServiceUtils.ServiceUtils.GetDebugFileState(AppContext.SyncAppDotNetConfig);
            _debugLogsMenu.Checked = _currentDebugState == ServiceUtils.ServiceUtils.DEBUG_STATE;
        }

        private void menuItem_Diagnostics(object sender, EventArgs e)
        {
            // Launches the diagnostics executable from the working directory with an empty
            // argument string.
            ProcessUtils.RunProcess(Path.Combine(AppContext.WorkingDir, AppContext.DiagnosticsTool), "", true, false);
        }

        private void menuItem_DebugLogs(object sender, EventArgs e)
        {
            // If the cached state was DEBUG_STATE it writes INFO_STATE, otherwise DEBUG_STATE; the
            // new state shows as the check mark the next time the menu opens. Failures appear in a
            // message box.
            try
            {
                ServiceUtils.ServiceUtils.SetDebugFileState(AppContext.SyncAppDotNetConfig,
                    _currentDebugState == ServiceUtils.ServiceUtils.DEBUG_STATE ? ServiceUtils.ServiceUtils.INFO_STATE : ServiceUtils.ServiceUtils.DEBUG_STATE);
            }
            catch (Exception ex)
            {
                MessageBox.Show("menuItem_DebugLogs message=" + ex.Message);
            }
        }

        /// <summary>
        /// This handler is async void, so its exceptions are caught here and shown in a message
        /// box. The wait dialog stays up while ZipFilesAndReturnFile runs and is closed in finally
        /// whether the zip succeeded or failed.
        /// </summary>
        private async void menuItem_ZipLogs(object sender, EventArgs e)
        {
            try
            {
                if (_zipDialog == null)
                {
                    _zipDialog = new GenericDialog()
                    {
                        DialogText = "Zipping logs. Please wait...",
                        DialogCaption = Properties.Resources.TalveZo
                    };

                    _zipDialog.Show();
                    // The await returns control to the message loop, so the tray menu stays
                    // responsive while the zip is built; on success the folder holding the
                    // returned file is opened.
                    var targetDir = await ServiceUtils.ServiceUtils.ZipFilesAndReturnFile(AppContext);
                    ProcessUtils.OpenFileExplorer(Path.GetDirectoryName(targetDir));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error zipping logs message=" + ex.Message);
            }
            finally
            {
                if (_zipDialog != null)
                {
                    _zipDialog.Close();
                    _zipDialog = null;
                }
            }
        }

        /// <summary>
        /// Order matters: the container must exist before the NotifyIcon is created in it, so that
        /// Dispose in the designer part also disposes the icon, and InitMenu must run before the
        /// icon takes contextMenu1.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            this.Visible = false;
            this.components = new System.ComponentModel.Container();
            InitMenu();

            this.notifyIconAgent = new System.Windows.Forms.NotifyIcon(this.components)
            {
                Icon = Properties.Resources.HippoBrown,
                ContextMenu = this.contextMenu1,
                Text = IconMessage(Properties.Resources.Initializing),
                Visible = true
            };
            // The pipe client starts straight away; its connect events replace the Initializing
            // icon and tooltip set just above.
            SetupPipesThread();

            // The login check is posted back to the UI thread with BeginInvoke, because the modal
            // dialog has to be shown on the thread that owns the form. OpenLoginScreen(true) opens
            // nothing when a user name is already saved.
            Task.Run(() =>
            {
                Thread.Sleep(200);
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    OpenLoginScreen(true);
                }));
            });
        }

        private void SetupPipesThread()
        {
            // Handlers are attached before Run, so no connect, data or close event fires without a
            // handler in place.
            _pipeClient = new PipeClient();
            _pipeClient.OnBeforeConnect += PipeClient_OnBeforeConnect;
            _pipeClient.OnData += PipeClient_OnData;
            _pipeClient.OnAfterConnect += PipeClient_OnAfterConnect;
            _pipeClient.OnPipeClose += PipeClient_OnClose;

            _pipeClient.Run(AppContext.PipeName);
        }

        /// <summary>
        /// The pipe handlers may be called off the UI thread, so each one posts its icon changes
        /// with BeginInvoke. Exceptions from BeginInvoke, such as those raised once the form's
        /// handle has been destroyed during shutdown, are ignored. A closed pipe is shown the same
        /// way as a pending connection.
        /// </summary>
        private void PipeClient_OnClose(string str)
        {
            try
            {
                // A null argument leaves the icon as it is.
                if (str != null)
                    this.BeginInvoke(new MethodInvoker(() => 
                    {
                        notifyIconAgent.Icon = Properties.Resources.HippoSyncError;
                        notifyIconAgent.Text = IconMessage(Properties.Resources.Connecting);
                    }));
            }
            catch
            {
                // ignored
            }
        }

        private void PipeClient_OnData(string str)
        {
            try
            {
                // Only non-null payloads are passed on; parsing happens on the UI thread inside
                // UpdateUIFromService.
                if (str != null)
                    this.BeginInvoke(new MethodInvoker(() => { UpdateUIFromService(str); }));
            }
            catch
            {
                // ignored
            }
        }

        private void PipeClient_OnBeforeConnect(string str)
        {
            try
            {
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    notifyIconAgent.Icon = Properties.Resources.HippoSyncError;
                    notifyIconAgent.Text = IconMessage(Properties.Resources.Connecting);
                }));
            }
            catch
            {
                // ignored
            }
        }

        private void PipeClient_OnAfterConnect(string str)
        {
            try
            {
                this.BeginInvoke(new MethodInvoker(() =>
                {
                    notifyIconAgent.Icon = Properties.Resources.HippoBrown;
                    notifyIconAgent.Text = IconMessage(Properties.Resources.SyncIdle);
                }));
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Builds the first tooltip line: the application name resource, a space, the version and a
        /// newline.
        /// </summary>
        private string AppNameWithVersion()
        {
            return Properties.Resources.TalveZo + " " + AppContext.Version + Environment.NewLine; 
        }

        /// <summary>
        /// Without args the message is used as is. With args it is a format string, so a message
        /// containing {0} with args { "report.txt" } gets that file name filled in. In both cases
        /// the whole text, name line included, is cut to TOOLTIP_MAX_COUNT, so long names can be
        /// truncated.
        /// </summary>
        private string IconMessage(string message, string[] args = null)
        {
            return args == null ? (AppNameWithVersion() + message).CutStringIfNeeded(TOOLTIP_MAX_COUNT) : string.Format(AppNameWithVersion() + message, args).CutStringIfNeeded(TOOLTIP_MAX_COUNT);
        }

        /// <summary>
        /// Parses a NotifyMessage sent by the service. A null result, or a message type not listed
        /// below, leaves the icon unchanged. Data carries a nested JSON document whose type depends
        /// on MessageType.
        /// </summary>
        private void UpdateUIFromService(string str)
        {
            var notifyMessage = JsonUtils.Deserialize<NotifyMessage>(str);

            if (notifyMessage == null)
                return;

            switch(notifyMessage.MessageType)
            {
                case NotifyMessageType.ProcessFolder:   // folder indexing started
                {
                    FolderSettings folder = null;
                    if (!string.IsNullOrWhiteSpace(notifyMessage.Data))
                    {
                        folder = JsonUtils.Deserialize<FolderSettings>(notifyMessage.Data);
                    }

                    notifyIconAgent.Icon = Properties.Resources.HippoBrown;
                    // The folder path is first shortened to 25 characters with
                    // CutStringIfNeededReverse, which leaves room for the name line within the
                    // tooltip limit; a missing payload fills the placeholder with an empty string.
                    notifyIconAgent.Text = IconMessage(Properties.Resources.Indexing, new string[] { folder != null ? folder.FolderPath.CutStringIfNeededReverse(25) : "" });
                }
                break;
                case NotifyMessageType.FileProcessStarted:     // file upload started
                {
                    FileReport fileReport = null;
                    if (!string.IsNullOrWhiteSpace(notifyMessage.Data))
                    {
                        fileReport = JsonUtils.Deserialize<FileReport>(notifyMessage.Data);
                    }

                    notifyIconAgent.Icon = Properties.Resources.HippoSync;
                    // Only the file name part of FileReport.FilePath is shown; an absent report
                    // yields an empty name.
                    notifyIconAgent.Text = IconMessage(Properties.Resources.UploadingSingleFile, new string[] { (fileReport != null ? fileReport.FilePath : "").GetFileNameOnly() });
                }
                break;
                // Both the start and the end of folder indexing put the icon back in the idle
                // state.
                case NotifyMessageType.FolderIndexingStarted:
                case NotifyMessageType.FolderIndexingCompleted:
                {
                    notifyIconAgent.Icon = Properties.Resources.HippoBrown;
                    notifyIconAgent.Text = IconMessage(Properties.Resources.SyncIdle);
                }
                break;
                case NotifyMessageType.ServiceStarting:
                {
                    notifyIconAgent.Icon = Properties.Resources.HippoSyncError;
                    notifyIconAgent.Text = IconMessage(Properties.Resources.StartingUp);
                }
                break;
            }
        }

        /// <summary>
        /// Opens the folder dialog modally; while it is open the field guard turns a further click
        /// into a no-op.
        /// </summary>
        private void menuItem_FolderConfiguration(object sender, EventArgs e)
        {
            if (_openedFoldersConfigurationForm != null)
                return;

            _openedFoldersConfigurationForm = new FoldersConfiguration() { AppContext = this.AppContext };
            _openedFoldersConfigurationForm.ShowDialog();
            _openedFoldersConfigurationForm = null;
        }

        /// <summary>
        /// The handlers named SQL belong to the "Sync Service" submenu and use the service and exe
        /// names from SyncAllContext.
        /// </summary>
        private void menuItem_SQLStartService(object sender, EventArgs e)
        {
            ProcessUtils.StartService(AppContext.SyncAllContext.ServiceName, 5);
        }

        private async void menuItem_SQLRestartService(object sender, EventArgs e)
        {
            LogHelper.Info($"menuItem_SQLRestartService: begin restart service");
            var res = await ProcessUtils.RestartServiceAsync(AppContext.SyncAllContext.ServiceName, 5, AppContext.SyncAllContext.ServiceExeName);
            LogHelper.Info($"menuItem_SQLRestartService: result={res}");
        }

        private void menuItem_SQLStopService(object sender, EventArgs e)
        {
            LogHelper.Info("Stopping service from menu " + AppContext.SyncAllContext.ServiceName + ", exe=" + AppContext.SyncAllContext.ServiceExeName);
            ProcessUtils.StopService(AppContext.SyncAllContext.ServiceName, 5, AppContext.SyncAllContext.ServiceExeName);
        }

        /// <summary>
        /// After confirmation, the DAO is shut down and the main service is stopped before the
        /// database file is deleted through FilesUtils.SafeDeleteFile, so nothing is using the file
        /// at that point; the service is then started again. Answering No changes nothing.
        /// </summary>
        private void menuItem_DeleteLocalDB(object sender, System.EventArgs e)
        {
            LogHelper.Info("Deleting local db");

            if (MessageBox.Show(
                    Properties.Resources.ConfirmResetDatabase, Properties.Resources.TalveZo, MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.Yes)
            {
                AppContext.FilesDao.ShutDown();
                menuItem_StopService(null, null);
                string dbFullPath = Path.Combine(AppContext.LocalDBDir, AppContext.LocalDBFileName);
                FilesUtils.SafeDeleteFile(dbFullPath, 5);
                menuItem_StartService(null, null);
            }
        }

        private void menuItem_Settings(object sender, System.EventArgs e)
        {
            OpenLoginScreen(false);
        }

        /// <summary>
        /// With init true, as called from Form1_Load, the dialog opens only when no user name is
        /// stored; from the menu it always opens unless one is already open. ConfigurationForm
        /// receives this form as PipeMessage, so the messages it sends go out through SendMessage.
        /// </summary>
        private void OpenLoginScreen(bool init)
        {
            if (_openedCredentialsForm != null || 
                   (init && !string.IsNullOrWhiteSpace(AppContext.ConfigSettings?.UserName)))
            {
                return;
            }

            _openedCredentialsForm = new ConfigurationForm() { AppContext = AppContext, PipeMessage = this };
            _openedCredentialsForm.ShowDialog();
            _openedCredentialsForm = null;
        }

        private void menuItem_StartService(object sender, System.EventArgs e)
        {
            ProcessUtils.StartService(AppContext.ServiceName, 5);
        }

        private void menuItem_StopService(object sender, System.EventArgs e)
        {
            LogHelper.Info("Stopping service from menu " + AppContext.ServiceName + ", exe=" + AppContext.ServiceExeName);
            ProcessUtils.StopService(AppContext.ServiceName, 5, AppContext.ServiceExeName);
        }

        private async void menuItem_RestartService(object sender, System.EventArgs e)
        {
            LogHelper.Info($"menuItem_RestartService: begin restart service");
            var res = await ProcessUtils.RestartServiceAsync(AppContext.ServiceName, 5, AppContext.ServiceExeName);
            LogHelper.Info($"menuItem_RestartService: result={res}");
        }

        private void menuItem_OpenFolder(object sender, System.EventArgs e)
        {
            ProcessUtils.OpenFileExplorer(AppContext.WorkingDir);
        }

        private void menuItem_ExitAgent(object sender, System.EventArgs e)
        {
            // Closing the form raises AgentForm_FormClosing, which stops the pipe client.
            this.Close();
        }

        /// <summary>
        /// The close is never cancelled here; the pipe client is stopped before the form goes away,
        /// with a log line before and after.
        /// </summary>
        private void AgentForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (_pipeClient != null)
            {
                LogHelper.Info("Agent is closing, waiting for thread.");
                _pipeClient.Stop();
                LogHelper.Info("Waiting for thread done.");
            }
        }

        /// <summary>
        /// The message type and data are forwarded under a new Guid.
        /// Nothing is sent before the pipe is set up, and write errors are logged rather than
        /// thrown.
        /// </summary>
        public void SendMessage(NotifyMessage msg)
        {
            if (_pipeClient != null)
            {
                try 
                {
                    LogHelper.Info($"send message {msg.MessageType}");
                    _pipeClient.WriteString(JsonUtils.Serialize(NotifyMessage.Create(Guid.NewGuid().ToString(), msg.MessageType, msg.Data))); 
                }
                catch (Exception ex) 
                { 
                    ExceptionUtils.LogExceptionError(ex, "WriteString"); 
                }
            }
        }
    }
}
