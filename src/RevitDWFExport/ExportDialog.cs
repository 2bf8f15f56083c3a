/*
 * Collects an output path and two options, exports the active Revit document to DWF or DWFx, then
 * writes a .pxml property file beside it. The OK handler runs the whole export on the UI thread
 * and passes this form to ExportPXML, which can report progress through setProgressMessage and
 * setProgressValue and read getCancelClicked. _exportRunning decides whether Cancel sets the
 * cancel flag or closes the form.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using RevitValnevoPlugin;

namespace RevitDWFExport
{
    public partial class ExportDialog : Form
    {
        private UIApplication _uiApp;
        private Document _doc;
        /// <summary>
        /// True only while buttonOK_Click is exporting.
        /// </summary>
        private bool _exportRunning = false;
        private bool _cancelClicked = false;

        public ExportDialog(ExternalCommandData commandData)
        {
            InitializeComponent();
            _uiApp = commandData.Application;
            _doc = _uiApp.ActiveUIDocument.Document;
        }

        public bool getCancelClicked()
        {
            return _cancelClicked;
        }

        public void setProgressMessage(string message)
        {
            labelProgress.Text = message;
            // Refresh repaints at once, because the running export keeps the message loop from
            // painting.
            labelProgress.Refresh();
        }

        public void setProgressValue(int value)
        {
            // Clamps to the bar's range so an out-of-range value cannot throw; with the default
            // range 0 to 100, 130 becomes 100 and -5 becomes 0.
            progressBar1.Value = Math.Max(progressBar1.Minimum, Math.Min(value, progressBar1.Maximum));
        }

        private void enableInputs(bool enabled)
        {
            buttonOK.Enabled = enabled;
            buttonBrowseFile.Enabled = enabled;
            checkBoxExportRooms.Enabled = enabled;
            checkBoxExportTextures.Enabled = enabled;
        }

        private void buttonBrowseFile_Click(object sender, EventArgs e)
        {
            if (saveFileDialogDwf.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                textBoxFileName.Text = saveFileDialogDwf.FileName;
                // OK starts disabled in the designer and is enabled only once a path has been
                // chosen.
                buttonOK.Enabled = true;
            }
        }

        /// <summary>
        /// Exports the active view to the chosen DWF/x file, then the property file beside it.
        /// Cancel stays enabled while this runs; ExportPXML polls it.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            enableInputs(false);
            _cancelClicked = false;
            _exportRunning = true;
            bool done = false;

            try
            {
                string fileName = textBoxFileName.Text;
                string folder = Path.GetDirectoryName(fileName);
                string name = Path.GetFileNameWithoutExtension(fileName);

                setProgressValue(0);
                setProgressMessage("Exporting " + Path.GetFileName(fileName) + " ... ");
                // Only a ".dwf" extension (any case) selects DWF; every other extension, including
                // ".dwfx", selects DWFx.
                if (Path.GetExtension(fileName).Equals(".dwf", StringComparison.OrdinalIgnoreCase))
                    ExportDWF.exportDwfFile(folder, name, _doc, checkBoxExportRooms.Checked, checkBoxExportTextures.Checked);
                else
                    ExportDWF.exportDwfxFile(folder, name, _doc, checkBoxExportRooms.Checked, checkBoxExportTextures.Checked);

                // For example, C:\out\model.dwfx gives C:\out\model.pxml.
                string pxmlFile = Path.ChangeExtension(fileName, ".pxml");
                done = ExportPXML.exportPxmlFile(_uiApp, _doc, pxmlFile,
                    new FilteredElementCollector(_doc).WhereElementIsNotElementType(), this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Export DWF/x");
            }

            // The form closes only when the property export returns true; after an exception or a
            // false result, the inputs are re-enabled for another try.
            _exportRunning = false;
            if (done)
                Close();
            else
                enableInputs(true);
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            if (_exportRunning)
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
