// Stand-in for the Revit API (Revit is not to be had here): the application, the UI entry points, the
// ribbon (which keeps what it is given) and TaskDialog, which writes to standard output instead of
// showing a window and answers Close, so that no run blocks on it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        Dictionary<string, DefinitionFile> _sharedFiles = new Dictionary<string, DefinitionFile>();
        public Application() { Create = new Creation.Application(); }
        /// <summary>
        /// Fixed strings in this stub; Revit reports the name and build of the running release.
        /// </summary>
        public string VersionName { get { return "Revit API stand-in 2020"; } }
        public string VersionBuild { get { return "20200101_0000(x64)"; } }
        public Creation.Application Create { get; private set; }
        public string SharedParametersFilename { get; set; } = "";

        /// <summary>The shared parameter file set in SharedParametersFilename, or null when there is none.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)) return null;
            if (!_sharedFiles.ContainsKey(SharedParametersFilename))
                _sharedFiles[SharedParametersFilename] = new DefinitionFile(SharedParametersFilename);
            return _sharedFiles[SharedParametersFilename];
        }

        /// <summary>Opens a model file in this stand-in's XML form.</summary>
        public Document OpenDocumentFile(string fileName) { return ModelFile.Load(fileName); }
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; private set; }
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application) { Application = application; }
        public ApplicationServices.Application Application { get; private set; }
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; private set; }
    }

    public class UIControlledApplication
    {
        List<RibbonPanel> _panels = new List<RibbonPanel>();
        public UIControlledApplication(ApplicationServices.Application application) { ControlledApplication = application; }
        public ApplicationServices.Application ControlledApplication { get; private set; }

        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            if (_panels.Any(p => p.Name == panelName)) throw new Exceptions.ArgumentException("A panel named '" + panelName + "' already exists.");
            var panel = new RibbonPanel(panelName);
            _panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels() { return _panels.ToList(); }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; private set; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name) { Text = text; }
    }

    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text) { }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public abstract class RibbonItem
    {
        internal RibbonItem(RibbonItemData data) { Name = data.Name; ItemText = data.Text; ToolTip = data.ToolTip; }
        public string Name { get; private set; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
    }

    public abstract class RibbonButton : RibbonItem
    {
        internal RibbonButton(RibbonItemData data) : base(data) { }
        // Kept as object so that the class loads where WPF is missing (Mono).
        object _largeImage;
        public System.Windows.Media.ImageSource LargeImage { get { return (System.Windows.Media.ImageSource)_largeImage; } set { _largeImage = value; } }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data) { AssemblyName = data.AssemblyName; ClassName = data.ClassName; }
        public string AssemblyName { get; private set; }
        public string ClassName { get; private set; }
    }

    public class PulldownButton : RibbonButton
    {
        List<PushButton> _items = new List<PushButton>();
        internal PulldownButton(PulldownButtonData data) : base(data) { }
        public PushButton AddPushButton(PushButtonData data) { var b = new PushButton(data); _items.Add(b); return b; }
        public IList<RibbonItem> GetItems() { return _items.Cast<RibbonItem>().ToList(); }
    }

    public class RibbonPanel
    {
        List<RibbonItem> _items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; private set; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            RibbonItem item;
            // Only pulldown and push button data are accepted here. Revit's AddItem also takes
            // other item data, such as split buttons, which throw in this stub.
            if (itemData is PulldownButtonData) item = new PulldownButton((PulldownButtonData)itemData);
            else if (itemData is PushButtonData) item = new PushButton((PushButtonData)itemData);
            else throw new Exceptions.ArgumentException("Unsupported ribbon item.");
            _items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems() { return _items.ToList(); }
    }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8, CommandLink1 = 1001, CommandLink2 = 1002 }
    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }
    [Flags] public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public class TaskDialog
    {
        List<string> _links = new List<string>();
        public TaskDialog(string title) { Title = title; TitleAutoPrefix = true; }
        public string Title { get; set; }
        public bool TitleAutoPrefix { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supportingText)
        {
            _links.Add("[" + id + "] " + mainContent + ": " + supportingText);
        }

        public TaskDialogResult Show()
        {
            // The title is printed as set. Revit puts the add-in's name in front of it when
            // TitleAutoPrefix is true; this stub ignores that flag.
            Console.WriteLine("=== TaskDialog: " + Title + " ===");
            if (!string.IsNullOrEmpty(MainInstruction)) Console.WriteLine(MainInstruction);
            if (!string.IsNullOrEmpty(MainContent)) Console.WriteLine(MainContent);
            foreach (string l in _links) Console.WriteLine(l);
            Console.WriteLine("=== [" + CommonButtons + "] -> Close ===");
            // Close is answered even when CommonButtons lacks it and whatever command links were
            // added; Revit returns the button or link the user picked.
            return TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
        }
    }
}
