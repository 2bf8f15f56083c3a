using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RevitValnevoPlugin.Tests
{
    /// <summary>A model file in the stand-in's XML form, opened as the host opens it, in a folder of its own.</summary>
    public class TestModel
    {
        public readonly string Dir;
        public readonly Document Doc;
        public readonly ExternalCommandData CommandData;

        public TestModel(string elementsXml)
        {
            Dir = Path.Combine(Path.GetTempPath(), "rvp-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            string path = Path.Combine(Dir, "model.xml");
            File.WriteAllText(path, "<model activeView=\"11\"><workset id=\"1\" name=\"Walls\"/>" + elementsXml + "</model>");
            var app = new Autodesk.Revit.ApplicationServices.Application();
            Doc = app.OpenDocumentFile(path);
            CommandData = new ExternalCommandData(new UIApplication(app) { ActiveUIDocument = new UIDocument(Doc) });
        }

        public string WriteFile(string name, string content)
        {
            string path = Path.Combine(Dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        public Element Get(int id) { return Doc.GetElement(new ElementId(id)); }

        public string Value(int id, string parameter)
        {
            Parameter p = Get(id).LookupParameter(parameter);
            if (p == null) return null;
            switch (p.StorageType)
            {
                case StorageType.Double: return p.AsDouble().ToString(System.Globalization.CultureInfo.InvariantCulture);
                case StorageType.Integer: return p.AsInteger().ToString();
                case StorageType.ElementId: return p.AsElementId().ToString();
                default: return p.AsString();
            }
        }

        public static string UniqueId(int id) { return "0f3c6a52-8d1e-4b7a-9c2f-5e6d7a8b9c0d-" + id.ToString("x8"); }

        public static string Element(int id, string cls, string attrs, string pars = "")
        {
            return "<element id=\"" + id + "\" class=\"" + cls + "\" uniqueId=\"" + UniqueId(id) + "\" " + attrs + ">" + pars + "</element>";
        }

        public static string Param(string name, string type, string value, string attrs = "")
        {
            return "<param name=\"" + name + "\" type=\"" + type + "\" " + attrs + (value == null ? " unset=\"true\"/>" : ">" + value + "</param>");
        }
    }

    /// <summary>Drives Windows Forms dialogs the way a user would, while they are shown modally.</summary>
    public static class Ui
    {
        public static T Control<T>(object form, string name) where T : class
        {
            return form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(form) as T;
        }

        /// <summary>Once a form other than those open now is shown, runs drive on it (on the UI thread).</summary>
        public static void WhenShown(Action<Form> drive)
        {
            var before = Application.OpenForms.Cast<Form>().ToList();
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Visible && !before.Contains(x));
                if (f == null) return;
                timer.Stop();
                timer.Dispose();
                drive(f);
            };
            timer.Start();
        }

        /// <summary>Runs the command as its push button does; drive works the dialog it shows.</summary>
        public static Result RunCommand(IExternalCommand command, TestModel model, Action<Form> drive)
        {
            WhenShown(drive);
            string message = "";
            return command.Execute(model.CommandData, ref message, new ElementSet());
        }

        /// <summary>Answers the next message box with OK and gives its text.</summary>
        public static Func<string> AnswerMessageBox()
        {
            string text = null;
            WhenShown(f =>
            {
                // Mono's message box draws its text itself and keeps it in a private field.
                text = f.Text + "\n" + string.Join("\n", f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(x => x.FieldType == typeof(string)).Select(x => x.GetValue(f) as string));
                f.Close();
            });
            return () => text;
        }

        public static string CaptureConsole(Action run)
        {
            TextWriter old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try { run(); }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }
    }
}
