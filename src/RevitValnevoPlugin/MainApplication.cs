/*
 * Registers a Revit add-in that, at startup, builds one ribbon panel holding a single pulldown
 * button with three push buttons. Each push button points at a command class name that Revit
 * resolves inside this assembly's own file. Button icons are PNG resources embedded in the
 * assembly and decoded into WPF image sources. OnStartup creates the panel and fills it, and any
 * exception from either step is shown to the user and turns startup into Result.Failed. OnShutdown
 * does no work.
 */
using System;

using System.Linq;

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Exceptions;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Reflection;

using System.IO;
using System.Windows.Forms;

namespace RevitValnevoPlugin
{
    // IExternalApplication - Create a ribbon panel with one pulldown button group:

    [TransactionAttribute(TransactionMode.Manual)]
    public class MainApplication : IExternalApplication
    {
        /// <summary>
        /// Every PushButtonData below receives this path, so Revit loads each button's command
        /// class from this DLL.
        /// </summary>
        static string ExecutingAssemblyPath = Assembly.GetExecutingAssembly().Location;
        static String tmpPath =
          Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                // An exception thrown while creating the panel or adding its buttons is handled by
                // the catch below, not passed on to Revit.
                RibbonPanel panel = application.CreateRibbonPanel("  valnevo  ");

                AddPulldownButtonGroup(panel);

                return Result.Succeeded;
            }
            catch (Exception e)
            {
                // The error is shown to the user, and Failed then tells Revit that this
                // application did not start.
                MessageBox.Show(e.Message, "Init App", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return Result.Failed;
            }
        }

        private void AddPulldownButtonGroup(RibbonPanel panel)
        {
            // The first argument is the internal item name, and the second is the label shown on
            // the ribbon.
            PulldownButtonData group = new PulldownButtonData("valnevoGroup", "DESITE");
            group.ToolTip = "Offers export, import and synchronization tools for"
                + " integration with valnevo's DESITE line of BIM applications";
            // The `as` cast yields null if the item is not a PulldownButton, and the next line
            // relies on it being non-null.
            PulldownButton pulldown = panel.AddItem(group) as PulldownButton;
            pulldown.LargeImage = BmpImageSource("RevitValnevoPlugin.Resources.ICON-32x32.png");

            // The last argument must be the full name of a command class in the assembly at
            // ExecutingAssemblyPath.
            PushButtonData pushButtonData1 = new PushButtonData(
                "valnevoDWFExport",
                "Export extended DWF/x",
                ExecutingAssemblyPath,
                "RevitDWFExport.Main");
            // Buttons appear in the dropdown in the order they are added here.
            PushButton pushButton1 = pulldown.AddPushButton(pushButtonData1);

            pushButton1.ToolTip = "Exports the Revit Project to a DWF/x file and a property file";
            pushButton1.LargeImage = BmpImageSource("RevitValnevoPlugin.Resources.inbox_out_32x32.png");

            PushButtonData pushButtonData2 = new PushButtonData(
                "valnevoGeometryImport",
                "Import DESITE CPIXML",
                ExecutingAssemblyPath,
                "RevitGeometryImport.Main");
            PushButton pushButton2 = pulldown.AddPushButton(pushButtonData2);

            pushButton2.ToolTip = "Imports Geometry, Materials and Properties from a CPIXML file written by DESITE MD";
            pushButton2.LargeImage = BmpImageSource("RevitValnevoPlugin.Resources.inbox_into_blue_32x32.png");

            PushButtonData pushButtonData3 = new PushButtonData(
                "valnevoSyncProp",
                "Synchronize Parameters",
                ExecutingAssemblyPath,
                "RevitSyncProp.Main");
            PushButton pushButton3 = pulldown.AddPushButton(pushButtonData3);

            pushButton3.ToolTip = "Imports parameters from a DESITE MD database or XML file";
            pushButton3.LargeImage = BmpImageSource("RevitValnevoPlugin.Resources.documents_exchange_32x32.png");
        }

        /// <summary>
        /// The name must match the manifest resource name exactly, with dot-separated namespace and
        /// folder parts. An unknown name makes GetManifestResourceStream return null, the decoder
        /// then throws, and during startup that lands in the catch in OnStartup. Only the first
        /// frame is returned, which holds the whole image for a single-image PNG.
        /// </summary>
        private ImageSource BmpImageSource(string embeddedPath)
        {
            Stream stream = this.GetType().Assembly.GetManifestResourceStream(embeddedPath);
            var decoder = new PngBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            return decoder.Frames[0];
        }
    }
}
