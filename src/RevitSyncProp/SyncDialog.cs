/*
 * Dialog for picking a source file, mapping its parameters onto Revit parameter names and types in
 * a grid, and running the synchronization. State lives in a Synchronizer created along with the
 * dialog: loadFile fills its TypeRecordList, and updateDataGridView redraws the grid from that
 * list. On show, the dialog first reads a config file whose name is derived from the Revit
 * document path. Only if that read returns false and the text box already holds a file name is the
 * file loaded directly. OK runs the synchronization with the two option checkboxes, writes the
 * config on success, and closes.
 */
using System;
using System.Data.SQLite;
using System.Drawing;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using RevitValnevoPlugin;

namespace RevitSyncProp
{
    public partial class SyncDialog : Form
    {
        private UIApplication _uiApp;
        private Document _doc;
        private Synchronizer _synchronizer;
        public SyncDialog(ExternalCommandData commandData)
        {
            InitializeComponent();
            _uiApp = commandData.Application;
            _doc = _uiApp.ActiveUIDocument.Document;
            _synchronizer = new Synchronizer(_uiApp);
        }

        /// <summary>
        /// The options are reset on every call, including the replay from buttonRefresh_Click.
        /// </summary>
        private void SyncDialog_Shown(object sender, System.EventArgs e)
        {
            checkBoxUpdateOnlyNewer.Checked = false;
            checkBoxCreateParameters.Checked = true;

            string cfg_fn = Config.fnFromRevitFn(_doc.PathName);
            if (!Config.checkAndRead(cfg_fn, this, _synchronizer))                
                if(!string.IsNullOrEmpty(textBoxFileNameDb.Text))
                {
                    loadFile(textBoxFileNameDb.Text);
                    updateDataGridView();
                }
        }

        /// <summary>
        /// The text box and the refresh button change only when the synchronizer reports a
        /// successful load; on failure, the previous file name stays shown.
        /// </summary>
        public void loadFile(string filename)
        {
            if (_synchronizer.loadFile(filename))
            {
                buttonRefresh.Enabled = true;
                textBoxFileNameDb.Text = filename;
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch. Column 5 is the typeRevit combo, and its DataSource is
        /// set before any typeRevit value is assigned, so those values can match entries in
        /// RevitTypes.StringList. The row count before Add is stored in the hidden ori column,
        /// giving 0 for the first row and 1 for the second.
        /// </summary>
        public void updateDataGridView()
        {
            dataGridView1.Rows.Clear();

            (dataGridView1.Columns[5] as DataGridViewComboBoxColumn).DataSource = RevitTypes.StringList;
            foreach (TypeRecord tr in _synchronizer.TypeRecordList)
            {
                int idx = dataGridView1.Rows.Add(new object[]{
                    dataGridView1.Rows.Count, tr.synchronize, tr.nameDesite,
                    Utility.xsToText(tr.typeDesite), tr.nameRevit
                });

                dataGridView1.Rows[idx].Cells["typeRevit"].Value = tr.typeRevit.ToString();

                Font f = dataGridView1.Font;
                // DateTime.MinValue marks a record that has never been synchronized; such rows
                // show "n/a" in italics.
                if (tr.lastSyncDate == DateTime.MinValue)
                {
                    dataGridView1.Rows[idx].Cells["lastSync"].Value = "n/a";
                    dataGridView1.Rows[idx].Cells["lastSync"].Style.Font =
                        new System.Drawing.Font(f.Name, f.Size, System.Drawing.FontStyle.Italic);
                }
                else
                {
                    dataGridView1.Rows[idx].Cells["lastSync"].Value = tr.lastSyncDate;
                    dataGridView1.Rows[idx].Cells["lastSync"].Style.Font =
                        new System.Drawing.Font(f.Name, f.Size, System.Drawing.FontStyle.Regular);
                }
            }

            // OK stays disabled while no records are loaded.
            buttonOK.Enabled = dataGridView1.Rows.Count > 0;
        }

        private void buttonBrowseFileDb_Click(object sender, EventArgs e)
        {
            if (openFileDialogDb.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                loadFile(openFileDialogDb.FileName);
                updateDataGridView();
            }
        }

        private void buttonImportSyncCfg_Click(object sender, EventArgs e)
        {
            if (openFileDialogCfg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Config.checkAndRead(openFileDialogCfg.FileName, this, _synchronizer, true);
            }
        }

        /// <summary>
        /// Clears the synchronizer's state, then replays the Shown logic, which reloads the
        /// settings from the saved config file.
        /// </summary>
        private void buttonRefresh_Click(object sender, System.EventArgs e)
        {
            _synchronizer.clear();
            SyncDialog_Shown(this, null);
        }

        /// <summary>
        /// The buttons are disabled so that the file and config cannot be changed while synchronize
        /// reads the grid.
        /// </summary>
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            buttonOK.Enabled = false;
            buttonCancel.Enabled = false;
            buttonLoadConfig.Enabled = false;
            buttonRefresh.Enabled = false;
            buttonBrowseFileDb.Enabled = false;

            bool synchronized = _synchronizer.synchronize(dataGridView1, progressBar1,
                checkBoxUpdateOnlyNewer.Checked, checkBoxCreateParameters.Checked);
            if (synchronized)
            {
                // The config path comes from the document path, the same way SyncDialog_Shown
                // derives it, so the next opening restores these settings. A failed write is
                // ignored and the dialog still closes.
                string newCfgfn = Config.fnFromRevitFn(_doc.PathName);
                try
                {
                    Config.write(
                        newCfgfn, textBoxFileNameDb.Text, _synchronizer.TypeRecordDict,
                        checkBoxUpdateOnlyNewer.Checked, checkBoxCreateParameters.Checked);
                    openFileDialogCfg.FileName = newCfgfn;
                }
                catch { }  // fail: silently
            }
            
            buttonLoadConfig.Enabled = true;
            buttonRefresh.Enabled = true;
            buttonBrowseFileDb.Enabled = true;
            Close();
        }        

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Space sets the sync cell of every selected row to the opposite of the current row's
        /// value, so a mixed selection becomes uniform. For example, if the current row is checked,
        /// all selected rows become unchecked. Handled stays false, so the grid still receives the
        /// key.
        /// </summary>
        private void dataGridView1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space && dataGridView1.RowCount > 0)
            {
                bool value = !(bool)dataGridView1.CurrentRow.Cells["sync"].Value;

                foreach (DataGridViewRow row in dataGridView1.Rows)
                {
                    DataGridViewCheckBoxCell cell = row.Cells["sync"] as DataGridViewCheckBoxCell;
                    if (cell.Selected)
                        cell.Value = value;
                }
            }            
            e.Handled = false;
        }

        private void pictureBoxDesite_Click(object sender, System.EventArgs e)
        {
            Utility.showValnevoHomepage();
        }

        private void labelHeader_Click(object sender, EventArgs e)
        {

        }

        private void labelDesiteDb_Click(object sender, EventArgs e)
        {

        }
    }
}
