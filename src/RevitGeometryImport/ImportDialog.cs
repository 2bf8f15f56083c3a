/*
 * Lets the user choose a file and three options, then runs ImportCPIXML.importCpixmlFile on the
 * active Revit document, with a LogWriter recording the run. The dialog passes itself to the
 * importer, which can report back through the progress setters and read getCancelClicked. The
 * _importRunning and _cancelClicked flags link the OK and Cancel handlers. OK sets both before the
 * import and clears _importRunning after it. Cancel reads _importRunning to decide whether to
 * raise the flag or close the dialog.
 */
using System;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using RevitValnevoPlugin;

namespace RevitGeometryImport
{
    public partial class ImportDialog : Form
    {
        private UIApplication _uiApp;
        private Document _doc;
        private bool _importRunning = false;
        private bool _cancelClicked = false;

        public ImportDialog(ExternalCommandData commandData)
        {
            InitializeComponent();
            _uiApp = commandData.Application;
            _doc = _uiApp.ActiveUIDocument.Document;
        }

        public UIApplication getUiApp()
        {
            return _uiApp;
        }

        public bool getCancelClicked()
        {
            return _cancelClicked;
        }

        public void setProgressMessage(string message)
        {
            labelProgress.Text = message;
            // Refresh repaints the label at once. The import runs inside the OK click handler on
            // the UI thread, so without this call the new text would not appear until that handler
            // returns.
            labelProgress.Refresh();
        }

        public void setProgressMaximum(int maximum)
        {
            progressBar1.Maximum = maximum;
        }

        public void setProgressValue(int value)
        {
            // ProgressBar.Value throws outside Minimum..Maximum, so the value is clamped first:
            // with a range of 0..50, 60 gives 50 and -3 gives 0.
            progressBar1.Value = Math.Max(progressBar1.Minimum, Math.Min(value, progressBar1.Maximum));
        }

        private void enableInputs(bool enabled)
        {
            buttonOK.Enabled = enabled;
            buttonBrowseFile.Enabled = enabled;
            checkBoxImportMaterials.Enabled = enabled;
            checkBoxImportProperties.Enabled = enabled;
            checkBoxReplaceExisting.Enabled = enabled;
        }

        private void buttonBrowseFile_Click(object sender, EventArgs e)
        {
            if (openFileDialogCpixml.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBoxFileName.Text = openFileDialogCpixml.FileName;
                buttonOK.Enabled = true;
            }
        }

        /// <summary>
        /// Imports the chosen file with a log beside the model; the dialog closes afterwards,
        /// also after a cancel or an error. Cancel stays enabled while this runs.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            enableInputs(false);
            _cancelClicked = false;
            _importRunning = true;

            string fileName = textBoxFileName.Text;
            LogWriter logWriter = new LogWriter(_doc.PathName, fileName,
                _uiApp.Application.VersionName + "; " + _uiApp.Application.VersionBuild, "Geometry Import", true);
            try
            {
                ImportCPIXML.importCpixmlFile(fileName, _doc, checkBoxImportMaterials.Checked,
                    checkBoxImportProperties.Checked, checkBoxReplaceExisting.Checked, logWriter, this);
            }
            catch (Exception ex)
            {
                logWriter.WriteLine("ERROR: " + ex.ToString());
                MessageBox.Show("ERROR: " + ex.ToString(), "Import CPIXML");
            }
            finally
            {
                // Because the log is closed in finally, it is also closed after an error, once the
                // error message box has been dismissed.
                logWriter.close();
            }

            _importRunning = false;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // While an import runs, Cancel only raises the flag that the importer can read through
            // getCancelClicked. Otherwise it closes the dialog.
            if (_importRunning)
                _cancelClicked = true;
            else
                Close();
        }

        private void pictureBoxDesite_Click(object sender, EventArgs e)
        {
            Utility.showValnevoHomepage();
        }
    }
}
