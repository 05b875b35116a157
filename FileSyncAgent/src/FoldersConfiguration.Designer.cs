using CommonUI;

namespace FileSyncAgent;

public partial class FoldersConfiguration
{
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Button buttonRestartService;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Button buttonDirectoriesDiag;
    private System.Windows.Forms.Button buttonRefresh;
    private System.Windows.Forms.Button buttonCheckFolder;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Button buttonLoadFromFile;

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
            this.foldersDataGrid = new FoldersDataGridView();
            this.buttonSave = new System.Windows.Forms.Button();
            this.buttonSaveAndValidate = new System.Windows.Forms.Button();
            this.labelCheckStatusMessage = new StatusLabel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.buttonRestartService = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.progressBarValidating = new MovingProgress();
            this.buttonDirectoriesDiag = new System.Windows.Forms.Button();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.buttonCheckFolder = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.buttonLoadFromFile = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.foldersDataGrid)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // foldersDataGrid
            // 
            this.foldersDataGrid.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.foldersDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.foldersDataGrid.Location = new System.Drawing.Point(0, 0);
            this.foldersDataGrid.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.foldersDataGrid.Name = "foldersDataGrid";
            this.foldersDataGrid.RowTemplate.Height = 24;
            this.foldersDataGrid.Size = new System.Drawing.Size(1229, 237);
            this.foldersDataGrid.TabIndex = 0;
            // 
            // buttonSave
            // 
            this.buttonSave.Location = new System.Drawing.Point(168, 392);
            this.buttonSave.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new System.Drawing.Size(120, 31);
            this.buttonSave.TabIndex = 1;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            this.buttonSave.Click += new System.EventHandler(this.buttonSave_Click);
            // 
            // buttonSaveAndValidate
            // 
            this.buttonSaveAndValidate.Location = new System.Drawing.Point(28, 392);
            this.buttonSaveAndValidate.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonSaveAndValidate.Name = "buttonSaveAndValidate";
            this.buttonSaveAndValidate.Size = new System.Drawing.Size(120, 31);
            this.buttonSaveAndValidate.TabIndex = 3;
            this.buttonSaveAndValidate.Text = "Save && Validate";
            this.buttonSaveAndValidate.UseVisualStyleBackColor = true;
            this.buttonSaveAndValidate.Click += new System.EventHandler(this.buttonSaveAndValidate_Click);
            // 
            // labelCheckStatusMessage
            // 
            this.labelCheckStatusMessage.Location = new System.Drawing.Point(766, 294);
            this.labelCheckStatusMessage.Name = "labelCheckStatusMessage";
            this.labelCheckStatusMessage.Size = new System.Drawing.Size(492, 89);
            this.labelCheckStatusMessage.TabIndex = 5;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.foldersDataGrid);
            this.panel1.Location = new System.Drawing.Point(28, 51);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1229, 237);
            this.panel1.TabIndex = 7;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(28, 294);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(568, 17);
            this.label2.TabIndex = 8;
            this.label2.Text = "Step 1: Enter root folders in UNC format you would like to sync. (\\\\computer\\share" +
    "_name)";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(28, 319);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(605, 17);
            this.label3.TabIndex = 9;
            this.label3.Text = "Step 2: Click on \'Save && Validate\' to check if the folders are accessible via th" +
    "e Service account.";
            // 
            // buttonRestartService
            // 
            this.buttonRestartService.Location = new System.Drawing.Point(308, 392);
            this.buttonRestartService.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonRestartService.Name = "buttonRestartService";
            this.buttonRestartService.Size = new System.Drawing.Size(120, 31);
            this.buttonRestartService.TabIndex = 10;
            this.buttonRestartService.Text = "Restart Service";
            this.buttonRestartService.UseVisualStyleBackColor = true;
            this.buttonRestartService.Click += new System.EventHandler(this.button1_RestartService);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 16F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(26, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(185, 31);
            this.label1.TabIndex = 6;
            this.label1.Text = "Sync Folders";
            // 
            // progressBarValidating
            // 
            this.progressBarValidating.Location = new System.Drawing.Point(766, 405);
            this.progressBarValidating.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.progressBarValidating.Name = "progressBarValidating";
            this.progressBarValidating.Size = new System.Drawing.Size(477, 18);
            this.progressBarValidating.TabIndex = 4;
            // 
            // buttonDirectoriesDiag
            // 
            this.buttonDirectoriesDiag.Location = new System.Drawing.Point(448, 392);
            this.buttonDirectoriesDiag.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonDirectoriesDiag.Name = "buttonDirectoriesDiag";
            this.buttonDirectoriesDiag.Size = new System.Drawing.Size(120, 31);
            this.buttonDirectoriesDiag.TabIndex = 11;
            this.buttonDirectoriesDiag.Text = "Folders report";
            this.buttonDirectoriesDiag.UseVisualStyleBackColor = true;
            this.buttonDirectoriesDiag.Click += new System.EventHandler(this.buttonDirectoriesDiag_Click);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Location = new System.Drawing.Point(1123, 18);
            this.buttonRefresh.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(135, 31);
            this.buttonRefresh.TabIndex = 12;
            this.buttonRefresh.Text = "Refresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // buttonCheckFolder
            // 
            this.buttonCheckFolder.Location = new System.Drawing.Point(588, 392);
            this.buttonCheckFolder.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonCheckFolder.Name = "buttonCheckFolder";
            this.buttonCheckFolder.Size = new System.Drawing.Size(120, 31);
            this.buttonCheckFolder.TabIndex = 13;
            this.buttonCheckFolder.Text = "Check Folder...";
            this.buttonCheckFolder.UseVisualStyleBackColor = true;
            this.buttonCheckFolder.Click += new System.EventHandler(this.buttonCheckFolder_Click);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(28, 346);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(605, 37);
            this.label4.TabIndex = 14;
            this.label4.Text = "Please note that syncing requires writing temporary files into the folders and mi" +
    "ght change the modified/access dates of these folders.";
            // 
            // buttonLoadFromFile
            // 
            this.buttonLoadFromFile.Location = new System.Drawing.Point(982, 18);
            this.buttonLoadFromFile.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.buttonLoadFromFile.Name = "buttonLoadFromFile";
            this.buttonLoadFromFile.Size = new System.Drawing.Size(135, 31);
            this.buttonLoadFromFile.TabIndex = 15;
            this.buttonLoadFromFile.Text = "Load From File...";
            this.buttonLoadFromFile.UseVisualStyleBackColor = true;
            this.buttonLoadFromFile.Click += new System.EventHandler(this.buttonLoadFromFile_Click);
            // 
            // FoldersConfiguration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(1314, 444);
            this.Controls.Add(this.buttonLoadFromFile);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.buttonCheckFolder);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.buttonDirectoriesDiag);
            this.Controls.Add(this.labelCheckStatusMessage);
            this.Controls.Add(this.buttonRestartService);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBarValidating);
            this.Controls.Add(this.buttonSaveAndValidate);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.panel1);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MaximizeBox = false;
            this.Name = "FoldersConfiguration";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Folders Configuration";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FoldersConfiguration_FormClosing);
            this.Load += new System.EventHandler(this.FoldersConfiguration_Load);
            ((System.ComponentModel.ISupportInitialize)(this.foldersDataGrid)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

    }

}
