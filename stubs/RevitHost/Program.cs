// Stand-in for Revit, the host program (Revit is not to be had here). It opens a model file in the
// Revit API stand-in's XML form and loads the add-in named by a Revit add-in manifest, as Revit does:
//   RevitHost.exe <manifest.addin> <model.xml>                 launch: OnStartup, print the ribbon, OnShutdown
//   RevitHost.exe <manifest.addin> <model.xml> <Command.Class>  run the command a push button names, then save the model
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: RevitHost.exe <manifest.addin> <model.xml> [<command class>]");
                return 2;
            }
            var manifest = new XmlDocument();
            manifest.Load(args[0]);
            XmlNode addIn = manifest.SelectSingleNode("/RevitAddIns/AddIn");
            string assemblyPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), addIn["Assembly"].InnerText);
            // As Revit does, an assembly the add-in asks for is taken from the add-in's folder by name,
            // whatever version was asked for (e.g. the resource reader named in its .resources).
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                string dll = Path.Combine(Path.GetDirectoryName(assemblyPath), new AssemblyName(e.Name).Name + ".dll");
                return File.Exists(dll) ? Assembly.LoadFrom(dll) : null;
            };
            Assembly assembly = Assembly.LoadFrom(assemblyPath);

            var app = new Autodesk.Revit.ApplicationServices.Application();
            Document doc = app.OpenDocumentFile(Path.GetFullPath(args[1]));
            Console.WriteLine("Model: " + doc.PathName + " (" + new FilteredElementCollector(doc).ToElements().Count + " elements)");

            if (args.Length == 2)
            {
                var uiApp = new UIControlledApplication(app);
                var application = (IExternalApplication)assembly.CreateInstance(addIn["FullClassName"].InnerText);
                Console.WriteLine("OnStartup: " + application.OnStartup(uiApp));
                printRibbon(uiApp);
                Console.WriteLine("OnShutdown: " + application.OnShutdown(uiApp));
                return 0;
            }

            var command = (IExternalCommand)assembly.CreateInstance(args[2]);
            if (command == null)
            {
                Console.Error.WriteLine("No command class " + args[2] + " in " + assemblyPath);
                return 2;
            }
            var uiApplication = new UIApplication(app) { ActiveUIDocument = new UIDocument(doc) };
            string message = "";
            Result result = command.Execute(new ExternalCommandData(uiApplication), ref message, new ElementSet());
            Console.WriteLine("Result: " + result + (message.Length > 0 ? " (" + message + ")" : ""));
            doc.Save();
            Console.WriteLine("Saved: " + doc.PathName);
            printDirectShapes(doc);
            return result == Result.Failed ? 1 : 0;
        }

        static void printRibbon(UIControlledApplication uiApp)
        {
            foreach (RibbonPanel panel in uiApp.GetRibbonPanels())
            {
                Console.WriteLine("Panel '" + panel.Name + "'");
                foreach (RibbonItem item in panel.GetItems())
                {
                    Console.WriteLine("  " + item.Name + ": " + item.ItemText + " - " + item.ToolTip);
                    var pulldown = item as PulldownButton;
                    if (pulldown == null) continue;
                    foreach (PushButton b in pulldown.GetItems().Cast<PushButton>())
                        Console.WriteLine("    " + b.Name + ": " + b.ItemText + " -> " + b.ClassName + " in " + b.AssemblyName);
                }
            }
        }

        static void printDirectShapes(Document doc)
        {
            foreach (DirectShape ds in new FilteredElementCollector(doc).OfClass(typeof(DirectShape)).Cast<DirectShape>())
            {
                int faces = ds.get_Geometry(new Options()).OfType<Solid>().Sum(s => s.Faces.Count);
                Console.WriteLine("  DirectShape " + ds.Id + " '" + ds.Name + "' cpID " + ds.ApplicationDataId + ", " + faces + " faces"
                    + ", materials " + string.Join(",", ds.GetMaterialIds(false)));
            }
        }
    }
}
