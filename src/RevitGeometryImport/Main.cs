using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Reflection;
using System.Windows.Forms;

namespace RevitGeometryImport
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class Main : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        { 
            // The dialog receives the command data and runs the import; this command just shows
            // it.
            ImportDialog ui = new ImportDialog(commandData);

            // Get the version of the plugin from the dll
            var shortVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // Strip trailing 0
            var revisionNumber = shortVersion.Substring(shortVersion.LastIndexOf('.') + 1);
            var cleanedUpVersion = revisionNumber == "0" ? shortVersion.Remove(shortVersion.LastIndexOf('.')) : shortVersion;
            // Set plugin version to dialog
            ui.labelVersion.Text = cleanedUpVersion;
            // Show Dialog
            ui.ShowDialog();
            ui.Dispose();
            // Reports success however the dialog was closed.
            return Result.Succeeded;
        }

    }
}
