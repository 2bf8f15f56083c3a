/*
 * Tests the plugin's DWF and pXML export against an in-memory model that TestModel builds from XML
 * element snippets, each element carrying its own attributes and parameters. Two tests drive the
 * export dialog by clicking its buttons through RunExport. The other four call ExportPXML,
 * PropertyType and exportPxmlFile directly. The written pXML is read back with XPath, and Props
 * turns an object's p entries into a name-to-value map through the pType table. Numbers in the
 * model are stored in Revit's internal units (feet, radians), so each expected value is that
 * number converted to its display unit.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.DB;
using RevitDWFExport;
using Xunit;
using E = RevitValnevoPlugin.Tests.TestModel;

namespace RevitValnevoPlugin.Tests
{
    public class ExportTests
    {
        /// <summary>
        /// pXML numbers are written with a decimal point, so Near parses them with the invariant
        /// culture whatever culture the run uses.
        /// </summary>
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Gives a wall both a category (OST_Walls) and geometry, the two things the first test
        /// shows an element needs in order to be exported; callers append further attributes and
        /// parameter XML.
        /// </summary>
        static string Walls(int id, string attrs, string pars = "")
        {
            return E.Element(id, "Element", "name=\"Wall " + id + "\" category=\"OST_Walls\" geometry=\"true\" " + attrs, pars);
        }

        /// <summary>Runs the export button's command; drive fills the dialog and clicks. Message boxes are closed
        /// and their captions kept, and the dialog is closed if drive leaves it open, so a fault cannot hang the run.</summary>
        static List<string> RunExport(TestModel m, Action<Form> drive)
        {
            // Captions of every message box closed by the guard, in order; the tests assert this
            // is empty.
            var boxes = new List<string>();
            Ui.RunCommand(new RevitDWFExport.Main(), m, f =>
            {
                // A WinForms timer ticks on the UI thread only while messages are pumped, as a
                // modal message box's own loop does, so it can close a box the export opened; the
                // dialog f itself is skipped.
                var guard = new System.Windows.Forms.Timer { Interval = 50 };
                guard.Tick += (s, e) =>
                {
                    foreach (Form b in Application.OpenForms.Cast<Form>().Where(x => x.Visible && x != f).ToList()) { boxes.Add(b.Text); b.Close(); }
                };
                guard.Start();
                // The guard is disposed and a dialog still open is closed even when drive throws.
                try { drive(f); }
                finally { guard.Dispose(); if (f.Visible) f.Close(); }
            });
            return boxes;
        }

        /// <summary>Sets the file as the save dialog would and enables OK as buttonBrowseFile_Click does; gives OK's state before.</summary>
        static bool ChooseFile(Form f, string file)
        {
            var ok = Ui.Control<Button>(f, "buttonOK");
            // Read before OK is enabled, so the first test can assert that OK starts disabled
            // until a file is chosen.
            bool before = ok.Enabled;
            Ui.Control<TextBox>(f, "textBoxFileName").Text = file;
            ok.Enabled = true;
            return before;
        }

        static XmlDocument Load(string file) { var x = new XmlDocument(); x.Load(file); return x; }

        /// <summary>An object's properties in the pXML, by property type name.</summary>
        static Dictionary<string, string> Props(XmlDocument x, int objId)
        {
            // Maps each pType ID to its name, so that property entries, which carry only typeID,
            // can be named.
            var names = x.SelectNodes("//pType").Cast<XmlElement>().ToDictionary(t => t.GetAttribute("ID"), t => t.GetAttribute("name"));
            // ToDictionary throws on a duplicate key, and names[...] throws for a typeID with no
            // pType, so a property written twice for one object or an orphaned typeID fails the
            // test here.
            return x.SelectNodes("//p[@objID='" + objId + "']").Cast<XmlElement>().ToDictionary(p => names[p.GetAttribute("typeID")], p => p.InnerText);
        }

        /// <summary>
        /// Compares to 6 decimal places, so 152.4 matches 152.40000004.
        /// </summary>
        static void Near(double expected, string actual) { Assert.Equal(expected, double.Parse(actual, Inv), 6); }

        [Fact]
        public void TheButtonExportsTheActiveViewAndWritesThePxmlBesideIt()
        {
            // Of these elements only 31, 42, 45 and 61 have both a category and geometry; 62 has a
            // category but no geometry, and the material 20 has no geometry.
            var m = new TestModel(
                E.Element(1, "SiteLocation", "name=\"Site\" latitude=\"0.7853981633974483\" longitude=\"-0.5235987755982988\" elevation=\"328.084\"")
                + E.Element(2, "ProjectLocation", "name=\"Internal\" eastWest=\"32.8084\" northSouth=\"-16.4042\" elevation=\"3.28084\" angle=\"1.5707963267948966\"")
                + E.Element(3, "Phase", "name=\"New Construction\"")
                + E.Element(10, "Level", "name=\"Level 1\" category=\"OST_Levels\"")
                + E.Element(11, "View3D", "name=\"{3D}\" category=\"OST_Views\"")
                + E.Element(20, "Material", "name=\"Concrete\" category=\"OST_Materials\"", E.Param("Density", "Number", "2.5", "group=\"PG_DATA\""))
                + E.Element(30, "ElementType", "name=\"Wall 240\" category=\"OST_Walls\"", E.Param("Width", "Length", "0.5", "unit=\"DUT_MILLIMETERS\" group=\"PG_CONSTRUCTION\""))
                + Walls(31, "type=\"30\" level=\"10\" materials=\"20\" workset=\"1\" group=\"51\" assembly=\"70\"",
                    E.Param("Length", "Length", "10", "unit=\"DUT_METERS\" group=\"PG_DIMENSIONS\"") + E.Param("Structural", "YesNo", "1", "group=\"PG_CONSTRUCTION\""))
                + E.Element(40, "Family", "name=\"Door\"")
                + E.Element(41, "FamilySymbol", "name=\"Door 90\" category=\"OST_Doors\" family=\"40\"")
                + E.Element(42, "FamilyInstance", "name=\"Door 1\" category=\"OST_Doors\" type=\"41\" geometry=\"true\" fromRoom=\"60\" toRoom=\"60\"",
                    E.Param("Mark", "Text", "D-01", "group=\"PG_IDENTITY_DATA\"") + E.Param("Comments", "Text", null, "group=\"PG_IDENTITY_DATA\""))
                + E.Element(45, "FamilyInstance", "name=\"Handle\" category=\"OST_Doors\" type=\"41\" superComponent=\"42\" geometry=\"true\" materials=\"20\"")
                + E.Element(50, "GroupType", "name=\"Pair\" category=\"OST_IOSModelGroups\"")
                + E.Element(51, "Group", "category=\"OST_IOSModelGroups\" type=\"50\"")
                + E.Element(60, "Room", "name=\"Office\" category=\"OST_Rooms\" level=\"10\"", E.Param("Number", "Text", "101"))
                + E.Element(61, "Part", "name=\"Part\" category=\"OST_Parts\" sources=\"31\" geometry=\"true\"")
                + E.Element(62, "Element", "name=\"Sketch\" category=\"OST_Walls\" level=\"10\"", E.Param("Mark", "Text", "S-01"))
                + E.Element(70, "AssemblyInstance", "name=\"Frame\" category=\"OST_Assemblies\""));
            string dwf = Path.Combine(m.Dir, "out.dwf");
            // Starts true, so the later assertion that it is false also proves that ChooseFile
            // ran.
            bool okBefore = true;
            var boxes = RunExport(m, f =>
            {
                okBefore = ChooseFile(f, dwf);
                Ui.Control<Button>(f, "buttonOK").PerformClick();
            });

            Assert.Empty(boxes);
            // OK was disabled until a file was chosen.
            Assert.False(okBefore);
            Assert.StartsWith("DWF export", File.ReadAllText(dwf));
            XmlDocument x = Load(Path.Combine(m.Dir, "out.pxml"));

            var site = (XmlElement)x.SelectSingleNode("/pXML/projectSection/siteLocation");
            // 0.7853981633974483 rad is 45 degrees, -0.5235987755982988 rad is -30 degrees, and
            // 328.084 ft is 100 m.
            Near(45, site.GetAttribute("latitude"));
            Near(-30, site.GetAttribute("longitude"));
            Near(100, site.GetAttribute("elevation"));
            var loc = (XmlElement)x.SelectSingleNode("/pXML/projectSection/projectLocationList/projectLocation");
            Assert.Equal("Internal", loc.GetAttribute("name"));
            // 32.8084 ft east-west gives x = 10 m, -16.4042 ft north-south gives y = -5 m, 3.28084
            // ft gives z = 1 m, and π/2 rad gives 90 degrees.
            Near(10, loc.GetAttribute("x")); Near(-5, loc.GetAttribute("y")); Near(1, loc.GetAttribute("z")); Near(90, loc.GetAttribute("angle"));
            var mat = (XmlElement)x.SelectSingleNode("/pXML/elementSection/materialList/material");
            // The GUID attribute is the material's UniqueId passed through
            // Utility.UniqueID_to_GUID.
            Assert.Equal(new[] { "20", Utility.UniqueID_to_GUID(E.UniqueId(20)), "Concrete" },
                new[] { mat.GetAttribute("ID"), mat.GetAttribute("GUID"), mat.GetAttribute("name") });
            var width = (XmlElement)x.SelectSingleNode("//pType[@name='Width']");
            // Width is a parameter of the wall type 30; its PG_CONSTRUCTION group is written as
            // the label "Construction", and its display unit as the code mm.
            Assert.Equal(new[] { "Construction", "xs:double", "mm" }, new[] { width.GetAttribute("group"), width.GetAttribute("dt"), width.GetAttribute("unit") });

            // Only elements with a category and geometry are exported; the material's parameters sit under its id.
            var objects = x.SelectNodes("//pList/p").Cast<XmlElement>().Select(p => Tuple.Create(int.Parse(p.GetAttribute("objID")), int.Parse(p.GetAttribute("typeID")))).ToList();
            // Elements 1 to 3, 10, 11, 30, 40, 41, 50, 51, 60, 62 and 70 give no properties of
            // their own.
            Assert.Equal(new[] { 20, 31, 42, 45, 61 }, objects.Select(o => o.Item1).Distinct());
            // The pList must already be sorted by objID and then by typeID.
            Assert.Equal(objects.OrderBy(o => o.Item1).ThenBy(o => o.Item2), objects);
            Assert.Equal("2.5", Props(x, 20)["Density"]);

            var wall = Props(x, 31);
            Assert.Equal(new[] { "1", "Walls", E.UniqueId(31), "Level 1", "Concrete", "20", "Pair", "Frame", "Walls", "1" },
                new[] { wall["cpHandledByExtDwf"], wall["cpRevitCategory"], wall["cpRevitGuid"], wall["cpRevitLevel"], wall["cpMaterial"],
                    wall["cpRevitMaterials"], wall["cpGroupName"], wall["cpAssemblyName"], wall["cpRevitWorksetName"], wall["Structural"] });
            // The type's 0.5 ft in millimetres: 0.5 × 304.8 = 152.4.
            Near(152.4, wall["Width"]);
            // A wall is no family instance: of its own parameters only the Yes/No ones are written.
            Assert.False(wall.ContainsKey("Length"));

            var door = Props(x, 42);
            // The door's from-room and to-room are both room 60, given by id and by UniqueId.
            Assert.Equal(new[] { "D-01", "60", E.UniqueId(60), "60" }, new[] { door["Mark"], door["cpRevitFromRoom"], door["cpRevitFromRoomGuid"], door["cpRevitToRoom"] });
            // Comments has no value and is dropped; the door has no materials, so cpMaterial is
            // absent.
            Assert.False(door.ContainsKey("Comments") || door.ContainsKey("cpMaterial"));
            var handle = Props(x, 45);
            // The handle 45 is nested in door 42 and names it as its super component.
            Assert.Equal(new[] { "42", E.UniqueId(42) }, new[] { handle["cpRevitSuperComponent"], handle["cpRevitSuperComponentGuid"] });
            var part = Props(x, 61);
            // The part 61 names wall 31 as its source element.
            Assert.Equal(new[] { "31", E.UniqueId(31) }, new[] { part["cpRevitSourceElement"], part["cpRevitSourceElementGuid"] });
        }

        [Fact]
        public void CancelDuringTheExportStopsItBeforeThePxml()
        {
            // The dialog takes a click only when the export pumps messages, every 100 elements: the 101st sees it.
            var m = new TestModel(E.Element(11, "View3D", "name=\"{3D}\" category=\"OST_Views\"")
                + string.Concat(Enumerable.Range(100, 101).Select(i => Walls(i, ""))));
            string dwfx = Path.Combine(m.Dir, "out.dwfx");
            string progress = null;
            bool okAfter = false;
            var boxes = RunExport(m, f =>
            {
                ChooseFile(f, dwfx);
                // Posted now, the click is taken at the export's first message pump.
                f.BeginInvoke((Action)(() => Ui.Control<Button>(f, "buttonCancel").PerformClick()));
                // The export runs inside this click and returns once the cancel has been taken.
                Ui.Control<Button>(f, "buttonOK").PerformClick();
                // Read after the click returns, so these are the dialog's state once the export
                // has stopped.
                progress = Ui.Control<Label>(f, "labelProgress").Text;
                okAfter = Ui.Control<Button>(f, "buttonOK").Enabled;
            });

            Assert.Empty(boxes);
            Assert.Equal("PXML export cancelled by user.", progress);
            Assert.True(okAfter);
            // The DWF is already written when the cancel is taken; only the pXML is left out.
            Assert.True(File.Exists(dwfx));
            Assert.False(File.Exists(Path.Combine(m.Dir, "out.pxml")));
        }

        [Fact]
        public void DoublesAreConvertedToTheirDisplayUnitWithItsCode()
        {
            // Each value is in internal units and each expected number is the same quantity in the
            // display unit: 2 ft is 60.96 cm, 107639.104 ft² is 1 ha, 27 ft³ is 1 cubic yard and 1
            // ft³ is 28.31684 l. Inches and degrees have no short code, so their unitCode is the
            // unit's enum name.
            var cases = new[]
            {
                new { type = "Length", unit = "DUT_METERS", value = "10", expected = 3.048, code = "m" },
                new { type = "Length", unit = "DUT_CENTIMETERS", value = "2", expected = 60.96, code = "cm" },
                new { type = "Length", unit = "DUT_MILLIMETERS", value = "1", expected = 304.8, code = "mm" },
                new { type = "Length", unit = "DUT_DECIMAL_INCHES", value = "2", expected = 24.0, code = "DUT_DECIMAL_INCHES" },
                new { type = "Length", unit = "DUT_METERS_CENTIMETERS", value = "10", expected = 3.048, code = "m" },
                new { type = "Area", unit = "DUT_SQUARE_METERS", value = "100", expected = 9.290304, code = "m2" },
                new { type = "Area", unit = "DUT_HECTARES", value = "107639.104", expected = 1.0, code = "ha" },
                new { type = "Volume", unit = "DUT_CUBIC_METERS", value = "100", expected = 2.8316846592, code = "m3" },
                new { type = "Volume", unit = "DUT_CUBIC_YARDS", value = "27", expected = 1.0, code = "yard3" },
                new { type = "Volume", unit = "DUT_LITERS", value = "1", expected = 28.31684, code = "lt" },
                new { type = "Angle", unit = "DUT_DECIMAL_DEGREES", value = Math.PI.ToString("R", Inv), expected = 180.0, code = "DUT_DECIMAL_DEGREES" },
                new { type = "Number", unit = "DUT_PERCENTAGE", value = "50", expected = 50.0, code = "%" },
                new { type = "Number", unit = "DUT_BTUS_PER_HOUR_SQUARE_FOOT_DEGREE_FAHRENHEIT", value = "5.678263", expected = 1.0, code = "BTU/(h*ft2*F)" },
            };
            // Adds parameters U0 to U12 to wall 31, one per case, all in PG_DIMENSIONS, plus Plain
            // and Note, which have no unit.
            var m = new TestModel(Walls(31, "", string.Concat(cases.Select((c, i) =>
                E.Param("U" + i, c.type, c.value, "unit=\"" + c.unit + "\" group=\"PG_DIMENSIONS\"")))
                + E.Param("Plain", "Number", "2.5") + E.Param("Note", "Text", "x")));

            for (int i = 0; i < cases.Length; i++)
            {
                Parameter p = m.Get(31).LookupParameter("U" + i);
                Property prop = ExportPXML.parameterToProperty(p, 31);
                PropertyType pt = PropertyType.getPropertyType(p);
                Near(cases[i].expected, prop.propertyValue);
                Assert.Equal(cases[i].code, pt.unitCode);
                // The property refers to its type's id and to the element id passed in.
                Assert.Equal(new[] { pt.id, 31 }, new[] { prop.typeID, prop.objID });
                Assert.Equal("Dimensions", pt.groupLabel);
            }
            // Without a display unit the value is kept and no unit is recorded.
            Assert.Equal("2.5", ExportPXML.parameterToProperty(m.Get(31).LookupParameter("Plain"), 31).propertyValue);
            Assert.Equal("", PropertyType.getPropertyType(m.Get(31).LookupParameter("Plain")).unitCode);
            Assert.Equal("", PropertyType.getPropertyType(m.Get(31).LookupParameter("Note")).unitCode);
        }

        [Fact]
        public void PropertyTypesAreKeyedByGroupNameAndDataType()
        {
            var m = new TestModel(Walls(31, "", E.Param("Mark", "Text", "A", "group=\"PG_IDENTITY_DATA\"") + E.Param("Flag", "YesNo", "1"))
                + Walls(32, "", E.Param("Mark", "Text", "B", "group=\"PG_IDENTITY_DATA\"") + E.Param("Flag", "Integer", "1")));
            PropertyType mark31 = PropertyType.getPropertyType(m.Get(31).LookupParameter("Mark"));
            PropertyType flag31 = PropertyType.getPropertyType(m.Get(31).LookupParameter("Flag"));
            PropertyType flag32 = PropertyType.getPropertyType(m.Get(32).LookupParameter("Flag"));

            // The same name, group and text type on two walls give the same PropertyType instance.
            Assert.Same(mark31, PropertyType.getPropertyType(m.Get(32).LookupParameter("Mark")));
            Assert.Equal(new[] { "Identity Data", "Mark", "xs:string" }, new[] { mark31.groupLabel, mark31.name, mark31.dataType });
            // The same name with YesNo and with Integer storage gives two types, xs:boolean and
            // xs:long.
            Assert.NotEqual(flag31.id, flag32.id);
            Assert.Equal(new[] { "xs:boolean", "xs:long" }, new[] { flag31.dataType, flag32.dataType });
            // The string overload follows the same key: equal group, name and data type give the
            // same id, while a different data type gives another.
            Assert.Equal(PropertyType.getPropertyType("desite", "cpKeyTest", "xs:long").id, PropertyType.getPropertyType("desite", "cpKeyTest", "xs:long").id);
            Assert.NotEqual(PropertyType.getPropertyType("desite", "cpKeyTest", "xs:long").id, PropertyType.getPropertyType("desite", "cpKeyTest", "xs:string").id);
        }

        [Fact]
        public void EmptyValuesAreDroppedAndDecimalCommasBecomePoints()
        {
            var m = new TestModel(Walls(31, "", E.Param("Unset", "Text", null) + E.Param("Empty", "Text", "")
                + E.Param("Len", "Length", "10", "unit=\"DUT_METERS\"") + E.Param("Text", "Text", "1,5")));
            Func<string, string> value = n =>
            {
                Property p = ExportPXML.parameterToProperty(m.Get(31).LookupParameter(n), 31);
                return p == null ? null : p.propertyValue;
            };
            CultureInfo old = Thread.CurrentThread.CurrentCulture;
            // de-DE writes a decimal comma, yet Len must still come out as 3.048 (10 ft in
            // metres), while the text "1,5" passes through unchanged.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // A text that is unset and one that is empty both give no property (null).
                Assert.Null(value("Unset"));
                Assert.Null(value("Empty"));
                Assert.Equal("3.048", value("Len"));
                Assert.Equal("1,5", value("Text"));
            }
            finally { Thread.CurrentThread.CurrentCulture = old; }
            // A property without a value can be hashed, as Equals takes it.
            Assert.Equal(new Property().GetHashCode(), new Property().GetHashCode());
        }

        [Fact]
        public void GroupMembersAndMaterialsGetTheirProperties()
        {
            var m = new TestModel(E.Element(11, "View3D", "name=\"{3D}\" category=\"OST_Views\"")
                + E.Element(20, "Material", "name=\"Concrete\" category=\"OST_Materials\"")
                + E.Element(21, "Material", "name=\"Gl&#1;ass\" category=\"OST_Materials\"")
                + E.Element(50, "GroupType", "name=\"Pa&#1;ir\" category=\"OST_IOSModelGroups\"")
                + E.Element(51, "Group", "category=\"OST_IOSModelGroups\" type=\"50\"")
                + Walls(31, "materials=\"20\" group=\"51\"") + Walls(32, "materials=\"20 21\"") + Walls(33, "materials=\"99\"") + Walls(34, ""));
            string file = Path.Combine(m.Dir, "out.pxml");
            // Calls the pXML export directly, with no clicks, over every element that is not a
            // type; it answers true on success.
            using (var ui = new ExportDialog(m.CommandData))
                Assert.True(ExportPXML.exportPxmlFile(m.CommandData.Application, m.Doc, file, new FilteredElementCollector(m.Doc).WhereElementIsNotElementType(), ui));
            XmlDocument x = Load(file);
            // w[0] to w[3] are walls 31 to 34.
            var w = Enumerable.Range(31, 4).Select(i => Props(x, i)).ToList();

            // Control characters in names are not written: XML 1.0 forbids them.
            Assert.Equal(new[] { "Concrete", "20", E.UniqueId(51), "51", "Pa###ir" },
                new[] { w[0]["cpMaterial"], w[0]["cpRevitMaterials"], w[0]["cpGroupId"], w[0]["cpGroupIdInt"], w[0]["cpGroupName"] });
            // Two materials: cpMaterial gives their count as "2-Materials", and cpRevitMaterials
            // joins their ids with ';'.
            Assert.Equal(new[] { "2-Materials", "20;21" }, new[] { w[1]["cpMaterial"], w[1]["cpRevitMaterials"] });
            // An id with no material (99) is written by name as InvalidMaterialID(99), with no
            // cpRevitMaterials.
            Assert.Equal("InvalidMaterialID(99)", w[2]["cpMaterial"]);
            Assert.False(w[2].ContainsKey("cpRevitMaterials") || w[3].ContainsKey("cpMaterial") || w[3].ContainsKey("cpRevitMaterials"));
            // Only wall 31 is in a group, so no other wall gets cpGroup entries.
            Assert.DoesNotContain(w.Skip(1).SelectMany(p => p.Keys), k => k.StartsWith("cpGroup"));
            // Each material is listed once, however many elements use it.
            Assert.Equal(new[] { "20", "21" }, x.SelectNodes("//materialList/material/@ID").Cast<XmlNode>().Select(a => a.Value));
            // The group name's control character becomes "###", while the material name's is
            // removed: "Gl&#1;ass" is listed as "Glass".
            Assert.Equal(new[] { "Concrete", "Glass" }, x.SelectNodes("//materialList/material/@name").Cast<XmlNode>().Select(a => a.Value));
        }
    }
}
