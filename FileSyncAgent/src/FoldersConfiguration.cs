/*
 * Edits the list of root folders to sync, moving it between a grid, a server REST endpoint and
 * service-side environment tests. The list in _folders is the shared state: server loads and
 * legacy files replace it, SaveGrid rebuilds it from the grid rows, SaveDirectoriesToServer sends
 * it with a PUT, and OnBeforeTest can pass it to the full report test. Save & Validate and the
 * report buttons disable the UI, start the progress bar, usually restart the service, and start
 * tests through the base class. Results come back through the OnTestResult override, which runs
 * the handler registered for that test name on the UI thread, and OnTestsCompleted re-enables the
 * UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using AutoMapper;
using CommonUI;
using WELRAREX;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.Utils.Extensions;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Json;
using Talvezo.DotNet.Utils.Logging;
using Talvezo.DotNet.Utils.RestSharp;
using Talvezo.DotNet.WinUtils;
using RestSharp;
using ServiceUtils;
using SyncInterfaces.Interfaces;
using SyncInterfaces.Models;
using IEnvTest = SyncInterfaces.Interfaces.IEnvTest;

namespace FileSyncAgent;

public partial class FoldersConfiguration : FormWithTestsBase
{
    /// <summary>
    /// Folder picked in the check-folder dialog; while null, the full report test is sent the whole
    /// of _folders instead of this one folder.
    /// </summary>
    private string _lastSelectedFolderForTest;
    /// <summary>
    /// Subfolder option picked with _lastSelectedFolderForTest; it is sent as FolderIncludeSub for
    /// that single folder.
    /// </summary>
    private bool _lastCheckboxStateForTest;
    private FoldersDataGridView foldersDataGrid;
    private Button buttonSave;
    private Button buttonSaveAndValidate;
    private MovingProgress progressBarValidating;
    private StatusLabel labelCheckStatusMessage;

    /// <summary>
    /// Test names run by Save &amp; Validate; each name needs a key in _testsResultCallbacks, or
    /// its result is ignored.
    /// </summary>
    private readonly List<string> _baseTestsToPerform = new List<string> { "Service Health", "Sync Folders" };
    /// <summary>
    /// Test names run by the folders report and Check Folder buttons; the second name is the one
    /// OnBeforeTest gives extra parameters.
    /// </summary>
    private readonly List<string> _advancedTestsToPerform = new List<string> { "Service Health", "Sync Folders Full Report" };
    /// <summary>
    /// Working folder list; every load or save clears it and then refills it, so it matches
    /// whichever of grid, server or file was used last.
    /// </summary>
    private readonly List<FolderSettings> _folders = new List<FolderSettings>();
    /// <summary>
    /// Handlers keyed by test name, filled in FoldersConfiguration_Load; OnTestResult looks them up
    /// by IEnvTest.Name.
    /// </summary>
    private readonly Dictionary<string, TestResult> _testsResultCallbacks = new Dictionary<string, TestResult>();

    public FoldersConfiguration()
    {
        InitializeComponent();
    }

    private async void FoldersConfiguration_Load(object sender, EventArgs e)
    {
        panel1.Controls.Add(foldersDataGrid);

        // Handlers are registered before any test can run, since the test buttons start tests only
        // after the form has loaded.
        _testsResultCallbacks["Service Health"] = OnServiceHealthTest;
        _testsResultCallbacks["Sync Folders"] = OnSyncFoldersTest;
        _testsResultCallbacks["Sync Folders Full Report"] = OnSyncFoldersFullReportTest;

        // Subscribed before Init so that grid validation results already enable or disable the
        // action buttons.
        foldersDataGrid.DataGridViewValidatingRes += DataGridViewValidatingResult;
        foldersDataGrid.Init();

        await PopulateGridFromServerAndUpdateLocalDatabase();
    }

    /// <summary>
    /// Refresh is disabled for the whole load so that a second click cannot start an overlapping
    /// load; the finally block re-enables it even if the load throws.
    /// </summary>
    private async Task PopulateGridFromServerAndUpdateLocalDatabase()
    {
        try
        {
            buttonRefresh.Enabled = false;
            // Rows are cleared before the request; if the load fails, _folders keeps its previous
            // content and LoadRows puts those same folders back.
            foldersDataGrid.SafeClearRows();
            await LoadDirectoriesFromServerAsync();
            foldersDataGrid.LoadRows(_folders);
        }
        finally
        {
            buttonRefresh.Enabled = true;
        }
    }

    /// <summary>
    /// Sends the current _folders, so SaveGrid must run first; failures are shown on the status
    /// label and not thrown, so callers carry on either way.
    /// </summary>
    private async Task SaveDirectoriesToServer()
    {
        try
        {
            labelCheckStatusMessage.SetMessage(Properties.Resources.SavingFoldersToServer);
            LogHelper.Info("Saving Directories to server.");
            var request = new RestRequest(AppContext.Urls.PutSyncDirectories, Method.PUT);
            // The serialized folder list goes in as the raw JSON request body.
            request.AddParameter(GeneralUtils.APPLICATION_JSON, FolderSettings.ToServerFolderMappingsSerialized(_folders), ParameterType.RequestBody);
            var response = await AppContext.RestClient.ExecuteAsync(request);
            if (!response.HttpIsNonEmptySuccess())
            {
                LogHelper.Error($"Error SaveDirectoriesToServer {response.GetFullError()}");
                labelCheckStatusMessage.SetErrorMessage(string.Format(Properties.Resources.ErrorSaveFolderToServer, response.GetFullError()));
            }
            else
            {
                labelCheckStatusMessage.SetMessage(Properties.Resources.SaveFoldersSuccess);
            }
        }
        catch (Exception e)
        {
            e.LogExceptionWarn("SaveDirectoriesToServer", null, true);
            labelCheckStatusMessage.SetErrorMessage(string.Format(Properties.Resources.ErrorSaveFolderToServer, e.Message));
        }
    }

    /// <summary>
    /// Rebuilds _folders from the grid and returns false on any exception; since the list is
    /// cleared first, a failure partway leaves only the rows read before it.
    /// </summary>
    private bool SaveGrid()
    {
        try
        {
            _folders.Clear();
            foreach (DataGridViewRow row in foldersDataGrid.Rows)
            {
                var folderVal = row.Cells[FoldersDataGridView.HEADER_FOLDER].Value.ToStringOrNull();
                //empty row, new row didnt complete? skip to next
                if (folderVal.IsNullOrWhiteSpace()) continue;

                // The checkbox cells are parsed with bool.Parse, so a cell whose value is not
                // "True" or "False" throws and makes SaveGrid return false. Every saved row starts
                // with Status New.
                var folderSetting = new FolderSettings
                {
                    FolderPath = folderVal,
                    AutoSync = bool.Parse(row.Cells[FoldersDataGridView.HEADER_AUTOSYNC].Value.ToString()),
                    FolderIncludeSub = bool.Parse(row.Cells[FoldersDataGridView.HEADER_SUBFOLDERS].Value.ToString()),
                    IncludeRegEx = row.Cells[FoldersDataGridView.HEADER_INCLUDE].Value.ToStringOrDefault(String.Empty),
                    ExcludeRegEx = row.Cells[FoldersDataGridView.HEADER_EXCLUDE].Value.ToStringOrDefault(String.Empty),
                    Status = FolderSettings.FolderStatus.New,
                    Version = ServerDirectory.class_version
                };

                folderSetting.InitDirInfo();
                // A row whose Tag holds an int keeps that value as Id; a row with no Tag keeps the
                // default Id.
                if (row.Tag != null)
                    folderSetting.Id = (int)row.Tag;

                _folders.Add(folderSetting);
            }

            return true;
        }
        catch (Exception e)
        {
            e.LogExceptionError("SaveGrid", null, true);
        }

        return false;
    }

    private async Task LoadDirectoriesFromServerAsync()
    {
        try
        {
            // With no URLs configured nothing happens: the list and the label stay as they were.
            if (AppContext.Urls != null)
            {
                labelCheckStatusMessage.SetMessage(Properties.Resources.LoadingFoldersFromServer);
                LogHelper.Info("LoadDirectoriesFromServerAsync -> call api");
                var response = await AppContext.RestClient.ExecuteAsync(new RestRequest(AppContext.Urls.GetSyncDirectories, Method.GET));
                if (!response.HttpIsNonEmptySuccess())
                {
                    LogHelper.Error($"Error LoadDirectoriesFromServerAsync {response.GetFullError()}");
                    labelCheckStatusMessage.SetErrorMessage(string.Format(Properties.Resources.ErrorLoadingFoldersFromServer, response.GetFullError()));
                }
                else
                {
                    LogHelper.Info($"LoadDirectoriesFromServerAsync -> result {response.Content}");
                    // The body is HTML-decoded before JSON deserialization, and _folders is
                    // cleared only after that succeeds, so a bad body keeps the old list.
                    var mappings = WebUtility.HtmlDecode(response.Content).Deserialize<List<ServerDirectory>>();

                    // An empty server list falls back to the legacy folder settings, or to no
                    // folders if that returns null.
                    if(mappings.Count == 0)
                    {
                        _folders.Clear();
                        _folders.AddRange(ServiceUtils.ServiceUtils.LoadLegacyFolders(AppContext.FolderSettings) ?? new List<FolderSettings>());
                    }
                    else
                    {
                        // Non-empty server data is first passed through TryFixOldFormat and then
                        // mapped to FolderSettings with AutoMapper.
                        ServiceUtils.ServiceUtils.TryFixOldFormat(mappings);
                        _folders.Clear();
                        _folders.AddRange(Mapper.Map<List<ServerDirectory>, List<FolderSettings>>(mappings));
                    }

                    labelCheckStatusMessage.SetMessage("");
                }
            }
        }
        catch (Exception e)
        {
            e.LogExceptionWarn("LoadDirectoriesFromServerAsync", null, true);
            labelCheckStatusMessage.SetErrorMessage(string.Format(Properties.Resources.ErrorLoadingFoldersFromServer, e.Message));
        }
    }

    /// <summary>
    /// The seconds value goes to the progress bar as its third argument; Save &amp; Validate uses
    /// 150 and the report buttons use 2000.
    /// </summary>
    private void StartProgress(int seconds = 150)
    {
        progressBarValidating.Start(1000, 0, seconds);
    }

    private void StopProgress()
    {
        progressBarValidating.Stop();
    }

    /// <summary>
    /// Covers the six action buttons; Restart Service is not among them and stays clickable during
    /// tests.
    /// </summary>
    private void EnableControls(bool enable)
    {
        buttonSave.Enabled = enable;
        buttonSaveAndValidate.Enabled = enable;
        buttonDirectoriesDiag.Enabled = enable;
        buttonCheckFolder.Enabled = enable;
        buttonRefresh.Enabled = enable;
        buttonLoadFromFile.Enabled = enable;
    }

    private async void buttonSave_Click(object sender, EventArgs eventArgs)
    {
        try
        {
            // Cells with validation error text block the save before SaveGrid overwrites _folders.
            if (foldersDataGrid.HasErrorText())
            {
                MessageBox.Show(Properties.Resources.FixValidationErrors, Properties.Resources.TalveZo, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (!SaveGrid())
            {
                MessageBox.Show(Properties.Resources.GridSaveError, Properties.Resources.TalveZo, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            await SaveDirectoriesToServer();
        }
        catch (Exception e)
        {
            var msg = "Error saving XML err=" + e.Message;
            LogHelper.Error(msg);
            MessageBox.Show(msg, Properties.Resources.TalveZo, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private async void buttonSaveAndValidate_Click(object sender, EventArgs eventArgs)
    {
        try
        {
            if (foldersDataGrid.HasErrorText())
            {
                MessageBox.Show(Properties.Resources.FixValidationErrors, Properties.Resources.TalveZo, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // A grid row count of 0 or 1 is treated as having no folders.
            if (foldersDataGrid.Rows.Count <= 1)
            {
                MessageBox.Show(Properties.Resources.FoldersEmpty, Properties.Resources.TalveZo, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            //save first, so that the syncs will use the new crawl settings
            if (!SaveGrid())
            {
                MessageBox.Show(Properties.Resources.GridSaveError, Properties.Resources.TalveZo, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The result of the server save is not checked here, so the restart and tests still
            // run after a failed save.
            await SaveDirectoriesToServer();
            
            //now check the folders
            foldersDataGrid.Enabled = false;
            // The UI stays disabled until OnTestsCompleted calls ReleaseUI; RunTests is not
            // awaited, so this handler returns while the tests are still running.
            EnableControls(false);
            foldersDataGrid.SetNotCheckedGridState();
            StartProgress(150);
            labelCheckStatusMessage.SetMessage(Properties.Resources.RestartingService);
            // The restart result is only logged; the tests run whether it is true or false.
            bool res = await ProcessUtils.RestartServiceAsync(AppContext.ServiceName, 5, AppContext.ServiceExeName);
            LogHelper.Info($"buttonSaveAndValidate_Click->RestartServiceAsync: result={res}");
            RunTests(_baseTestsToPerform);
        }
        catch (Exception e)
        {
            var msg = "Error saving XML err=" + e.Message;
            LogHelper.Error(msg);
            MessageBox.Show(msg, Properties.Resources.TalveZo, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void FoldersConfiguration_FormClosing(object sender, FormClosingEventArgs e)
    {
        // Stops the progress bar when the form closes, including while tests are still running.
        StopProgress();
    }

    private void button1_RestartService(object sender, EventArgs e)
    {
        // Only kills processes with the service executable name; this handler starts nothing
        // itself.
        ProcessUtils.KillProcessesByName(AppContext.ServiceExeName);
    }

    #region Tests callbacks

    /// <summary>
    /// On failure it shows the test message, or a default text if that is blank, and sets
    /// args.Cancel for the base class to act on.
    /// </summary>
    private void OnServiceHealthTest(IEnvTest test, TestCompletedArgs args)
    {
        if (!test.LastResultSuccess)
        {
            LogHelper.Warn("IsServiceHealthOK failed.");
            labelCheckStatusMessage.SetErrorMessage(!string.IsNullOrWhiteSpace(test.LastResultMessage) ? test.LastResultMessage : Properties.Resources.ServiceNotRunning);
            args.Cancel = true;
        }
    }

    private void OnSyncFoldersTest(IEnvTest test, TestCompletedArgs args)
    {
        try
        {
            // The error path is taken only when there is no raw data and the test failed; a failed
            // test that still returns data goes on to mark the rows.
            if (string.IsNullOrWhiteSpace(test.LastResultRawData) && !test.LastResultSuccess)
            {
                labelCheckStatusMessage.SetErrorMessage(!string.IsNullOrWhiteSpace(test.LastResultMessage) ? test.LastResultMessage : Properties.Resources.UnknownTestError);
                return;
            }

            // The raw data is a JSON list of FolderSettings. A grid row counts as good only if an
            // entry with the same path (IsSamePath) has Status Active. Example: rows A and B, and
            // a result with A Active and no entry for B, give A a tick, B an error, and the
            // FoldersHaveErrors message.
            List<FolderSettings> badResult = test.LastResultRawData.Deserialize<List<FolderSettings>>();

            bool atLeastOneFolderFail = false;
            foreach (DataGridViewRow row in foldersDataGrid.Rows)
            {
                var folderVal = row.Cells[FoldersDataGridView.HEADER_FOLDER].Value.ToStringOrNull();
                //empty row, new row didnt complete? skip to next
                if (folderVal.IsNullOrWhiteSpace()) continue;
                bool isGood = false;
                FolderSettings setting = badResult.FirstOrDefault(b => DirectoryUtils.IsSamePath(b.FolderPath, folderVal));
                if (setting != null)
                {
                    isGood = (setting.Status == FolderSettings.FolderStatus.Active);
                }

                if (!isGood)
                    atLeastOneFolderFail = true;

                if (isGood)
                {
                    row.Cells[FoldersDataGridView.HEADER_STATUS].Value = CommonUI.CheckedOK();
                    row.Cells[FoldersDataGridView.HEADER_STATUS].ToolTipText = Properties.Resources.FolderOK;
                }
                else
                {
                    row.Cells[FoldersDataGridView.HEADER_STATUS].Value = CommonUI.CheckedWithError();
                    // The not-accessible tooltip is formatted with an empty argument, so it
                    // carries no folder-specific detail.
                    row.Cells[FoldersDataGridView.HEADER_STATUS].ToolTipText = string.Format(Properties.Resources.FolderNotAccessible, "");
                }
            }

            if (atLeastOneFolderFail)
            {
                labelCheckStatusMessage.SetErrorMessage(Properties.Resources.FoldersHaveErrors);
            }
            else
            {
                labelCheckStatusMessage.SetMessage(Properties.Resources.FoldersNoErrors);
            }
        }
        catch (Exception e)
        {
            // Parse failures are only logged; the row icons and the label stay as they were.
            e.LogExceptionError("FullSyncReport Sync Folders. Error getting test result data", null, true);
        }
    }

    private void OnSyncFoldersFullReportTest(IEnvTest test, TestCompletedArgs args)
    {
        try
        {
            // When the message is blank and the test failed, the ternary below always falls back
            // to UnknownTestError.
            if (string.IsNullOrWhiteSpace(test.LastResultMessage) && !test.LastResultSuccess)
            {
                labelCheckStatusMessage.SetErrorMessage(!string.IsNullOrWhiteSpace(test.LastResultMessage) ? test.LastResultMessage : Properties.Resources.UnknownTestError);
                return;
            }
            // The report is read from LastResultMessage, not raw data, as a map from folder path
            // to result.
            var result = test.LastResultMessage.Deserialize<Dictionary<string, MultiParamResult>>();
            string resPath = System.IO.Path.Combine(AppContext.LogPath, "FolderResults.log");
            var builder = new StringBuilder("**** FOLDERS REPORT ****" + Environment.NewLine, 1000);
            // Example: three entries with one unsuccessful give "Count=3, Errors=1", then one
            // tab-separated line per entry with success, path and data.
            builder.AppendLine($"Count={@result.Keys.Count}, Errors={@result.Values.Count(b => !b.Success)}");
            foreach (var key in @result.Keys)
            {
                builder.AppendLine($"{@result[key].Success}\t{@key}\t{@result[key].Data}");
            }

            // The report is written to FolderResults.log under the log path and opened in Notepad.
            FilesUtils.SaveAllTextToFile(resPath, builder.ToString(), false);
            ProcessUtils.RunProcess("notepad.exe", resPath, true, false);
            labelCheckStatusMessage.SetMessage(Properties.Resources.TestResultOK);
        }
        catch (Exception e)
        {
            e.LogExceptionError("FullSyncReport:Sync Folders Full Report. Error getting test result data", null, true);
            labelCheckStatusMessage.SetErrorMessage(!string.IsNullOrWhiteSpace(test.LastResultMessage) ? test.LastResultMessage : Properties.Resources.UnknownTestError);
        }
    }
    #endregion

    #region RunTest base

    /// <summary>
    /// Invoke runs the handler synchronously on the UI thread, so controls can be touched safely
    /// and args.Cancel is already set when this returns to the base class.
    /// </summary>
    protected override void OnTestResult(IEnvTest test, TestCompletedArgs args)
    {
        try
        {
            this.Invoke(new MethodInvoker(() =>
            {
                try
                {
                    // Test names with no registered handler are skipped quietly.
                    if (_testsResultCallbacks.ContainsKey(test.Name))
                        _testsResultCallbacks[test.Name](test, args);
                }
                catch (Exception e)
                {
                    e.LogExceptionError("Error getting test result data", null, true);
                    labelCheckStatusMessage.SetErrorMessage(e.Message);
                }
            }));
        }
        catch (Exception e)
        {
            e.LogExceptionWarn("OnTestResult", null, true);
        }
    }

    /// <summary>
    /// Only the full report test gets extra parameters. A null selected folder sends the whole of
    /// _folders: after the folders report button this is the last loaded or saved list, because
    /// that button does not call SaveGrid, so unsaved grid edits are not included.
    /// </summary>
    protected override void OnBeforeTest(IEnvTest test)
    {
        if (test.Name == "Sync Folders Full Report")
        {
            //full test
            if (_lastSelectedFolderForTest == null)
            {
                test.ExtraParamToSend = _folders;
            }
            else
            {
                test.ExtraParamToSend = new List<FolderSettings> { new FolderSettings { FolderPath = _lastSelectedFolderForTest, FolderIncludeSub = _lastCheckboxStateForTest } };
            }
        }
        labelCheckStatusMessage.SetMessage(string.Format(Properties.Resources.RunningTest, test.DisplayName));
    }

    protected override void OnTestsCompleted(IList<IEnvTest> tests)
    {
        try
        {
            LogHelper.Info($"Tests completed count={tests.Count}");

            // ReleaseUI is queued and not run directly, because completion can be reported off the
            // UI thread.
            this.BeginInvoke(new MethodInvoker(ReleaseUI));
        }
        catch (Exception ex)
        {
            ex.LogExceptionWarn("Invoke error in tests TestsCompleted", null, true);
        }
    }

    private void ReleaseUI()
    {
        // Queues the re-enable once more, so it runs on a later pass of the UI message loop than
        // the call to ReleaseUI.
        this.BeginInvoke(new MethodInvoker(() =>
        {
            foldersDataGrid.Enabled = true;
            EnableControls(true);
            StopProgress();
        }));
    }

    private async void buttonDirectoriesDiag_Click(object sender, EventArgs ex)
    {
        try
        {
            // Choosing No ends the handler before any check or UI change.
            if (MessageBox.Show(Properties.Resources.LongTimeDirectoryOperation, Properties.Resources.TalveZo, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) return;


            if (foldersDataGrid.HasErrorText())
            {
                MessageBox.Show(Properties.Resources.FixValidationErrors, Properties.Resources.TalveZo, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (foldersDataGrid.Rows.Count <= 1)
            {
                MessageBox.Show(Properties.Resources.FoldersEmpty, Properties.Resources.TalveZo, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Clearing the selected folder makes OnBeforeTest send every folder in _folders to the
            // full report.
            _lastSelectedFolderForTest = null;
            //no save here!!!!!
            //now check the folders
            foldersDataGrid.Enabled = false;
            EnableControls(false);
            StartProgress(2000);
            labelCheckStatusMessage.SetMessage(Properties.Resources.RestartingService);
            bool res = await ProcessUtils.RestartServiceAsync(AppContext.ServiceName, 5, AppContext.ServiceExeName);
            LogHelper.Info($"buttonDirectoriesDiag_Click->RestartServiceAsync: result={res}");
            RunTests(_advancedTestsToPerform);
        }
        catch (Exception e)
        {
            var msg = "DirectoriesDiag->Error saving XML err=" + e.Message;
            LogHelper.Error(msg);
            MessageBox.Show(msg, Properties.Resources.TalveZo, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
    #endregion

    private async void buttonRefresh_Click(object sender, EventArgs e)
    {
        await PopulateGridFromServerAndUpdateLocalDatabase();
    }

    /// <summary>
    /// Opens the dialog filled with the paths from _folders and the last choices. On OK and Yes, it
    /// stores the chosen folder and subfolder option and runs the advanced tests without restarting
    /// the service.
    /// </summary>
    private void buttonCheckFolder_Click(object sender, EventArgs e)
    {
        var form = new CheckFolderDialog
        {
            SystemFolders = _folders.Select(b=>b.FolderPath).ToList(),
            LastFolder = _lastSelectedFolderForTest,
            SubFoldersCheckState = _lastCheckboxStateForTest
        };

        if (form.ShowDialog() == DialogResult.OK)
        {
            // Answering No here returns before the dialog's choices are stored, so the next dialog
            // shows the earlier ones again.
            if (MessageBox.Show(Properties.Resources.LongTimeDirectoryOperation, Properties.Resources.TalveZo, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) return;
            //now check the folders
            foldersDataGrid.Enabled = false;
            EnableControls(false);
            StartProgress(2000);
            _lastSelectedFolderForTest = form.LastFolder;
            _lastCheckboxStateForTest = form.SubFoldersCheckState;
            RunTests(_advancedTestsToPerform);
        }
    }

    /// <summary>
    /// Replaces the grid and _folders with folders read from a legacy XML file; nothing is sent to
    /// the server until Save is clicked.
    /// </summary>
    private void buttonLoadFromFile_Click(object sender, EventArgs e)
    {
        OpenFileDialog openFileDialog1 = new OpenFileDialog
        {
            Filter = "XML Files (*.xml)|*.xml",
                FilterIndex = 0,
                DefaultExt = "xml"
            };
            
        var initDir = System.IO.Path.Combine(AppContext.WorkingDir, "old_settings");
        if (System.IO.Directory.Exists(initDir))
        {
            openFileDialog1.InitialDirectory = initDir;
        }

        if (openFileDialog1.ShowDialog() == DialogResult.OK)
        {
            // The grid is cleared before the try, so if loading fails the grid stays empty, and
            // _folders may be empty too if the clear ran first.
            foldersDataGrid.SafeClearRows();
            try
            {
                _folders.Clear();
                _folders.AddRange(ServiceUtils.ServiceUtils.LoadLegacyFolders(openFileDialog1.FileName));
                foldersDataGrid.LoadRows(_folders);
            }
            catch(Exception ex)
            {
                ex.LogExceptionError("buttonLoadFromFile_Click->LoadLegacyFolders", null, true);
            }
        }
    }

    /// <summary>
    /// Invalid grid input disables the action buttons until validation succeeds again.
    /// </summary>
    private void DataGridViewValidatingResult(object sender, bool success)
    {
        EnableControls(success);
    }
}
