namespace RevitDWFExport
{
    partial class ExportDialog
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportDialog));
            this.panelLeft = new System.Windows.Forms.Panel();
            this.labelVersion = new System.Windows.Forms.Label();
            this.pictureBoxDesite = new System.Windows.Forms.PictureBox();
            this.labelHeader = new System.Windows.Forms.Label();
            this.saveFileDialogDwf = new System.Windows.Forms.SaveFileDialog();
            this.textBoxFileName = new System.Windows.Forms.TextBox();
            this.buttonBrowseFile = new System.Windows.Forms.Button();
            this.labelFileName = new System.Windows.Forms.Label();
            this.checkBoxExportRooms = new System.Windows.Forms.CheckBox();
            this.checkBoxExportTextures = new System.Windows.Forms.CheckBox();
            this.labelProgress = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.toolTipExport = new System.Windows.Forms.ToolTip(this.components);
            this.panelLeft.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDesite)).BeginInit();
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
            this.panelLeft.Size = new System.Drawing.Size(70, 202);
            this.panelLeft.TabIndex = 12;
            // 
            // labelVersion
            // 
            this.labelVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelVersion.AutoSize = true;
            this.labelVersion.ForeColor = System.Drawing.SystemColors.AppWorkspace;
            this.labelVersion.Location = new System.Drawing.Point(0, 184);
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
            this.toolTipExport.SetToolTip(this.pictureBoxDesite, "Visit valnevo homepage");
            this.pictureBoxDesite.Click += new System.EventHandler(this.pictureBoxDesite_Click);
            // 
            // labelHeader
            // 
            this.labelHeader.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelHeader.BackColor = System.Drawing.Color.FromArgb(161, 192, 87);
            this.labelHeader.Font = new System.Drawing.Font("Segoe UI Light", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(1)), true);
            this.labelHeader.ForeColor = System.Drawing.Color.White;
            this.labelHeader.Location = new System.Drawing.Point(90, 13);
            this.labelHeader.Margin = new System.Windows.Forms.Padding(6, 3, 3, 3);
            this.labelHeader.MaximumSize = new System.Drawing.Size(2000, 30);
            this.labelHeader.MinimumSize = new System.Drawing.Size(450, 30);
            this.labelHeader.Name = "labelHeader";
            this.labelHeader.Size = new System.Drawing.Size(458, 30);
            this.labelHeader.TabIndex = 11;
            this.labelHeader.Text = "DESITE MD - Export extended DWF/x";
            this.labelHeader.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // saveFileDialogDwf
            // 
            this.saveFileDialogDwf.DefaultExt = "dwfx";
            this.saveFileDialogDwf.Filter = "DWFx File (*.dwfx)|*.dwfx|DWF File (*.dwf)|*.dwf";
            this.saveFileDialogDwf.Title = "Export extended DWF/x File";
            // 
            // textBoxFileName
            // 
            this.textBoxFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxFileName.BackColor = System.Drawing.SystemColors.Window;
            this.textBoxFileName.Location = new System.Drawing.Point(160, 55);
            this.textBoxFileName.Margin = new System.Windows.Forms.Padding(0);
            this.textBoxFileName.MinimumSize = new System.Drawing.Size(4, 21);
            this.textBoxFileName.Name = "textBoxFileName";
            this.textBoxFileName.ReadOnly = true;
            this.textBoxFileName.Size = new System.Drawing.Size(360, 20);
            this.textBoxFileName.TabIndex = 1;
            this.toolTipExport.SetToolTip(this.textBoxFileName, "Path and file name of the DWF/x file to export; the property file (.pxml) is written beside it");
            // 
            // buttonBrowseFile
            // 
            this.buttonBrowseFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBrowseFile.Location = new System.Drawing.Point(523, 53);
            this.buttonBrowseFile.Name = "buttonBrowseFile";
            this.buttonBrowseFile.Size = new System.Drawing.Size(25, 24);
            this.buttonBrowseFile.TabIndex = 2;
            this.buttonBrowseFile.Text = "...";
            this.toolTipExport.SetToolTip(this.buttonBrowseFile, "Browse for the DWF/x file to export");
            this.buttonBrowseFile.UseVisualStyleBackColor = true;
            this.buttonBrowseFile.Click += new System.EventHandler(this.buttonBrowseFile_Click);
            // 
            // labelFileName
            // 
            this.labelFileName.AutoSize = true;
            this.labelFileName.Location = new System.Drawing.Point(87, 59);
            this.labelFileName.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
            this.labelFileName.Name = "labelFileName";
            this.labelFileName.Size = new System.Drawing.Size(61, 13);
            this.labelFileName.TabIndex = 16;
            this.labelFileName.Text = "DWF/x File:";
            // 
            // checkBoxExportRooms
            // 
            this.checkBoxExportRooms.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxExportRooms.Location = new System.Drawing.Point(90, 90);
            this.checkBoxExportRooms.Name = "checkBoxExportRooms";
            this.checkBoxExportRooms.Size = new System.Drawing.Size(458, 17);
            this.checkBoxExportRooms.TabIndex = 3;
            this.checkBoxExportRooms.Text = "Export Rooms and Areas";
            this.checkBoxExportRooms.UseVisualStyleBackColor = true;
            // 
            // checkBoxExportTextures
            // 
            this.checkBoxExportTextures.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxExportTextures.Location = new System.Drawing.Point(90, 113);
            this.checkBoxExportTextures.Name = "checkBoxExportTextures";
            this.checkBoxExportTextures.Size = new System.Drawing.Size(458, 17);
            this.checkBoxExportTextures.TabIndex = 4;
            this.checkBoxExportTextures.Text = "Export Textures";
            this.checkBoxExportTextures.UseVisualStyleBackColor = true;
            // 
            // labelProgress
            // 
            this.labelProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelProgress.Location = new System.Drawing.Point(87, 170);
            this.labelProgress.Margin = new System.Windows.Forms.Padding(6, 0, 3, 0);
            this.labelProgress.Name = "labelProgress";
            this.labelProgress.Size = new System.Drawing.Size(461, 13);
            this.labelProgress.TabIndex = 20;
            // 
            // progressBar1
            // 
            this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar1.Location = new System.Drawing.Point(90, 191);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(296, 21);
            this.progressBar1.Step = 1;
            this.progressBar1.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 21;
            // 
            // buttonOK
            // 
            this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(392, 190);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.Location = new System.Drawing.Point(473, 190);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // ExportDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(560, 226);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.labelProgress);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.checkBoxExportTextures);
            this.Controls.Add(this.checkBoxExportRooms);
            this.Controls.Add(this.labelFileName);
            this.Controls.Add(this.textBoxFileName);
            this.Controls.Add(this.buttonBrowseFile);
            this.Controls.Add(this.panelLeft);
            this.Controls.Add(this.labelHeader);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "ExportDialog";
            this.Text = "Export extended DWF/x";
            this.panelLeft.ResumeLayout(false);
            this.panelLeft.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxDesite)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Panel panelLeft;
        public System.Windows.Forms.Label labelVersion;
        private System.Windows.Forms.PictureBox pictureBoxDesite;
        private System.Windows.Forms.Label labelHeader;
        private System.Windows.Forms.SaveFileDialog saveFileDialogDwf;
        private System.Windows.Forms.TextBox textBoxFileName;
        private System.Windows.Forms.Button buttonBrowseFile;
        private System.Windows.Forms.Label labelFileName;
        private System.Windows.Forms.CheckBox checkBoxExportRooms;
        private System.Windows.Forms.CheckBox checkBoxExportTextures;
        private System.Windows.Forms.Label labelProgress;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ToolTip toolTipExport;
    }
}
