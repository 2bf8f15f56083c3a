using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitGeometryImport;
using Xunit;

namespace RevitValnevoPlugin.Tests
{
    public class ImportTests
    {
        // A CPIXML file whose IDMapping maps k 1..20 to the cpIDs CP-1..CP-20.
        static string Cpixml(string body)
        {
            // Keys 1 to 20 all resolve, so any object or material ID up to 20 gets the cpID "CP-"
            // plus that key.
            return "<cpixml><IDMapping>" + string.Concat(Enumerable.Range(1, 20).Select(i => "<ID k=\"" + i + "\" v=\"CP-" + i + "\"/>"))
                + "</IDMapping>" + body + "</cpixml>";
        }

        static string Mat(int id, string name, string r = "200", string shin = "0.25", string trans = "0.5")
        {
            return "<material ID=\"" + id + "\" name=\"" + name + "\"><diff r=\"" + r + "\" g=\"180\" b=\"160\"/><shin v=\"" + shin + "\"/><trans v=\"" + trans + "\"/></material>";
        }

        static string Obj(int id, string name, int mat = 10) { return "<object3D ID=\"" + id + "\" matID=\"" + mat + "\" name=\"" + name + "\"/>"; }

        static string Prop(int id, string name, string type, string value)
        {
            return "<property refID=\"" + id + "\" name=\"" + name + "\" datatype=\"" + type + "\">" + value + "</property>";
        }

        static string T(params int[] p)
        {
            string s = "";
            // Values are taken in triples; a count that is not a multiple of three throws
            // IndexOutOfRangeException.
            for (int i = 0; i < p.Length; i += 3) s += "<t p1=\"" + p[i] + "\" p2=\"" + p[i + 1] + "\" p3=\"" + p[i + 2] + "\"/>";
            return s;
        }

        /// <summary>A data3D of the points (x y z triples, metres) followed by children (triangles, solids, faces).</summary>
        static string Data(int refId, string points, string children)
        {
            string[] v = points.Split(' ');
            string s = "";
            // The point string must hold whole x y z triples. Point indices in T count from 0 in
            // this order.
            for (int i = 0; i < v.Length; i += 3) s += "<p x=\"" + v[i] + "\" y=\"" + v[i + 1] + "\" z=\"" + v[i + 2] + "\"/>";
            return "<data3D refID=\"" + refId + "\">" + s + children + "</data3D>";
        }

        const string Triangle = "0 0 0 1 0 0 0 1 0";
        const string Tetra = "0 0 0 1 0 0 0 1 0 0 0 1";
        /// <summary>
        /// Four triangles over the four Tetra points form a closed tetrahedron. Each &lt;t/&gt; has
        /// the same length because every index is one digit.
        /// </summary>
        static readonly string TetraFaces = T(0, 2, 1, 0, 1, 3, 1, 2, 3, 0, 3, 2);

        /// <summary>Runs the import as the dialog's OK button does, with a dialog that is not shown; gives the console output.</summary>
        static string Import(TestModel m, string cpixml, bool materials = true, bool properties = true, bool replace = false)
        {
            string file = m.WriteFile("import.cpixml", cpixml);
            var log = new LogWriter(m.Doc.PathName, file, "test", "Geometry Import", true);
            // The log is closed even when the import throws, which the failed-import test relies
            // on.
            try { return Ui.CaptureConsole(() => ImportCPIXML.importCpixmlFile(file, m.Doc, materials, properties, replace, log, new ImportDialog(m.CommandData))); }
            finally { log.close(); }
        }

        static List<DirectShape> Shapes(TestModel m)
        {
            return new FilteredElementCollector(m.Doc).OfClass(typeof(DirectShape)).Cast<DirectShape>().ToList();
        }

        static DirectShape Shape(TestModel m, string cpId) { return Shapes(m).Single(s => s.ApplicationDataId == cpId); }

        static List<Face> Faces(Element e) { return e.get_Geometry(new Options()).OfType<Solid>().SelectMany(s => s.Faces).ToList(); }

        static List<Material> Materials(TestModel m) { return new FilteredElementCollector(m.Doc).OfClass(typeof(Material)).Cast<Material>().ToList(); }

        /// <summary>
        /// Doubles are formatted with the invariant culture, so 12.5 compares as "12.5" on any
        /// machine.
        /// </summary>
        static string Value(Element e, string name) { Parameter p = e.LookupParameter(name); return p == null ? null : p.StorageType == StorageType.Double ? p.AsDouble().ToString(System.Globalization.CultureInfo.InvariantCulture) : p.AsString(); }

        [Fact]
        public void ImportButtonCreatesShapesMaterialsAndParametersWithALogBesideTheModel()
        {
            var model = new TestModel("");
            string file = model.WriteFile("import.cpixml", Cpixml(Mat(10, "Concrete") + Mat(11, "Glass", "90", "1", "0")
                + Obj(1, "Wall 1") + Obj(2, "Column", 11) + Data(1, Triangle, T(0, 1, 2)) + Data(2, Tetra, TetraFaces)
                + Prop(1, "FireRating", "xs:string", "F90") + Prop(2, "Weight", "xs:double", "12.5")));
            Result result = Result.Failed;
            string output = Ui.CaptureConsole(() => result = Ui.RunCommand(new RevitGeometryImport.Main(), model, f =>
            {
                // As the browse button does once a file is chosen.
                Ui.Control<TextBox>(f, "textBoxFileName").Text = file;
                Ui.Control<Button>(f, "buttonOK").Enabled = true;
                Ui.Control<Button>(f, "buttonOK").PerformClick();
            }));

            Assert.Equal(Result.Succeeded, result);
            Assert.Equal(2, Shapes(model).Count);
            DirectShape wall = Shape(model, "CP-1"), column = Shape(model, "CP-2");
            Assert.Equal("Wall 1", wall.Name);
            Assert.Equal("Column", column.Name);
            Assert.All(Shapes(model), s => Assert.Equal("Generic Models", s.Category.Name));
            Assert.Single(Faces(wall));
            Assert.Equal(4, Faces(column).Count);
            // Metres in the file, feet in the model.
            var vertices = (List<XYZ>)typeof(Face).GetField("Vertices", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Faces(wall)[0]);
            // The file point (1 0 0) in metres becomes 3.28084 feet.
            Assert.Contains(vertices, p => p.IsAlmostEqualTo(new XYZ(3.28084, 0, 0)));

            Material concrete = Materials(model).Single(x => x.Name == "Concrete"), glass = Materials(model).Single(x => x.Name == "Glass");
            Assert.Equal(new byte[] { 200, 180, 160 }, new[] { concrete.Color.Red, concrete.Color.Green, concrete.Color.Blue });
            // Shininess 0.25 is scaled by 128, giving 32.
            Assert.Equal(32, concrete.Shininess);
            // Transparency 0.5 is scaled by 100, giving 50.
            Assert.Equal(50, concrete.Transparency);
            // For glass, shin 1 gives 128 and trans 0 gives 0.
            Assert.Equal(new[] { 90, 128, 0 }, new[] { (int)glass.Color.Red, glass.Shininess, glass.Transparency });
            Assert.Equal("CP-10", Value(concrete, "cpID"));
            Assert.Equal("CP-11", Value(glass, "cpID"));
            Assert.All(Faces(wall), x => Assert.Equal(concrete.Id, x.MaterialElementId));
            Assert.All(Faces(column), x => Assert.Equal(glass.Id, x.MaterialElementId));

            Assert.Equal("CP-1", Value(wall, "cpID"));
            Assert.Equal("F90", Value(wall, "FireRating"));
            Assert.Equal("CP-2", Value(column, "cpID"));
            Assert.Equal("12.5", Value(column, "Weight"));
            var bound = new List<string>();
            DefinitionBindingMapIterator it = model.Doc.ParameterBindings.ForwardIterator();
            while (it.MoveNext()) bound.Add(it.Key.Name + ":" + it.Key.ParameterType);
            // Ordinal order puts capitals first, so "cpID" sorts last. xs:string binds as Text and
            // xs:double as Number.
            Assert.Equal(new[] { "FireRating:Text", "Weight:Number", "cpID:Text" }, bound.OrderBy(x => x, StringComparer.Ordinal));
            // The handler's temporary shared parameter file is given back.
            Assert.Equal("", model.CommandData.Application.Application.SharedParametersFilename);

            // The log name comes from the model's path set in TestModel, so exactly one log lies
            // beside the model.
            Assert.Single(Directory.GetFiles(model.Dir, "model_import_*.log"));
            Assert.Contains("Import of CPIXML file finished.", output);
            Assert.Contains("2 Objects created as BRep.", output);
            Assert.Contains("2 Materials created.", output);
            // The 6 are four cpIDs (two shapes, two materials) plus FireRating and Weight.
            Assert.Contains("6 Properties written.", output);
        }

        [Fact]
        public void TrianglesBuildABrepShapeAndFallBackToATessellatedShapeWhenTheBrepFails()
        {
            var model = new TestModel("");
            string output = Import(model, Cpixml(Mat(10, "Concrete") + Obj(1, "Solid") + Obj(2, "Degenerate") + Obj(3, "Non-manifold")
                // a closed tetrahedron in a solid, its triangles in two planar faces
                + Data(1, Tetra, "<solid><face shape=\"Planar\">" + TetraFaces.Substring(0, TetraFaces.Length / 2) + "</face><face shape=\"Planar\">"
                    + TetraFaces.Substring(TetraFaces.Length / 2) + "</face></solid>")
                // a triangle with no area: its plane is refused
                + Data(2, Triangle, T(0, 1, 1, 0, 1, 2))
                // three triangles on one edge: BRepBuilder has no result
                + Data(3, Tetra + " 1 1 1", T(0, 1, 2, 1, 0, 3, 0, 1, 4))));

            Assert.Equal(3, Shapes(model).Count);
            Assert.Equal(4, Faces(Shape(model, "CP-1")).Count);
            Assert.Single(Faces(Shape(model, "CP-2")));
            Assert.Equal(3, Faces(Shape(model, "CP-3")).Count);
            Assert.Equal("Degenerate", Shape(model, "CP-2").Name);
            // Only Concrete is defined, and all three objects use matID 10.
            ElementId concrete = Materials(model).Single().Id;
            Assert.All(Shapes(model).SelectMany(Faces), f => Assert.Equal(concrete, f.MaterialElementId));
            Assert.Contains("1 Objects created as BRep.", output);
            Assert.Contains("2 Objects created as simple Tesselated Mesh as a fallback from BRep Builder errors.", output);
        }

        [Fact]
        public void InvalidObjectNamesAreReplacedAndCounted()
        {
            var model = new TestModel("");
            // Materials are off, so the missing material 10 does not matter. Removing the colon
            // keeps a usable name, while the braces lead to a GUID name.
            string output = Import(model, Cpixml(Obj(1, "Wall:1") + Obj(2, "Pipe{2}") + Data(1, Triangle, T(0, 1, 2)) + Data(2, Triangle, T(0, 1, 2))), false);

            Assert.Equal("Wall1", Shape(model, "CP-1").Name);
            Guid g;
            Assert.True(Guid.TryParse(Shape(model, "CP-2").Name, out g));
            Assert.Contains("2 Object names were changed", output);
        }

        [Fact]
        public void MaterialsAreCreatedOnceWithUniqueNamesAndReusedByALaterImport()
        {
            // An existing "Concrete" forces both imported materials, which share that name, to
            // take suffixes _1 and _2.
            var model = new TestModel(TestModel.Element(20, "Material", "name=\"Concrete\" category=\"OST_Materials\""));
            string cpixml = Cpixml(Mat(10, "Concrete") + Mat(11, "Concrete") + Obj(1, "A") + Obj(2, "B") + Obj(3, "C", 11)
                + Data(1, Triangle, T(0, 1, 2)) + Data(2, Triangle, T(0, 1, 2)) + Data(3, Triangle, T(0, 1, 2)));
            string first = Import(model, cpixml);

            Assert.Equal(new[] { "Concrete", "Concrete_1", "Concrete_2" }, Materials(model).Select(x => x.Name).OrderBy(x => x));
            Material m10 = Materials(model).Single(x => x.Name == "Concrete_1"), m11 = Materials(model).Single(x => x.Name == "Concrete_2");
            Assert.Equal("CP-10", Value(m10, "cpID"));
            Assert.Equal("CP-11", Value(m11, "cpID"));
            Assert.Contains("2 Materials created.", first);

            // Without replace, the second run adds three more shapes but creates no materials. Its
            // faces use the materials made by the first run.
            string second = Import(model, cpixml);
            Assert.Equal(3, Materials(model).Count);
            Assert.DoesNotContain("Materials created", second);
            Assert.Equal(6, Shapes(model).Count);
            Assert.All(Shapes(model).Where(s => s.ApplicationDataId != "CP-3").SelectMany(Faces), f => Assert.Equal(m10.Id, f.MaterialElementId));
            Assert.All(Shapes(model).Where(s => s.ApplicationDataId == "CP-3").SelectMany(Faces), f => Assert.Equal(m11.Id, f.MaterialElementId));
        }

        [Fact]
        public void ReplaceExistingDeletesTheGenericModelsWithTheSameCpIdBeforeCreatingTheNewOnes()
        {
            // Element 70 is a Generic Model with cpID CP-1 and is deleted by replace.
            var model = new TestModel(TestModel.Element(70, "DirectShape", "name=\"old\" category=\"OST_GenericModel\"", TestModel.Param("cpID", "Text", "CP-1"))
                + TestModel.Element(71, "Element", "name=\"wall\" category=\"OST_Walls\"", TestModel.Param("cpID", "Text", "CP-1")));
            string cpixml = Cpixml(Obj(1, "A") + Obj(2, "B") + Data(1, Triangle, T(0, 1, 2)) + Data(2, Triangle, T(0, 1, 2))
                + Prop(1, "FireRating", "xs:string", "F90"));

            // Without properties only the cpID is written.
            Import(model, cpixml, false, false, true);
            Assert.Null(model.Get(70));
            Assert.NotNull(model.Get(71));
            Assert.Equal(new[] { "CP-1", "CP-2" }, Shapes(model).Select(s => Value(s, "cpID")).OrderBy(x => x));
            Assert.All(Shapes(model), s => Assert.Null(s.LookupParameter("FireRating")));
            var firstIds = Shapes(model).Select(s => s.Id).ToList();

            // The second run deletes the shapes of the first run through the cpIDs written there.
            Import(model, cpixml, false, true, true);
            Assert.Equal(2, Shapes(model).Count);
            Assert.All(firstIds, id => Assert.Null(model.Doc.GetElement(id)));
            Assert.Equal("F90", Value(Shape(model, "CP-1"), "FireRating"));
            // An object without <property> keeps its cpID, so a later import can replace it.
            Assert.Equal("CP-2", Value(Shape(model, "CP-2"), "cpID"));
            Assert.NotNull(model.Get(71));
        }

        [Fact]
        public void ReplaceExistingTakesACpIdTwiceAndAFailedImportLeavesTheModelAsItWas()
        {
            var model = new TestModel(TestModel.Element(70, "DirectShape", "name=\"old\" category=\"OST_GenericModel\"", TestModel.Param("cpID", "Text", "CP-1")));
            string objects = Obj(1, "A") + Obj(2, "B") + Data(1, Triangle, T(0, 1, 2)) + Data(2, Triangle, T(0, 1, 2));
            // A coordinate that is no number fails the import after the old element was deleted.
            Assert.ThrowsAny<Exception>(() => Import(model, Cpixml(objects + Obj(3, "C") + Data(3, "0 0 x", T(0, 0, 0))), false, false, true));
            Assert.Equal("old", Shapes(model).Single().Name);

            // k 2 maps to CP-1 too: both objects replace the old element.
            Import(model, Cpixml(objects).Replace("\"CP-2\"", "\"CP-1\""), false, false, true);
            Assert.Null(model.Get(70));
            Assert.Equal(new[] { "A", "B" }, Shapes(model).Select(s => s.Name).OrderBy(x => x));
        }

        [Fact]
        public void AMissingOrUnreadableColourChannelKeepsTheDefault255()
        {
            var model = new TestModel("");
            // Red is unreadable and green is missing; both stay 255.
            Import(model, Cpixml("<material ID=\"10\" name=\"M\"><diff r=\"x\" b=\"160\"/></material>" + Obj(1, "A") + Data(1, Triangle, T(0, 1, 2))));
            Color c = Materials(model).Single().Color;
            Assert.Equal(new byte[] { 255, 255, 160 }, new[] { c.Red, c.Green, c.Blue });
        }

        [Fact]
        public void ObjectsWithMissingAttributesGeometryOrTrianglesAreSkippedAndCounted()
        {
            var model = new TestModel("");
            // These three objects lack name, matID and ID in turn. Each counts as an unresolvable
            // error.
            string output = Import(model, Cpixml(Obj(1, "Good") + "<object3D ID=\"2\" matID=\"10\"/><object3D ID=\"3\" name=\"x\"/><object3D matID=\"10\" name=\"y\"/>"
                + Obj(5, "No data3D") + Obj(6, "Empty data3D") + Obj(7, "No triangles")
                + Data(1, Triangle, T(0, 1, 2)) + "<data3D refID=\"6\"/>" + Data(7, Triangle, "")), false);

            Assert.Equal("CP-1", Shapes(model).Single().ApplicationDataId);
            Assert.Contains("1 Objects created as BRep.", output);
            Assert.Contains("3 Objects skipped because of unresolvable errors.", output);
            Assert.Contains("2 Objects skipped because no matching <data3D> section was found.", output);
            Assert.Contains("1 Objects skipped because no triangles were found.", output);
        }

        [Fact]
        public void AFileWithoutIdMappingIsRefusedAndCreatesNothing()
        {
            var model = new TestModel("");
            // The returned function gives the message box text. It is set up before the import so
            // the box is answered rather than shown.
            var text = Ui.AnswerMessageBox();
            string output = Import(model, "<cpixml>" + Mat(10, "Concrete") + Obj(1, "A") + Data(1, Triangle, T(0, 1, 2)) + "</cpixml>");

            Assert.Contains("No <IDMapping> tag found - the file does not seem to be a CPIXML file!", text());
            Assert.Empty(Shapes(model));
            Assert.Empty(Materials(model));
            Assert.DoesNotContain("Import complete", output);
        }
    }
}
