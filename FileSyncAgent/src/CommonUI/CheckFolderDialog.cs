using System.Collections.Generic;
using System.Windows.Forms;

namespace CommonUI
{
    /// <summary>
    /// Picks one folder (one of the system's, or typed) and whether its subfolders are checked too.
    /// </summary>
    public class CheckFolderDialog : Form
    {
        private readonly ComboBox _folder = new ComboBox { Left = 12, Top = 32, Width = 460 };
        private readonly CheckBox _subFolders = new CheckBox { Left = 12, Top = 64, Width = 200, Text = "Include subfolders" };

        public List<string> SystemFolders { get; set; }
        public string LastFolder { get; set; }
        public bool SubFoldersCheckState { get; set; }

        public CheckFolderDialog()
        {
            Text = "Check Folder";
            ClientSize = new System.Drawing.Size(484, 136);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            var ok = new Button { Text = "OK", Left = 316, Top = 100, DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", Left = 397, Top = 100, DialogResult = DialogResult.Cancel };
            Controls.AddRange(new Control[] { new Label { Text = "Folder:", Left = 12, Top = 12, AutoSize = true }, _folder, _subFolders, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            Load += (s, e) =>
            {
                _folder.Items.AddRange((SystemFolders ?? new List<string>()).ToArray());
                _folder.Text = LastFolder ?? (_folder.Items.Count > 0 ? (string)_folder.Items[0] : "");
                _subFolders.Checked = SubFoldersCheckState;
            };
            FormClosing += (s, e) =>
            {
                LastFolder = _folder.Text;
                SubFoldersCheckState = _subFolders.Checked;
            };
        }
    }
}
