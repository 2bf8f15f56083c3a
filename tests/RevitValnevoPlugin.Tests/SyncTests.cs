/*
 * Tests the property synchronization command from end to end, and its parameter handler on its
 * own. Each end-to-end test builds its own model folder and writes an export there as a SQLite
 * database, repository XML or property JSON. Run then executes the command, and a delegate works
 * the modal SyncDialog through its fields and buttons. The tests check parameter values, console
 * output, and the log and config files left beside the model. The last three tests call
 * RevitParamHandler directly with TypeRecord and ParameterRecord tables built by hand. No state is
 * shared between tests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using RevitSyncProp;
using Xunit;
using static RevitValnevoPlugin.Tests.TestModel;

namespace RevitValnevoPlugin.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// Wall 1 has FireRating unset, plus Width and Structural. Wall 2 has no Width, so values
        /// mapped to Width can land only on Wall 1. The level has no parameters, so an update on it
        /// has nothing to match.
        /// </summary>
        static readonly string Walls =
            Element(10, "Level", "name=\"Level 1\" category=\"OST_Levels\"") +
            Element(31, "Element", "name=\"Wall 1\" category=\"OST_Walls\"",
                Param("FireRating", "Text", null) + Param("Width", "Length", "0") + Param("Structural", "YesNo", "0")) +
            Element(32, "Element", "name=\"Wall 2\" category=\"OST_Walls\"",
                Param("FireRating", "Text", null) + Param("Structural", "YesNo", "0"));

        /// <summary>
        /// The GUID form of a UniqueId. Tests use it bare, in braces and in its IFC encoding as
        /// other keys that must still find the same wall.
        /// </summary>
        static string ElementGuid(int id) { return Utility.UniqueID_to_GUID(UniqueId(id)); }

        /// <summary>A database as the exporting application writes it; values: {table, objIndex, typeId, value, updated}.</summary>
        static string Db(TestModel m, object[][] types, object[][] ids, params object[][] values)
        {
            // Inside the model folder, so each test starts with a fresh database.
            string path = Path.Combine(m.Dir, "export.db");
            using (var c = new SQLiteConnection("Data Source=" + path))
            {
                c.Open();
                Exec(c, "CREATE TABLE PropertyTypes(Id INTEGER, Name TEXT, Datatype TEXT)");
                Exec(c, "CREATE TABLE ObjID_ObjIndex(ObjID TEXT, ObjIndex INTEGER)");
                // One table per value kind, named from the first word, with a value column named
                // from the second; "Double d" gives PropertyDouble with column dValue.
                foreach (string t in new[] { "Bool b", "Date date", "DateTime dt", "Double d", "Long l", "String s", "URI u" })
                    Exec(c, "CREATE TABLE Property" + t.Split(' ')[0] + "(ObjIndex INTEGER, TypeID INTEGER, " + t.Split(' ')[1] + "Value, Created TEXT, Updated TEXT)");
                foreach (object[] r in types) Exec(c, "INSERT INTO PropertyTypes VALUES(@p0, @p1, @p2)", r);
                foreach (object[] r in ids) Exec(c, "INSERT INTO ObjID_ObjIndex VALUES(@p0, @p1)", r);
                // The first entry picks the table and is dropped. The rest fill ObjIndex, TypeID,
                // the value and Updated, while Created is fixed. A null Updated leaves that column
                // null.
                foreach (object[] r in values)
                    Exec(c, "INSERT INTO Property" + r[0] + " VALUES(@p0, @p1, @p2, '2020-01-01 00:00:00', @p3)", r.Skip(1).ToArray());
            }
            return path;
        }

        static void Exec(SQLiteConnection c, string sql, params object[] args)
        {
            using (var cmd = new SQLiteCommand(sql, c))
            {
                // Placeholders are numbered by position, so args must match @p0, @p1 and so on in
                // the SQL.
                for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("@p" + i, args[i]);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Runs the button's command on the model; drive works the dialog. Gives the printed output.</summary>
        static string Run(TestModel m, Action<SyncDialog> drive)
        {
            // drive runs in a timer tick on the UI thread while the dialog is modal. An exception
            // there is caught and the form closed so that Execute can return. The exception is
            // then rethrown here as the inner one.
            Exception error = null;
            string output = Ui.CaptureConsole(() => Ui.RunCommand(new RevitSyncProp.Main(), m, f =>
            {
                // If the command shows anything other than a SyncDialog, this cast throws and is
                // handled the same way.
                try { drive((SyncDialog)f); }
                catch (Exception ex) { error = ex; f.Close(); }
            }));
            if (error != null) throw new Exception("driving the dialog failed", error);
            return output;
        }

        /// <summary>What the browse button does once a file is chosen.</summary>
        static void Load(SyncDialog d, string file) { d.loadFile(file); d.updateDataGridView(); }
        /// <summary>
        /// The button is reached through Ui.Control, which reads the field by name, public or not.
        /// </summary>
        static void Ok(SyncDialog d) { Ui.Control<Button>(d, "buttonOK").PerformClick(); }
        static DataGridViewCellCollection Row(SyncDialog d, string name)
        {
            // Single throws on zero or several rows with that name, so a lookup also proves the
            // name is listed exactly once.
            return d.dataGridView1.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["parameterNameDesite"].Value == name).Cells;
        }
        static string[] Names(SyncDialog d)
        {
            // The names in grid order, which the tests compare with the property types they expect
            // to be listed.
            return d.dataGridView1.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["parameterNameDesite"].Value).ToArray();
        }

        [Fact]
        public void DatabaseValuesAreWrittenThroughTheDialog()
        {
            var m = new TestModel(Walls);
            // Type 4 has datatype "deleted" and must not be listed. Wall 1 is mapped to index 0 by
            // its UniqueId and Wall 2 to index 1 by its braced GUID. Only the Bool value has an
            // Updated time.
            string db = Db(m,
                new[] { new object[] { 1, "FireRating", "xs:string" }, new object[] { 2, "Thickness", "xs:double" },
                        new object[] { 3, "Structural", "xs:boolean" }, new object[] { 4, "Old", "deleted" } },
                new[] { new object[] { UniqueId(31), 0 }, new object[] { "{" + ElementGuid(32) + "}", 1 } },
                new object[] { "String", 0, 1, "F90", null }, new object[] { "Double", 0, 2, 0.3, null },
                new object[] { "Bool", 1, 3, 1, "2021-05-01 12:00:00" });
            string[] names = null;
            string output = Run(m, d =>
            {
                Load(d, db);
                names = Names(d);
                // Thickness matches no Revit parameter, so the test maps it to Width with type
                // Length.
                Row(d, "Thickness")["parameterNameRevit"].Value = "Width";
                Row(d, "Thickness")["typeRevit"].Value = "Length";
                Ok(d);
            });

            Assert.Equal(new[] { "FireRating", "Thickness", "Structural" }, names);
            Assert.Equal("F90", m.Value(31, "FireRating"));
            // 0.3 is stored scaled by 3.2808399, about 0.984; the check is to 9 decimals.
            Assert.Equal(0.3 * 3.2808399, m.Get(31).LookupParameter("Width").AsDouble(), 9);
            // Structural is a YesNo parameter, so the stored boolean 1 reads back as the integer
            // "1".
            Assert.Equal("1", m.Value(32, "Structural"));
            // FireRating and Width go to Wall 1 and Structural to Wall 2: 3 values on 2 elements.
            Assert.Contains("3 parameter value(s) written to 2 element(s)", output);
            Assert.Single(Directory.GetFiles(m.Dir, "model_export_*.log"));
            // The config is named after the model file; the settings test shows the next opening
            // reading it.
            Assert.True(File.Exists(Path.Combine(m.Dir, "model.desiteCfg.xml")));
        }

        [Fact]
        public void RepositoryXmlValuesAreWrittenThroughTheDialog()
        {
            var m = new TestModel(Walls);
            // IDMapping maps key 1 to Wall 1's IFC GUID, and each property names its type by
            // refType and its object by refID. Cost exists in no element.
            string xml = m.WriteFile("export.prjGEO.xml", "<cpxml><repository><propertyTypeSection>" +
                "<t key=\"5\" name=\"FireRating\" datatype=\"xs:string\"/><t key=\"6\" name=\"Structural\" datatype=\"xs:boolean\"/>" +
                "<t key=\"7\" name=\"Cost\" datatype=\"xs:double\"/><t key=\"8\" name=\"Gone\" datatype=\"deleted\"/></propertyTypeSection>" +
                "<IDMapping><ID k=\"1\" v=\"" + Utility.GUID_to_IFCGUID(ElementGuid(31)) + "\"/></IDMapping><propertySection>" +
                "<p refType=\"5\" refID=\"1\">F60</p><p refType=\"6\" refID=\"1\">true</p><p refType=\"7\" refID=\"1\">12,5</p>" +
                "</propertySection></repository></cpxml>");
            string[] names = null;
            string output = Run(m, d => { Load(d, xml); names = Names(d); Ok(d); });

            Assert.Equal(new[] { "FireRating", "Structural", "Cost" }, names);
            Assert.Equal("F60", m.Value(31, "FireRating"));
            // "true" for a YesNo parameter is stored as 1.
            Assert.Equal("1", m.Value(31, "Structural"));
            // "12,5" uses a decimal comma. Value prints with the invariant culture, so it must
            // read back as 12.5.
            Assert.Equal("12.5", m.Value(31, "Cost"));
            // LookupParameter must not return null here, so the parameter created for Cost also
            // exists on Wall 2, but it stays without a value.
            Assert.False(m.Get(32).LookupParameter("Cost").HasValue);
            Assert.Contains("3 parameter value(s) written to 1 element(s)", output);
        }

        [Fact]
        public void PropertyJsonValuesAreWrittenThroughTheDialog()
        {
            var m = new TestModel(Walls);
            string json = Path.Combine(m.Dir, "export.json");
            // Written as code page 1252, so ä is one byte; it must still read back unchanged.
            File.WriteAllText(json, "{\"proptypes\":{\"12\":{\"name\":\"FireRating\",\"type\":\"xs:string\"},\"13\":{\"name\":\"Rating\",\"type\":\"xs:long\"}}," +
                "\"domains\":{\"geometry\":[{\"ID\":\"" + ElementGuid(31) + "\",\"Name\":\"Wall 1\",\"12\":\"Brandwand \u00e4\",\"13\":5}]}}",
                Encoding.GetEncoding(1252));
            // With parameter creation switched off, Rating is not added to Wall 1, so only
            // FireRating is written and the output names the missing parameter.
            string output = Run(m, d => { Load(d, json); d.checkBoxCreateParameters.Checked = false; Ok(d); });

            Assert.Equal("Brandwand \u00e4", m.Value(31, "FireRating"));
            Assert.Null(m.Value(31, "Rating"));
            Assert.Contains("1 parameter value(s) written to 1 element(s)", output);
            Assert.Contains("did not already have that Parameter", output);
        }

        [Fact]
        public void SettingsAreSavedAndReadBackOnTheNextOpening()
        {
            var m = new TestModel(Walls);
            object[][] types = { new object[] { 1, "FireRating", "xs:string" }, new object[] { 2, "Thickness", "xs:double" }, new object[] { 3, "Structural", "xs:boolean" } };
            object[][] ids = { new object[] { UniqueId(31), 0 } };
            string db = Db(m, types, ids, new object[] { "String", 0, 1, "F90", null }, new object[] { "Double", 0, 2, 0.3, null },
                new object[] { "Bool", 0, 3, 1, null });
            // The first run saves the edited settings: the Width mapping, Structural off,
            // only-newer on and creation off.
            Run(m, d =>
            {
                Load(d, db);
                Row(d, "Thickness")["parameterNameRevit"].Value = "Width";
                Row(d, "Thickness")["typeRevit"].Value = "Length";
                Row(d, "Structural")["sync"].Value = false;
                d.checkBoxUpdateOnlyNewer.Checked = true;
                d.checkBoxCreateParameters.Checked = false;
                Ok(d);
            });
            // Structural is unchecked, so its database value 1 is not written.
            Assert.Equal("0", m.Value(31, "Structural"));

            // New values: one updated after the first run, one dated before it.
            File.Delete(db);
            // A day ahead, so it is later than the first run's sync time. The 2021 value below is
            // earlier, so only-newer must skip it.
            string later = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd HH:mm:ss");
            Db(m, types, ids, new object[] { "String", 0, 1, "F120", later }, new object[] { "Double", 0, 2, 0.5, "2021-01-01 00:00:00" });
            string path = null, width = null, type = null, lastSync = null, restored = null;
            bool? onlyNewer = null, create = null, structural = null;
            // No Load here: everything read below comes from the config the first run left.
            string output = Run(m, d =>
            {
                path = Ui.Control<TextBox>(d, "textBoxFileNameDb").Text;
                onlyNewer = d.checkBoxUpdateOnlyNewer.Checked;
                create = d.checkBoxCreateParameters.Checked;
                width = (string)Row(d, "Thickness")["parameterNameRevit"].Value;
                type = (string)Row(d, "Thickness")["typeRevit"].Value;
                structural = (bool)Row(d, "Structural")["sync"].Value;
                // lastSync is read only after the row is known to exist; its date should be today,
                // the day of the first run.
                lastSync = Row(d, "FireRating")["lastSync"].Value.ToString();
                // The refresh button restores the saved settings over unsaved edits.
                Row(d, "Thickness")["parameterNameRevit"].Value = "Depth";
                d.checkBoxCreateParameters.Checked = true;
                Ui.Control<Button>(d, "buttonRefresh").PerformClick();
                // The refresh must bring back Width and an unchecked box.
                restored = (string)Row(d, "Thickness")["parameterNameRevit"].Value + " " + d.checkBoxCreateParameters.Checked;
                Ok(d);
            });

            Assert.Equal(db, path);
            Assert.True(onlyNewer);
            Assert.False(create);
            Assert.Equal("Width", width);
            Assert.Equal("Length", type);
            Assert.False(structural);
            Assert.Equal(DateTime.Today, DateTime.Parse(lastSync).Date);
            Assert.Equal("Width False", restored);
            Assert.Equal("F120", m.Value(31, "FireRating"));
            // Width keeps the first run's 0.3 because the 0.5 value is older than the last sync.
            Assert.Equal(0.3 * 3.2808399, m.Get(31).LookupParameter("Width").AsDouble(), 9);
            // Only FireRating is newer, so one value is written to one element.
            Assert.Contains("1 parameter value(s) written to 1 element(s)", output);
        }

        static string Xml(TestModel m, string type, params int[] elements)
        {
            // Builds a minimal repository XML with one string type under key 1. Each element id is
            // used as its own mapping key, mapped to its UniqueId, and its value is "v" plus the
            // id; for example, Xml(m, "Mark", 32) gives element 32 the value v32.
            var x = new StringBuilder("<x><repository><propertyTypeSection><t key=\"1\" name=\"" + type + "\" datatype=\"xs:string\"/></propertyTypeSection><IDMapping>");
            foreach (int e in elements) x.Append("<ID k=\"" + e + "\" v=\"" + UniqueId(e) + "\"/>");
            x.Append("</IDMapping><propertySection>");
            foreach (int e in elements) x.Append("<p refType=\"1\" refID=\"" + e + "\">v" + e + "</p>");
            return m.WriteFile("export.xml", x.Append("</propertySection></repository></x>").ToString());
        }

        [Fact]
        public void AGroupOfAUniqueTypeIsRegroupedAndAGroupTypeWithSeveralInstancesLeftAlone()
        {
            string wall = "category=\"OST_Walls\" group=\"";
            // Group type 50 has one instance, 51, holding walls 32 and 33. Group type 70 has two
            // instances, 71 and 72, each holding one wall.
            var m = new TestModel(
                Element(50, "GroupType", "name=\"Wall Pair\" category=\"OST_IOSModelGroups\"") +
                Element(51, "Group", "category=\"OST_IOSModelGroups\" type=\"50\"") +
                Element(32, "Element", "name=\"Wall 2\" " + wall + "51\"", Param("Mark", "Text", "a")) +
                Element(33, "Element", "name=\"Wall 3\" " + wall + "51\"", Param("Mark", "Text", "b")) +
                Element(70, "GroupType", "name=\"Twin\" category=\"OST_IOSModelGroups\"") +
                Element(71, "Group", "category=\"OST_IOSModelGroups\" type=\"70\"") +
                Element(72, "Group", "category=\"OST_IOSModelGroups\" type=\"70\"") +
                Element(73, "Element", "name=\"Wall 4\" " + wall + "71\"", Param("Mark", "Text", "c")) +
                Element(74, "Element", "name=\"Wall 5\" " + wall + "72\"", Param("Mark", "Text", "d")));
            string xml = Xml(m, "Mark", 32, 33, 73, 74);
            string output = Run(m, d => { Load(d, xml); Ok(d); });

            // Walls in the group of the single-instance type get their values.
            Assert.Equal("v32", m.Value(32, "Mark"));
            Assert.Equal("v33", m.Value(33, "Mark"));
            var group = (Autodesk.Revit.DB.Group)m.Doc.GetElement(m.Get(32).GroupId);
            // The walls still share one group with the old type name, but element 50 itself no
            // longer exists.
            Assert.Equal("Wall Pair", group.GroupType.Name);
            Assert.Equal(m.Get(32).GroupId, m.Get(33).GroupId);
            Assert.Null(m.Get(50));
            // The type with two instances is left alone: values stay, wall 73 stays in group 71,
            // and the output reports why.
            Assert.Equal("c", m.Value(73, "Mark"));
            Assert.Equal("d", m.Value(74, "Mark"));
            Assert.Equal(new Autodesk.Revit.DB.ElementId(71), m.Get(73).GroupId);
            Assert.Contains("more than one instance of the group", output);
        }

        [Fact]
        public void AReadOnlyNestedParameterIsWrittenThroughItsHostFamilyParameter()
        {
            // Handles 45 to 47 are nested in door 42 through superComponent, and each has a
            // read-only Handle Finish. Handle 45 is tied to the door's own Handle Finish, 46 to
            // nothing, and 47 to Door Finish, which only the door's type 41 holds.
            var m = new TestModel(
                Element(40, "Family", "name=\"Door Family\"") +
                Element(41, "FamilySymbol", "name=\"Door 90x210\" category=\"OST_Doors\" family=\"40\" bbox=\"0 0 0 3 0.5 7\"", Param("Door Finish", "Text", "white")) +
                Element(42, "FamilyInstance", "name=\"Door 1\" category=\"OST_Doors\" type=\"41\" point=\"10 0 0\" bbox=\"10 0 0 13 0.5 7\"",
                    Param("Handle Finish", "Text", "steel")) +
                Element(43, "Family", "name=\"Handle Family\"") +
                Element(44, "FamilySymbol", "name=\"Handle A\" category=\"OST_Doors\" family=\"43\" bbox=\"0 0 0 0.5 0.2 0.3\"") +
                Element(45, "FamilyInstance", "name=\"Handle\" category=\"OST_Doors\" type=\"44\" superComponent=\"42\" point=\"12.5 0 3.5\"",
                    Param("Handle Finish", "Text", "steel", "readonly=\"true\" associated=\"Handle Finish\"")) +
                // A second handle elsewhere in the door, whose parameter no host parameter drives.
                Element(46, "FamilyInstance", "name=\"Handle 2\" category=\"OST_Doors\" type=\"44\" superComponent=\"42\" point=\"10.5 0 3.5\"",
                    Param("Handle Finish", "Text", "steel", "readonly=\"true\"")) +
                // A third, driven by a type parameter of the door.
                Element(47, "FamilyInstance", "name=\"Handle 3\" category=\"OST_Doors\" type=\"44\" superComponent=\"42\" point=\"11.5 0 3.5\"",
                    Param("Handle Finish", "Text", "steel", "readonly=\"true\" associated=\"Door Finish\"")));
            string xml = Xml(m, "Handle Finish", 45, 46, 47);
            string output = Run(m, d => { Load(d, xml); Ok(d); });

            // The value for handle 45 is written through the door's parameter, so the door shows
            // it too.
            Assert.Equal("v45", m.Value(45, "Handle Finish"));
            Assert.Equal("v45", m.Value(42, "Handle Finish"));
            // Handles 46 and 47 keep "steel": one associated write is counted, and the message for
            // a handle with no writable host parameter is printed.
            Assert.Equal("steel", m.Value(46, "Handle Finish"));
            Assert.Equal("steel", m.Value(47, "Handle Finish"));
            Assert.Contains("1 associated parameter(s) written.", output);
            Assert.Contains("no writeable associated parameter could be found", output);
        }

        [Fact]
        public void FilesThatCannotBeReadLoadNothingAndAnEmptySelectionWritesNothing()
        {
            var m = new TestModel(Walls);
            string db = Path.Combine(m.Dir, "other.db");
            // A valid SQLite file that lacks the export tables.
            using (var c = new SQLiteConnection("Data Source=" + db)) { c.Open(); Exec(c, "CREATE TABLE Something(Id INTEGER)"); }
            // JSON with domains but no proptypes.
            string json = m.WriteFile("other.json", "{\"domains\":{}}");
            string txt = m.WriteFile("export.txt", "FireRating");
            string xml = Xml(m, "FireRating", 31);
            var loaded = new List<string>();
            string output = Run(m, d =>
            {
                // Each failing load is checked on its own: a missing file, a foreign database,
                // JSON without types, and an unsupported .txt.
                foreach (string f in new[] { Path.Combine(m.Dir, "missing.db"), db, json, txt })
                {
                    Load(d, f);
                    // The path box text plus the row count; "0" means the box stayed empty and the
                    // grid showed no rows.
                    loaded.Add(Ui.Control<TextBox>(d, "textBoxFileNameDb").Text + d.dataGridView1.Rows.Count);
                }
                Load(d, xml);
                // With the only row unchecked, nothing is selected, so OK writes nothing and saves
                // no config.
                Row(d, "FireRating")["sync"].Value = false;
                Ok(d);
            });

            Assert.Equal(new[] { "0", "0", "0", "0" }, loaded);
            Assert.Contains("File not found [" + Path.Combine(m.Dir, "missing.db") + "]", output);
            Assert.Contains("It may be damaged or it was not created by valnevo DESITE MD.", output);
            Assert.Contains("No Property Types found in the JSON file.", output);
            Assert.Contains("No parameters were selected for synchronization.", output);
            Assert.DoesNotContain("Synchronization complete", output);
            Assert.Null(m.Value(31, "FireRating"));
            Assert.False(File.Exists(Path.Combine(m.Dir, "model.desiteCfg.xml")));
        }

        [Fact]
        public void AFailedLoadKeepsTheFileLoadedBefore()
        {
            var m = new TestModel(Walls);
            string json = m.WriteFile("export.json", "{\"proptypes\":{\"12\":{\"name\":\"FireRating\",\"type\":\"xs:string\"}}," +
                "\"domains\":{\"geometry\":[{\"ID\":\"" + UniqueId(31) + "\",\"12\":\"F90\"}]}}");
            string output = Run(m, d =>
            {
                Load(d, json);
                // An empty object, text that is not JSON and an empty .txt all fail to load after
                // a good load; OK must still write the first file's value.
                foreach (string f in new[] { m.WriteFile("other.json", "{}"), m.WriteFile("bad.json", "x"), m.WriteFile("export.txt", "") }) Load(d, f);
                Ok(d);
            });
            Assert.Equal("F90", m.Value(31, "FireRating"));
            Assert.DoesNotContain("type conversions", output);
        }

        [Fact]
        public void ConfigReadsLegacyAttributesAndImportsAnotherModelsSettingsWithoutDatabaseOrDates()
        {
            var m = new TestModel(Walls);
            string xml = Xml(m, "FireRating", 31);
            // Settings from another model. They name a different database and use 1 and 0 as
            // flags. The second entry uses the older form: the datatype has no xs: prefix and
            // there is no Revit type, synchronize flag or date.
            string other = m.WriteFile("other.desiteCfg.xml", "<desiteCfg><desiteDB>" + Path.Combine(m.Dir, "elsewhere.db") + "</desiteDB>" +
                "<syncOnlyNewer>1</syncOnlyNewer><createParameters>0</createParameters><Parameters>" +
                "<Parameter datatype=\"xs:string\" asRevitParam=\"Comments\" asRevitParamType=\"Text\" synchronize=\"0\" lastSynchronized=\"" + new DateTime(2020, 1, 2) + "\">FireRating</Parameter>" +
                "<Parameter datatype=\"double\" asRevitParam=\"Thick\">Thickness</Parameter></Parameters></desiteCfg>");
            Func<string> box = null;
            var rows = new List<string>();
            string path = null;
            Run(m, d =>
            {
                Load(d, xml);
                // Config.checkAndRead needs the dialog's private synchronizer, which is read by
                // reflection.
                var synchronizer = (Synchronizer)typeof(SyncDialog).GetField("_synchronizer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(d);
                // Armed before the import because its message box is modal.
                box = Ui.AnswerMessageBox();
                // What the config button does once a file is chosen.
                Config.checkAndRead(other, d, synchronizer, true);
                path = Ui.Control<TextBox>(d, "textBoxFileNameDb").Text;
                foreach (DataGridViewRow r in d.dataGridView1.Rows)
                    rows.Add(string.Join(" ", r.Cells["parameterNameDesite"].Value, r.Cells["parameterNameRevit"].Value, r.Cells["typeRevit"].Value, r.Cells["sync"].Value, r.Cells["lastSync"].Value));
                TypeRecord legacy = synchronizer.TypeRecordDict["Thickness##xs:double"];
                rows.Add(string.Join(" ", legacy.nameRevit, legacy.typeRevit, legacy.synchronize, legacy.lastSyncDate == DateTime.MinValue));
                // Closing without OK leaves the model unchanged.
                d.Close();
            });

            Assert.StartsWith("Config Import", box());
            Assert.Contains("2 Parameter config sets imported, 1 matching the current DB.", box());
            // The other model's database path is not taken over; the path box keeps the loaded
            // XML.
            Assert.Equal(xml, path);
            // FireRating takes the imported mapping and flag but not the date, so it shows "n/a".
            // Thickness is not in the loaded file and so is not listed. Its record is still kept,
            // with "double" read as xs:double, Number as the type, synchronization on and no date
            // (DateTime.MinValue).
            Assert.Equal(new[] { "FireRating Comments Text False n/a", "Thick Number True True" }, rows);
        }

        static RevitParamHandler Handler(TestModel m)
        {
            // A handler on the model's application that logs into the test folder.
            return new RevitParamHandler(m.CommandData.Application, new LogWriter(m.Doc.PathName, Path.Combine(m.Dir, "x.db"), "v", "test", true));
        }
        static TypeRecord Type(int id, string name, Autodesk.Revit.DB.ParameterType type, string xs = "xs:string")
        {
            // The Desite and Revit names are the same, the type is selected, and the last sync
            // falls after the 2021 values and before the 2023 ones below.
            return new TypeRecord { typeId = id, nameRevit = name, nameDesite = name, typeRevit = type, typeDesite = xs, synchronize = true, lastSyncDate = new DateTime(2022, 1, 1) };
        }
        static ParameterRecord Value(int type, object value, int year, dtype t = dtype.isString)
        {
            // Only the year varies; the update time is January 1 of that year.
            return new ParameterRecord { typeId = type, value = value, type = t, updated = new DateTime(year, 1, 1) };
        }

        [Fact]
        public void UpdateElementWritesEachRunOfATypeOnceAndSkipsWhatIsNotNewer()
        {
            var m = new TestModel(Walls);
            RevitParamHandler h = Handler(m);
            var flags = new ErrorFlags();
            var text = Type(1, "FireRating", Autodesk.Revit.DB.ParameterType.Text);
            var length = Type(2, "Width", Autodesk.Revit.DB.ParameterType.Length, "xs:double");
            var selected = new Hashtable { { 1, text }, { 2, length } };
            // Wall 1 is found twice, by UniqueId and by IFC GUID; Wall 2 by GUID.
            var ids = new List<object> { "a/" + UniqueId(31), 0, ElementGuid(32), 1, Utility.GUID_to_IFCGUID(ElementGuid(31)), 2 };
            // Keyed by the index as a string. Type 3 appears but is not selected, so it is
            // ignored.
            var table = new Dictionary<string, List<ParameterRecord>>
            {
                { "0", new List<ParameterRecord> { Value(1, "A", 2023), Value(1, "B", 2021), Value(1, "", 2021), Value(1, "A", 2021) } },
                { "2", new List<ParameterRecord> { Value(2, 1.0, 2021, dtype.isDouble), Value(2, 2.0, 2021, dtype.isDouble), Value(3, "other", 2023) } },
                { "1", new List<ParameterRecord> { Value(1, "Z", 2021), Value(3, "other", 2023) } }
            };
            var doc = m.Doc;
            Func<int, bool, Hashtable, int> update = (id, newer, sel) => h.updateElement(doc, m.Get(id), ids, table, sel, newer, false, ref flags);

            // Index 0 holds A, B, "" and A, which must become "A | B": the empty value and the
            // repeated A are dropped. Width takes the last of 1.0 and 2.0.
            Assert.Equal(3, update(31, false, selected));
            Assert.Equal("A | B", m.Value(31, "FireRating"));
            Assert.Equal(2.0 * 3.2808399, m.Get(31).LookupParameter("Width").AsDouble(), 9);
            // Differing values for one type set the multipleValues flag.
            Assert.True(flags.multipleValues);

            m.Get(31).LookupParameter("FireRating").Set("old");
            m.Get(31).LookupParameter("Width").Set(0.0);
            // With only-newer on, FireRating is rewritten because its A is from 2023. Every Width
            // value is from 2021, so Width stays 0.
            Assert.Equal(3, update(31, true, selected));
            Assert.Equal("A | B", m.Value(31, "FireRating"));
            Assert.Equal("0", m.Value(31, "Width"));

            Assert.Equal(4, update(32, true, selected));
            // Wall 2's only FireRating, Z, is from 2021, so only-newer skips it.
            Assert.Null(m.Value(32, "FireRating"));
            Assert.Equal(1, update(32, false, new Hashtable { { 2, length } }));
            // The level matches no id, so nothing is done.
            Assert.Equal(0, update(10, false, selected));
            // These are the handler's totals after all the calls above.
            Assert.Equal(3, h.propParamsWritten);
            Assert.Equal(2, h.propElementsAffected);
            h.Dispose();
        }

        [Fact]
        public void UpdateElementTakesARunsNewestTimeAndANullLastValue()
        {
            var m = new TestModel(Walls);
            RevitParamHandler h = Handler(m);
            var flags = new ErrorFlags();
            var selected = new Hashtable { { 1, Type(1, "FireRating", Autodesk.Revit.DB.ParameterType.Text) },
                { 2, Type(2, "Width", Autodesk.Revit.DB.ParameterType.Length, "xs:double") } };
            var table = new Dictionary<string, List<ParameterRecord>> { { "0", new List<ParameterRecord> {
                Value(1, "A", 2023), Value(1, null, 2021), Value(2, 1.0, 2023, dtype.isDouble), Value(2, 2.0, 2021, dtype.isDouble) } } };

            // FireRating gets A from 2023, followed by a null from 2021: the null is expected not
            // to overwrite A. Width's newest time is 2023, later than the last sync, so it is
            // written, taking the run's last value, 2.0.
            Assert.Equal(3, h.updateElement(m.Doc, m.Get(31), new List<object> { UniqueId(31), 0 }, table, selected, true, false, ref flags));
            Assert.Equal("A", m.Value(31, "FireRating"));
            Assert.Equal(2.0 * 3.2808399, m.Get(31).LookupParameter("Width").AsDouble(), 9);
            h.Dispose();
        }

        [Fact]
        public void ValuesAreConvertedToTheRevitParameterType()
        {
            var m = new TestModel(Element(20, "Material", "name=\"Concrete\" category=\"OST_Materials\""));
            RevitParamHandler h = Handler(m);
            var flags = new ErrorFlags();
            const double foot = 3.2808399;
            // The lambdas share one captured flags variable, so each flag assert sees what every
            // earlier call set.
            Func<Autodesk.Revit.DB.ParameterType, object, dtype, double> dbl = (t, v, d) => h.valueToDouble(v, Type(1, "p", t), d, ref flags);
            Func<object, dtype, int> integer = (v, d) => h.valueToInteger(v, Type(1, "p", Autodesk.Revit.DB.ParameterType.YesNo), d, ref flags);
            Func<object, dtype, Autodesk.Revit.DB.ElementId> id = (v, d) => h.valueToElementId(m.Doc, v, Type(1, "p", Autodesk.Revit.DB.ParameterType.Material), d, ref flags);

            // Length scales by the foot factor once, area by its square and volume by its cube; an
            // integer used as a double does not set typeCast.
            Assert.Equal(2.5 * foot, dbl(Autodesk.Revit.DB.ParameterType.Length, 2.5, dtype.isDouble), 9);
            Assert.Equal(1.5 * foot * foot, dbl(Autodesk.Revit.DB.ParameterType.Area, "1.5", dtype.isDouble), 9);
            Assert.Equal(foot * foot * foot, dbl(Autodesk.Revit.DB.ParameterType.Volume, 1L, dtype.isInt), 9);
            Assert.False(flags.typeCast);
            // "1,25" arrives as a string for a Number, so it is parsed with a decimal comma, left
            // unscaled and marked as a type cast.
            Assert.Equal(1.25, dbl(Autodesk.Revit.DB.ParameterType.Number, "1,25", dtype.isString), 9);
            Assert.True(flags.typeCast);
            Assert.Equal(1, integer("True", dtype.isString));
            Assert.Equal(0, integer("false", dtype.isBool));
            Assert.Equal(7, integer(7L, dtype.isInt));
            Assert.False(flags.typeCastFail);
            // "seven" cannot become an integer: the result is 0 and typeCastFail is set.
            Assert.Equal(0, integer("seven", dtype.isString));
            Assert.True(flags.typeCastFail);
            Assert.Equal("12", h.valueToString(12L, Type(1, "p", Autodesk.Revit.DB.ParameterType.Text), dtype.isInt, ref flags));
            Assert.Equal(new Autodesk.Revit.DB.ElementId(20), id("Concrete", dtype.isString));
            // An unknown material name gives a new material element with that name.
            Assert.Equal("Oak", m.Doc.GetElement(id("Oak", dtype.isString)).Name);
            Assert.Equal(new Autodesk.Revit.DB.ElementId(20), id(20L, dtype.isInt));
            // A double cannot be used as an element id, so the result is InvalidElementId.
            Assert.Equal(Autodesk.Revit.DB.ElementId.InvalidElementId, id(1.5, dtype.isDouble));
            h.Dispose();
        }
    }
}
