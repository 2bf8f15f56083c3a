namespace RevitSyncProp
{
    partial class SyncDialog
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SyncDialog));
            this.panelLeft = new System.Windows.Forms.Panel();
            this.labelVersion = new System.Windows.Forms.Label();
            this.pictureBoxDesite = new System.Windows.Forms.PictureBox();
            this.labelHeader = new System.Windows.Forms.Label();
            this.openFileDialogDb = new System.Windows.Forms.OpenFileDialog();
            this.textBoxFileNameDb = new System.Windows.Forms.TextBox();
            this.buttonBrowseFileDb = new System.Windows.Forms.Button();
            this.labelDesiteDb = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.ori = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sync = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.parameterNameDesite = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.typeDesite = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.parameterNameRevit = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.typeRevit = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.lastSync = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.toolTipSync = new System.Windows.Forms.ToolTip(this.components);
            this.checkBoxUpdateOnlyNewer = new System.Windows.Forms.CheckBox();
            this.checkBoxCreateParameters = new System.Windows.Forms.CheckBox();
            this.buttonLoadConfig = new System.Windows.Forms.Button();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.openFileDialogCfg = new System.Windows.Forms.OpenFileDialog();
            this.panelOptions = new System.Windows.Forms.Panel();
            this.panelLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDesite)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.panelOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelLeft
            // 
            this.panelLeft.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.panelLeft.BackColor = System.Drawing.SystemColors.Window;
            this.panelLeft.Controls.Add(this.labelVersion);
            this.panelLeft.Controls.Add(this.pictureBoxDesite);
            this.panelLeft.Location = new System.Drawing.Point(11, 10);
            this.panelLeft.Margin = new System.Windows.Forms.Padding(0);
            this.panelLeft.Name = "panelLeft";
            this.panelLeft.Size = new System.Drawing.Size(70, 402);
            this.panelLeft.TabIndex = 12;
            // 
            // labelVersion
            // 
            this.labelVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelVersion.AutoSize = true;
            this.labelVersion.ForeColor = System.Drawing.SystemColors.AppWorkspace;
            this.labelVersion.Location = new System.Drawing.Point(0, 384);
            this.labelVersion.Name = "labelVersion";
            this.labelVersion.Size = new System.Drawing.Size(28, 13);
            this.labelVersion.TabIndex = 9;
            this.labelVersion.Text = "x.x.x";
            // 
            // pictureBoxDesite
            // 
            this.pictureBoxDesite.Cursor = System.Windows.Forms.Cursors.Hand;
            this.pictureBoxDesite.Image = global::RevitValnevoPlugin.cpResources.ICON_64x64;
            this.pictureBoxDesite.Location = new System.Drawing.Point(3, 0);
            this.pictureBoxDesite.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBoxDesite.Name = "pictureBoxDesite";
            this.pictureBoxDesite.Size = new System.Drawing.Size(64, 64);
            this.pictureBoxDesite.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxDesite.TabIndex = 8;
            this.pictureBoxDesite.TabStop = false;
            this.toolTipSync.SetToolTip(this.pictureBoxDesite, "Visit valnevo homepage");
            this.pictureBoxDesite.Click += new System.EventHandler(this.pictureBoxDesite_Click);
            // 
            // labelHeader
            // 
            this.labelHeader.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelHeader.BackColor = System.Drawing.Color.FromArgb(161, 192, 87);
            this.labelHeader.Font = new System.Drawing.Font("Segoe UI Light", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(1)), true);
            this.labelHeader.ForeColor = System.Drawing.Color.White;
            this.labelHeader.Location = new System.Drawing.Point(90, 13);
            this.labelHeader.Margin = new System.Windows.Forms.Padding(6, 3, 3, 3);
            this.labelHeader.MaximumSize = new System.Drawing.Size(2000, 30);
            this.labelHeader.MinimumSize = new System.Drawing.Size(450, 30);
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.Size = new System.Drawing.Size(940, 30);
            this.labelHeader.TabIndex = 11;
            this.labelHeader.Text = "DESITE MD - Synchronize Project Parameters";
            this.labelHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.labelHeader.Click += new System.EventHandler(this.labelHeader_Click);
            // 
            // openFileDialogDb
            // 
            this.openFileDialogDb.AddExtension = false;
            this.openFileDialogDb.DefaultExt = "db";
            this.openFileDialogDb.Filter = "DESITE MD Database (*.db)|*.db|DESITE MD Repository File (*.prjGEO.xml)|*.prjGEO.xml|DESITE MD Property Export File (*.json)|*.json";
            this.openFileDialogDb.ReadOnlyChecked = true;
            this.openFileDialogDb.SupportMultiDottedExtensions = true;
            this.openFileDialogDb.Title = "Open DESITE MD Database / Repository File";
            // 
            // textBoxFileNameDb
            // 
            this.textBoxFileNameDb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxFileNameDb.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxFileNameDb.Location = new System.Drawing.Point(292, 55);
            this.textBoxFileNameDb.Margin = new System.Windows.Forms.Padding(0);
            this.textBoxFileNameDb.MinimumSize = new System.Drawing.Size(4, 21);
            this.textBoxFileNameDb.Name = "textBoxFileNameDb";
            this.textBoxFileNameDb.ReadOnly = true;
            this.textBoxFileNameDb.Size = new System.Drawing.Size(710, 20);
            this.textBoxFileNameDb.TabIndex = 1;
            this.toolTipSync.SetToolTip(this.textBoxFileNameDb, "Path and file name of the DESITE MD project database you want to synchronize with");
            // 
            // buttonBrowseFileDb
            // 
            this.buttonBrowseFileDb.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBrowseFileDb.Location = new System.Drawing.Point(1005, 53);
            this.buttonBrowseFileDb.Name = "buttonBrowseFileDb";
            this.buttonBrowseFileDb.Size = new System.Drawing.Size(25, 24);
            this.buttonBrowseFileDb.TabIndex = 2;
            this.buttonBrowseFileDb.Text = "...";
            this.toolTipSync.SetToolTip(this.buttonBrowseFileDb, "Browse for DESITE MD project database file");
            this.buttonBrowseFileDb.UseVisualStyleBackColor = true;
            this.buttonBrowseFileDb.Click += new System.EventHandler(this.buttonBrowseFileDb_Click);
            // 
            // labelDesiteDb
            // 
            this.labelDesiteDb.AutoSize = true;
            this.labelDesiteDb.Location = new System.Drawing.Point(87, 59);
            this.labelDesiteDb.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
            this.labelDesiteDb.Name = "labelDesiteDb";
            this.labelDesiteDb.Size = new System.Drawing.Size(198, 13);
            this.labelDesiteDb.TabIndex = 16;
            this.labelDesiteDb.Text = "DESITE MD Database / Repository File:";
            this.labelDesiteDb.Click += new System.EventHandler(this.labelDesiteDb_Click);
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(874, 390);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Location = new System.Drawing.Point(955, 390);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.ClipboardCopyMode = System.Windows.Forms.DataGridViewClipboardCopyMode.Disable;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ori,
            this.sync,
            this.parameterNameDesite,
            this.typeDesite,
            this.parameterNameRevit,
            this.typeRevit,
            this.lastSync});
            this.dataGridView1.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnEnter;
            this.dataGridView1.Location = new System.Drawing.Point(90, 86);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.Size = new System.Drawing.Size(940, 251);
            this.dataGridView1.TabIndex = 3;
            this.dataGridView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dataGridView1_KeyDown);
            // 
            // ori
            // 
            this.ori.HeaderText = "ori";
            this.ori.Name = "ori";
            this.ori.Visible = false;
            // 
            // sync
            // 
            this.sync.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
            this.sync.HeaderText = "Sync";
            this.sync.MinimumWidth = 30;
            this.sync.Name = "sync";
            this.sync.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.sync.Width = 37;
            // 
            // parameterNameDesite
            // 
            this.parameterNameDesite.HeaderText = "Parameter Name (DESITE MD)";
            this.parameterNameDesite.Name = "parameterNameDesite";
            this.parameterNameDesite.ReadOnly = true;
            // 
            // typeDesite
            // 
            this.typeDesite.HeaderText = "Data Type (DESITE MD)";
            this.typeDesite.Name = "typeDesite";
            this.typeDesite.ReadOnly = true;
            // 
            // parameterNameRevit
            // 
            this.parameterNameRevit.HeaderText = "Parameter Name (Revit)";
            this.parameterNameRevit.Name = "parameterNameRevit";
            // 
            // typeRevit
            // 
            this.typeRevit.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.ComboBox;
            this.typeRevit.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.typeRevit.HeaderText = "Parameter Type (Revit)";
            this.typeRevit.Name = "typeRevit";
            // 
            // lastSync
            // 
            this.lastSync.HeaderText = "Last Synchronized";
            this.lastSync.Name = "lastSync";
            this.lastSync.ReadOnly = true;
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(90, 391);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(778, 21);
            this.progressBar1.Step = 1;
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 21;
            this.progressBar1.Visible = false;
            // 
            // checkBoxUpdateOnlyNewer
            // 
            this.checkBoxUpdateOnlyNewer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxUpdateOnlyNewer.Location = new System.Drawing.Point(0, 0);
            this.checkBoxUpdateOnlyNewer.Name = "checkBoxUpdateOnlyNewer";
            this.checkBoxUpdateOnlyNewer.Size = new System.Drawing.Size(876, 17);
            this.checkBoxUpdateOnlyNewer.TabIndex = 23;
            this.checkBoxUpdateOnlyNewer.Text = "Only write Parameters that have been changed since last Synchronization";
            this.toolTipSync.SetToolTip(this.checkBoxUpdateOnlyNewer, "If checked, Parameters that have not changed since the last Synchronization will not be written again.");
            this.checkBoxUpdateOnlyNewer.UseVisualStyleBackColor = true;
            // 
            // checkBoxCreateParameters
            // 
            this.checkBoxCreateParameters.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxCreateParameters.Checked = true;
            this.checkBoxCreateParameters.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxCreateParameters.Location = new System.Drawing.Point(0, 20);
            this.checkBoxCreateParameters.Name = "checkBoxCreateParameters";
            this.checkBoxCreateParameters.Size = new System.Drawing.Size(876, 17);
            this.checkBoxCreateParameters.TabIndex = 24;
            this.checkBoxCreateParameters.Text = "Create missing Parameters (as Project Parameters)";
            this.toolTipSync.SetToolTip(this.checkBoxCreateParameters, resources.GetString("checkBoxCreateParameters.ToolTip"));
            this.checkBoxCreateParameters.UseVisualStyleBackColor = true;
            // 
            // buttonLoadConfig
            // 
            this.buttonLoadConfig.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonLoadConfig.Image = global::RevitValnevoPlugin.cpResources.folder_document_16x16;
            this.buttonLoadConfig.Location = new System.Drawing.Point(973, 343);
            this.buttonLoadConfig.Name = "buttonLoadConfig";
            this.buttonLoadConfig.Size = new System.Drawing.Size(26, 23);
            this.buttonLoadConfig.TabIndex = 29;
            this.toolTipSync.SetToolTip(this.buttonLoadConfig, "Import Parameter Synchronization settings from (another Project\'s) config file");
            this.buttonLoadConfig.UseVisualStyleBackColor = true;
            this.buttonLoadConfig.Click += new System.EventHandler(this.buttonImportSyncCfg_Click);
            // 
            // buttonRefresh
            // 
            this.buttonRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonRefresh.Enabled = false;
            this.buttonRefresh.Image = global::RevitValnevoPlugin.cpResources.arrow_circle_16x16;
            this.buttonRefresh.Location = new System.Drawing.Point(1005, 343);
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.Size = new System.Drawing.Size(26, 23);
            this.buttonRefresh.TabIndex = 23;
            this.toolTipSync.SetToolTip(this.buttonRefresh, "Restore last saved Synchronization config");
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // openFileDialogCfg
            // 
            this.openFileDialogCfg.AddExtension = false;
            this.openFileDialogCfg.DefaultExt = "desiteCfg.xml";
            this.openFileDialogCfg.Filter = "Sync config (*.desiteCfg.xml)|*.desiteCfg.xml";
            this.openFileDialogCfg.ReadOnlyChecked = true;
            this.openFileDialogCfg.SupportMultiDottedExtensions = true;
            this.openFileDialogCfg.Title = "Load sync configuration file";
            // 
            // panelOptions
            // 
            this.panelOptions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelOptions.Controls.Add(this.checkBoxCreateParameters);
            this.panelOptions.Controls.Add(this.checkBoxUpdateOnlyNewer);
            this.panelOptions.Location = new System.Drawing.Point(91, 345);
            this.panelOptions.Name = "panelOptions";
            this.panelOptions.Size = new System.Drawing.Size(876, 37);
            this.panelOptions.TabIndex = 28;
            // 
            // SyncDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(1042, 426);
            this.Controls.Add(this.buttonLoadConfig);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.labelDesiteDb);
            this.Controls.Add(this.textBoxFileNameDb);
            this.Controls.Add(this.buttonBrowseFileDb);
            this.Controls.Add(this.panelLeft);
            this.Controls.Add(this.labelHeader);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.panelOptions);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "SyncDialog";
            this.Text = "Synchronize Project Parameters";
            this.Shown += new System.EventHandler(this.SyncDialog_Shown);
            this.panelLeft.ResumeLayout(false);
            this.panelLeft.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDesite)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.panelOptions.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Panel panelLeft;
        public System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.PictureBox pictureBoxDesite;
        private System.Windows.Forms.Label labelHeader;
        private System.Windows.Forms.TextBox textBoxFileNameDb;
        private System.Windows.Forms.Button buttonBrowseFileDb;
        private System.Windows.Forms.Label labelDesiteDb;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ProgressBar progressBar1;
        public System.Windows.Forms.DataGridView dataGridView1;
        public System.Windows.Forms.OpenFileDialog openFileDialogDb;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.DataGridViewTextBoxColumn ori;
        private System.Windows.Forms.DataGridViewCheckBoxColumn sync;
        private System.Windows.Forms.DataGridViewTextBoxColumn parameterNameDesite;
        private System.Windows.Forms.DataGridViewTextBoxColumn typeDesite;
        private System.Windows.Forms.DataGridViewTextBoxColumn parameterNameRevit;
        private System.Windows.Forms.DataGridViewComboBoxColumn typeRevit;
        private System.Windows.Forms.DataGridViewTextBoxColumn lastSync;
        private System.Windows.Forms.ToolTip toolTipSync;
        public System.Windows.Forms.OpenFileDialog openFileDialogCfg;
        private System.Windows.Forms.Panel panelOptions;
        public System.Windows.Forms.CheckBox checkBoxCreateParameters;
        public System.Windows.Forms.CheckBox checkBoxUpdateOnlyNewer;
        private System.Windows.Forms.Button buttonLoadConfig;
    }
}
