/*
 * Shows the folders to sync in an editable grid, one row per folder, with columns for the path,
 * the subfolder and auto-sync flags, include and exclude patterns, a status image and a delete
 * button. Init builds the columns and wires the click, default-value and validation handlers, and
 * LoadRows fills rows from FolderSettings in the same column order. Edits to the folder cell are
 * checked for emptiness, path format and overlap with other rows, and each result is announced
 * through DataGridViewValidatingRes. HasErrorText lets the owner tell whether any row or cell
 * still carries an error.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using WELRAREX;
using Talvezo.DotNet.Utils.IO;
using Talvezo.DotNet.Utils.Extensions;
using SyncInterfaces.Models;
using Talvezo.DotNet.WinUtils.Grid;
using Talvezo.DotNet.Utils;
using Talvezo.DotNet.WinUtils.IO;
using System.Drawing;

namespace FileSyncAgent
{
    class FoldersDataGridView : GridViewBase
    {
        /// <summary>
        /// Raised with true when a folder cell passes validation or the pointer is over the delete
        /// column, and with false when validation cancels the edit; edits in other columns raise
        /// nothing.
        /// </summary>
        public delegate void DataGridViewValidatingResult(object sender, bool success);
        public event DataGridViewValidatingResult DataGridViewValidatingRes;

        /// <summary>
        /// Cells and columns are looked up by these strings, so they serve as column names as well
        /// as header text.
        /// </summary>
        public static string HEADER_FOLDER = "Folder UNC Path (\\\\computer\\share_name)";
        public static string HEADER_SUBFOLDERS = "SubFolders";
        public static string HEADER_AUTOSYNC = "AutoSync";
        public static string HEADER_INCLUDE = "Include (regex)";
        public static string HEADER_EXCLUDE = "Exclude (regex)";
        public static string HEADER_STATUS = "Status";
        public static string HEADER_DELETE = "Delete";

        /// <summary>
        /// The order of the Add calls fixes the column positions that LoadRows depends on, because
        /// LoadRows passes cell values to Rows.Add by position.
        /// </summary>
        public override void Init()
        {
            base.Init();

            AutoGenerateColumns = false;                // turn off automatic columns creation
            Columns.Add(CreateTextBoxColumn(HEADER_FOLDER));                            // Folder column
            Columns.Add(CreateComboBoxColumn(HEADER_SUBFOLDERS, new List<string>() { StringUtils.True, StringUtils.False }));      // SubFolders column
            Columns.Add(CreateComboBoxColumn(HEADER_AUTOSYNC, new List<string>() { StringUtils.True, StringUtils.False }));         // AutoSync column
            Columns.Add(CreateTextBoxColumn(HEADER_INCLUDE));
            Columns.Add(CreateTextBoxColumn(HEADER_EXCLUDE));
            Columns.Add(CreateGraphicsColumn(HEADER_STATUS));             // Status column
            Columns.Add(CreateDeleteButton(HEADER_DELETE));

            CellClick += foldersDataGrid_CellClick;
            DefaultValuesNeeded += foldersDataGrid_DefaultValuesNeeded;
            CellValidating += foldersDataGrid_CellValidating;
        }

        /// <summary>
        /// Sets every row's status image and tooltip back to the not-checked state.
        /// </summary>
        public void SetNotCheckedGridState()
        {
            // spin through all rows, and set them to not checked
            foreach (DataGridViewRow row in Rows)
            {
                row.Cells[HEADER_STATUS].Value = CommonUI.NotChecked();
                row.Cells[HEADER_STATUS].ToolTipText = Properties.Resources.FolderNotChecked;
            }
        }

        private void foldersDataGrid_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks give negative indexes and the placeholder row for new entries has
            // nothing to delete, so only clicks on real rows in the delete column go on to the
            // confirmation.
            if (e.ColumnIndex < 0 || e.RowIndex < 0 ||
                Rows[e.RowIndex].IsNewRow ||
                Columns[e.ColumnIndex].Name != FoldersDataGridView.HEADER_DELETE)
                return;

            if (MessageBox.Show(Properties.Resources.DeleteFolderConfirm, Properties.Resources.TalveZo, MessageBoxButtons.YesNo,
                           MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            // After the row is removed, the current cell is put through an edit cycle and assigned
            // again; if that throws, it is restored and selected, so the grid still has a current
            // cell after the deletion.
            Rows.RemoveAt(e.RowIndex);
            DataGridViewCell currCell = null;
            try
            {
                BeginEdit(true);
                currCell = CurrentCell;
                EndEdit();
                CurrentCell = null;
                CurrentCell = currCell;
            }
            catch
            {
                CurrentCell = currCell;

                if (CurrentCell != null)
                    CurrentCell.Selected = true;
            }
        }

        /// <summary>
        /// A new row starts with SubFolders set to true, AutoSync set to false and the error status
        /// image.
        /// </summary>
        private void foldersDataGrid_DefaultValuesNeeded(object sender, DataGridViewRowEventArgs e)
        {
            e.Row.Cells[HEADER_AUTOSYNC].Value = StringUtils.False;
            e.Row.Cells[HEADER_SUBFOLDERS].Value = StringUtils.True;
            e.Row.Cells[HEADER_STATUS].Value = CommonUI.CheckedWithError();
        }

        /// <summary>
        /// Success set to true means a conflicting row was found, and FormattedError then holds the
        /// message to show on the row.
        /// </summary>
        private struct DirGridSearchResult
        {
            public bool Success { get; set; }
            public string FormattedError { get; set; }
        }

        /// <summary>
        /// Stops at the first row or cell whose error text is not empty; an empty grid returns
        /// false.
        /// </summary>
        public bool HasErrorText()
        {
            bool res = false;

            foreach (DataGridViewRow row in Rows)
            {
                if (row.ErrorText.Length > 0)
                {
                    res = true;
                    break;
                }

                foreach (DataGridViewCell cell in row.Cells)
                {
                    if (cell.ErrorText.Length > 0)
                    {
                        res = true;
                        break;
                    }
                }

                if (res)
                {
                    break;
                }
            }

            return res;
        }

        /// <summary>
        /// Disabled folders are skipped. Each row's Tag keeps the folder's Id, and its status
        /// starts as not checked. An exception is logged and ends loading, and rows already added
        /// stay in place.
        /// </summary>
        public void LoadRows(IEnumerable<FolderSettings> folders)
        {
            try
            {
                foreach (var f in folders)
                {
                    if (!f.FolderEnabled)
                        continue;

                    var added = Rows.Add(
                        f.FolderPath,
                        StringUtils.ToBoolValue(
                            f.FolderIncludeSub.ToString()),
                        StringUtils.ToBoolValue(
                            f.AutoSync.ToString()),
                        f.IncludeRegEx,
                        f.ExcludeRegEx,
                        CommonUI.NotChecked(),
                        CreateDeleteButton(FoldersDataGridView.HEADER_DELETE)
                        );

                    Rows[added].Cells[HEADER_STATUS].ToolTipText = Properties.Resources.FolderNotChecked;
                    Rows[added].Tag                     = f.Id;
                }
            }
            catch (Exception e)
            {
                ExceptionUtils.LogExceptionError(e, "LoadRows error");
            }
        }

        /// <summary>
        /// Hit-testing the current cursor position lets a click on the delete column pass even
        /// while the folder cell being left holds an invalid value, so such a row can still be
        /// deleted.
        /// </summary>
        private void foldersDataGrid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Get the cursor position.
            Point cursorPosition = this.PointToClient(Cursor.Position);

            // Hit test the mouse position to see whether the grid has captured it.
            var hitTestInfo = this.HitTest(cursorPosition.X, cursorPosition.Y);

            if (hitTestInfo.Type == DataGridViewHitTestType.Cell)
            {
                if (hitTestInfo.ColumnIndex == this.Columns[FoldersDataGridView.HEADER_DELETE].Index) // over delete button
                {
                    DataGridViewValidatingRes?.Invoke(this, true);
                    return;
                }
            }

            // Only the folder column is validated. Its row error is cleared first, so a corrected
            // value removes the old message.
            if (e.ColumnIndex == this.Columns[FoldersDataGridView.HEADER_FOLDER].Index)
            {
                Rows[e.RowIndex].ErrorText = "";
                // The placeholder row is exempt, so the user can begin typing a new entry.
                if (Rows[e.RowIndex].IsNewRow)  // allow adding row
                {
                    return;
                }

                try
                {
                    var path = e.FormattedValue.ToStringOrNull();

                    if (path.IsNullOrWhiteSpace())
                    {
                        // Setting e.Cancel keeps the focus in the cell until the value is changed.
                        e.Cancel = true;
                        Rows[e.RowIndex].ErrorText = Properties.Resources.FolderCanNotBeEmpty;
                    }
                    else
                    {
                        // Unix has no UNC paths; there a folder is given by its full path.
                        if (!NetUtils.IsPathInNetworkFormat(path) && !(System.IO.Path.DirectorySeparatorChar == '/' && System.IO.Path.IsPathRooted(path)))
                        {
                            e.Cancel = true;
                            Rows[e.RowIndex].ErrorText = Properties.Resources.FolderMustBeUNCPath;
                        }
                        else
                        {
                            // A conflict with another row also cancels the edit; the search
                            // compares only against the values already stored in the other rows.
                            var res = SearchForInvalidDirs(path, e.RowIndex);

                            if (res.Success)
                            {
                                e.Cancel = true;
                                Rows[e.RowIndex].ErrorText = res.FormattedError;
                            }
                        }
                    }
                }
                finally
                {
                    // This runs in finally, so the event fires even when a check throws, and it
                    // reports the Cancel value reached by then.
                    DataGridViewValidatingRes?.Invoke(this, !e.Cancel);
                }
            }
        }

        // Returns the formatted error. Or empty if no error.
        private DirGridSearchResult SearchForInvalidDirs(string path, int excludeRowIndex)
        {
            // Checks each other row for an exact match first, then for nesting in either
            // direction, and returns at the first hit. If another row holds \\server\share and
            // path is \\server\share\docs, one of the nesting checks reports it, with the two
            // paths in the matching order. Rows with an empty folder value are skipped, and a row
            // whose check throws is logged as a warning and passed over.
            foreach(DataGridViewRow row in Rows)
            {
                if (row.Index == excludeRowIndex)
                    continue;

                var curr = row.Cells[HEADER_FOLDER].Value.ToStringOrNull();

                if (curr.IsNullOrWhiteSpace())
                    continue;

                try
                {
                    if (DirectoryUtils.IsSamePath(path, curr))
                        return new DirGridSearchResult()
                        {
                            Success = true,
                            FormattedError = string.Format(Properties.Resources.FolderAlreadyExists, curr)
                        };

                    if (WinDirectoryUtils.IsChildDirectory(curr, path))
                        return new DirGridSearchResult()
                        {
                            Success = true,
                            FormattedError = string.Format(Properties.Resources.FolderIncludedInFolder, path, curr)
                        };

                    if (WinDirectoryUtils.IsChildDirectory(path, curr))
                        return new DirGridSearchResult()
                        {
                            Success = true,
                            FormattedError = string.Format(Properties.Resources.FolderIncludedInFolder, curr, path)
                        };
                }
                catch(Exception e)
                {
                    // In case of IO error, most probably user does not have permissions.
                    // We need to avoid restricting window edit
                    ExceptionUtils.LogExceptionWarn(e, "SearchForInvalidDirs");
                }
            }

            return new DirGridSearchResult() { Success = false };
        }
    }
}
