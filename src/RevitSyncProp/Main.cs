using System;
using System.Collections.Generic;
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.Creation;
using Autodesk.Revit.UI;

namespace RevitSyncProp
{
	[Transaction(TransactionMode.Manual)]
	[Regeneration(RegenerationOption.Manual)]
	public class Main : Autodesk.Revit.UI.IExternalCommand
	{
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{

			SyncDialog sync = new SyncDialog(commandData);
            // we could also just use a text and not a label and ask it because it isn't writeable, the label always works better
            string ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            string subver = ver.Substring(ver.LastIndexOf('.') + 1);
            string plugver = (subver == "0") ? ver.Remove(ver.LastIndexOf('.')) : ver;
            sync.labelVersion.Text = plugver;

            // Modal; all work happens inside the dialog, and the command always reports success.
            sync.ShowDialog();
            sync.Dispose();

			return Result.Succeeded;
		}
	}

}
