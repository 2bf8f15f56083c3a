/*
 * Reads property type definitions from a DESITE export (SQLite database, XML or JSON, chosen by
 * file extension) into TypeRecord entries, then writes the values of the selected properties into
 * the elements of the active Revit document. loadFile sets the state that synchronize relies on:
 * the file name, the file type, the id-to-datatype mapping and, for XML and JSON, the parsed
 * content, which synchronize reads a second time for the values. synchronize copies the user's
 * grid choices back onto the records and gathers the values into a dictionary keyed by element
 * index. It then passes each non-type element, and afterwards each group it has collected, to
 * RevitParamHandler inside one transaction. Records are held both in a list in the current file's
 * order and in a dictionary keyed by name and datatype; the dictionary outlives reloads, so
 * earlier user settings are reused.
 */
#define NDEBUG
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml;
using System.Text;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitValnevoPlugin;

namespace RevitSyncProp
{
    public class Synchronizer
    {
        // actual sync data
        private List<TypeRecord> _typeRecList;
        /// <summary>
        /// Keyed by TypeRecord.getKey (name and datatype, not id). Unlike _typeRecList, it is never
        /// cleared, so it still holds records from earlier loads.
        /// </summary>
        private Dictionary<string, TypeRecord> _typeRecDict;

        // data contained in input file
        private UIApplication _uiApp;
        /// <summary>
        /// Taken once in the constructor, so every read and write goes to the document that was
        /// active when the synchronizer was created.
        /// </summary>
        private Document _doc;
        /// <summary>
        /// Set only at the end of a successful loadFile; synchronize opens this file again to read
        /// the property values.
        /// </summary>
        private string _syncFileName;
        /// <summary>
        /// Decides which read branch synchronize takes, so it must match the file in _syncFileName.
        /// </summary>
        private SyncFileType _syncFileType;

        // log
        private LogWriter _logWriter;

        // xml
        private XmlDocument _xmlDocument;

        // JSON
        private DesitePropertyJsonExport _jsonDict;

        // type mapping
        private Dictionary<string, string> _typeMapping;

        /// <summary>
        /// Returns the field itself rather than a copy, so changes made by callers change the
        /// records used by synchronize.
        /// </summary>
        public List<TypeRecord> TypeRecordList
        {
            get { return _typeRecList; }
        }

        public Dictionary<string, TypeRecord> TypeRecordDict
        {
            get { return _typeRecDict; }
        }

        /// <summary>
        /// Requires an active UI document, because its Document is read here.
        /// </summary>
        public Synchronizer(UIApplication uiApp)
        {
            _typeRecList = new List<TypeRecord>();
            _typeRecDict = new Dictionary<string, TypeRecord>();
            _typeMapping = new Dictionary<string, string>();
            _uiApp = uiApp;
            _doc = uiApp.ActiveUIDocument.Document;
        }

        /// <summary>
        /// Empties only the list. _typeRecDict keeps its entries, so the next loadFile still
        /// restores settings stored for matching name and datatype keys.
        /// </summary>
        public void clear()
        {
            this._typeRecList.Clear();
        }

        /// <summary>
        /// Returns false for a missing file, an unrecognised extension or a read failure;
        /// _syncFileName and the file type are only set on success.
        /// </summary>
        public bool loadFile(string filename)
        {
            if (!File.Exists(filename))
            {
                TaskDialog.Show("File not found", "File not found [" + filename + "]");
                return false;
            }

            // determine file type by extension
            SyncFileType syncFileType;
            // The comparison is case-sensitive, so an extension such as ".XML" gives Unknown and
            // loadFile returns false.
            switch (Path.GetExtension(filename))
            {
                case ".db":
                    syncFileType = SyncFileType.Database;
                    break;
                case ".xml":
                    syncFileType = SyncFileType.Xml;
                    break;
                case ".json":
                    syncFileType = SyncFileType.Json;
                    break;
                default:
                    syncFileType = SyncFileType.Unknown;
                    break;
            }

            // A new mapping for every load, so type ids from an earlier file cannot give datatypes to
            // a new file's properties; it replaces the old one only when the load succeeds.
            Dictionary<string, string> typeMapping = new Dictionary<string, string>();
            
            // this is the desite data we will try to put into the UI so the user can select what we should synchronize
            // they are stored as triples <typeId><name><datatype>, so
            // Triples[3n]   = <typeId>
            // Triples[3n+1] = <name>
            // Triples[3n+2] = <datatype>
            List<object> Triples = new List<object>();

            // reading is handled different, depending on file type
            if (syncFileType == SyncFileType.Database)
            {
                // Disposed by hand on both the failure and the success path, because no using
                // block wraps it.
                SQLiteReader sqliteReader;
                sqliteReader = new SQLiteReader(filename);

                try
                {
                    // The query returns one flat list with three values per row (Id, Name,
                    // Datatype), which is the same layout the Triples list expects.
                    Triples = sqliteReader.sendListQuery("SELECT Id, Name, Datatype FROM PropertyTypes;");
                }
                catch
                {
                    // The catch covers only the query; after the dialog the reader is disposed and
                    // the load fails without changing any state.
                    TaskDialog.Show("DB Error", "Error reading the database file.\nIt may be damaged or it was not created by valnevo DESITE MD.");
                    sqliteReader.Dispose();
                    return false;
                }

                sqliteReader.Dispose();
            }
            else if (syncFileType == SyncFileType.Xml)
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // CloseInput lets the reader close the underlying file when the using block ends.
                settings.CloseInput = true;

                using (var reader = XmlReader.Create(filename, settings))
                {
                    // Kept in the field because synchronize reads its propertySection and
                    // IDMapping later, with no second parse.
                    _xmlDocument = new XmlDocument();
                    _xmlDocument.Load(reader);
                }

                // A file that has no repository or propertyTypeSection yields no triples. The load
                // still succeeds, with an empty type list.
                XmlNode repository = _xmlDocument.DocumentElement.SelectSingleNode("repository");
                if (repository != null)
                {
                    XmlNode propertyTypeSection = repository.SelectSingleNode("propertyTypeSection");
                    if (propertyTypeSection != null)
                    {
                        foreach (XmlNode propertyTypeNode in propertyTypeSection.ChildNodes)
                        {
                            // A node without a key, name or datatype attribute makes the
                            // Attributes lookup return null, which throws out of loadFile. A
                            // repeated key makes typeMapping.Add throw as well.
                            string propTypeIdStr = propertyTypeNode.Attributes["key"].InnerText;
                            string propTypeName = propertyTypeNode.Attributes["name"].InnerText;
                            string propTypeType = propertyTypeNode.Attributes["datatype"].InnerText;

                            Triples.Add(propTypeIdStr);
                            Triples.Add(propTypeName);
                            Triples.Add(propTypeType);
                            //there is no guarantee that the we find all mappings defined in properties. to make sure we find all of them
                            typeMapping.Add(propTypeIdStr, propTypeType);
                        }
                    }
                }
            }
            else if (syncFileType == SyncFileType.Json)
            {
                // (ensures that the right encoding (ANSI, codepage 1252) will be used) 
                using (StreamReader sr = new StreamReader(filename, Encoding.GetEncoding(1252)))
                {
                    // The whole file is read into memory, because JavaScriptSerializer
                    // deserializes from a string.
                    string jsonString = sr.ReadToEnd();

                    // part 1 - the type mapping will be loaded into _jsonDict.proptypes
                    var jsc = new System.Web.Script.Serialization.JavaScriptSerializer();
                    // Lifts the serializer's length limit, so large exports are not rejected
                    // because of their size.
                    jsc.MaxJsonLength = Int32.MaxValue;

                    DesitePropertyJsonExport jsonDict;
                    try
                    {
                        // Parse errors are turned into a dialog and a false result; _jsonDict
                        // keeps its previous value.
                        jsonDict = jsc.Deserialize<DesitePropertyJsonExport>(jsonString);
                    }
                    catch (Exception ex)
                    {
                        TaskDialog.Show("JSON Parse Error", "Error reading the JSON file.\nIt may be damaged, too large, or it was not created by valnevo DESITE MD.");
                        return false;
                    }
                    // A null result or an empty proptypes map counts as a failed load.
                    if (jsonDict == null || jsonDict.proptypes == null || jsonDict.proptypes.Count == 0)
                    {
                        TaskDialog.Show("JSON Parser", "No Property Types found in the JSON file.");
                        return false;
                    }
                    // Stored only after the check above passes; synchronize later reads its
                    // domains.geometry list for the property values.
                    _jsonDict = jsonDict;

                    foreach (KeyValuePair<string, PropertyType> proptype in _jsonDict.proptypes)
                    {
                        Triples.Add(proptype.Key);
                        Triples.Add(proptype.Value.name);
                        Triples.Add(proptype.Value.type);
                        // The key is the type id as a string, the same form synchronize uses for
                        // its lookups with the JSON property keys.
                        typeMapping.Add(proptype.Key, proptype.Value.type);
                    }

                    //NOTE: part 2 properties might be loaded later; see code that handles syncfiletype JSON
                }
            }
            else
            {
                // Unknown extension: nothing has been changed, so the previous file's state stays
                // in place.
                return false;
            }

            // what we already have
            foreach (TypeRecord tr in _typeRecList)
            {
                // Saves the current records, including edits that synchronize copied from the
                // grid, before the list is cleared, so a reload can restore them.
                _typeRecDict[tr.getKey()]=tr;
            }
            
            // what we got from the new file
            _typeRecList.Clear();
            // Steps through the triples three at a time. Entries whose datatype is "deleted" are
            // skipped and get no record.
            for (int i = 0; i < Triples.Count; i+=3)
            {
                TypeRecord newType = new TypeRecord();

                // skip those that were no longer defined in DESITE, therefore marked as deleted on the desktop client
                if ( (Triples[i + 2] as string) == "deleted" )
                    continue;

                newType.typeDesite = Triples[i+2] as string;
                // The Revit type is derived from the DESITE datatype string; users can change it
                // later in the grid.
                newType.typeRevit = Utility.xsToRevitType(Triples[i+2] as string);
                // The id must be numeric; a value that cannot be converted throws out of loadFile.
                newType.typeId = Convert.ToInt32(Triples[i]);
                newType.synchronize = true;
                newType.lastSyncDate = DateTime.MinValue;
                // At first the Revit parameter name is the same as the DESITE name.
                newType.nameDesite = newType.nameRevit = Triples[i + 1] as string;
                
                // update to the appropriate args
                if (_typeRecDict.ContainsKey(newType.getKey()))
                {
                    // An earlier record with the same name and datatype takes the place of the new
                    // one, so its sync flag, Revit name, Revit type and last sync date are kept.
                    // Only the id comes from the new file. Example: a type "Width" that had id 12
                    // and now has id 40 keeps its old record with typeId set to 40.
                    int typeId = newType.typeId;
                    newType = _typeRecDict[newType.getKey()];
                    newType.typeId = typeId;
                }
                else
                {
                    // First time this name and datatype are seen, so the new record is stored with
                    // its defaults (synchronize on, never synced).
                    _typeRecDict.Add(newType.getKey(), newType);
                }

                _typeRecList.Add(newType);
            }

            // File name, file type and mapping are replaced together, so synchronize never pairs a
            // new mapping with an old file.
            _syncFileName = filename;
            _syncFileType = syncFileType;
            _typeMapping = typeMapping;
            return true;
        }

        /// <summary>
        /// Synchronizes parameters from a DataGridView with data from an external source.
        /// </summary>
        /// <param name="dataGridView">The DataGridView containing parameter data to synchronize.</param>
        /// <param name="progressBar">Progress bar for UI feedback.</param>
        /// <param name="updateOnlyNewer">If true, only updates elements with newer data.</param>
        /// <param name="createParameters">If true, creates parameters that do not exist yet.</param>
        /// <returns>True if synchronization succeeded, false otherwise.</returns>
        public bool synchronize(System.Windows.Forms.DataGridView dataGridView, ProgressBar progressBar, bool updateOnlyNewer, bool createParameters)
        {
            // Only an empty name stops the run here.
            if (this._syncFileName == "")
                return false;

            var errorFlags = new ErrorFlags();

            // The Revit version and build are passed to the log writer for its header.
            var appName = this._uiApp.Application.VersionName + "; " + this._uiApp.Application.VersionBuild;

            // Each run opens its own log, which showCompletionMessageBox later offers to open.
            _logWriter = new LogWriter(_doc.PathName, this._syncFileName, appName, "Parameter Synchronization", true);

            _logWriter.WriteLine("Revit file: " + _doc.PathName);
            _logWriter.WriteLine("DESITE file: " + this._syncFileName);

            // Maps typeId to its TypeRecord for the selected types only. Hashtable.Add throws if
            // two selected records have the same typeId.
            Hashtable selected = new Hashtable();
            // The grid may be sorted, so its "ori" column holds each row's original list index.
            // The do-while scans from row 0 until ori equals i. Example: if record 2 is shown in
            // row 0, j stops at 0. If no row matches, Rows[j] runs past the end and throws.
            for (int i = 0; i < _typeRecList.Count; i++)
            {
                int j = -1;
                do
                {
                    j++;
                } while (Convert.ToInt32(dataGridView.Rows[j].Cells["ori"].Value) != i);

                _typeRecList[i].synchronize = Convert.ToBoolean(dataGridView.Rows[j].Cells["sync"].Value);

                string revitParamName = dataGridView.Rows[j].Cells["parameterNameRevit"].Value as string;
                // Turns the type name shown in the grid back into a ParameterType.
                ParameterType revitParamType = RevitTypes.getTypeByName(dataGridView.Rows[j].Cells["typeRevit"].Value.ToString());
                // A new Revit name or type resets lastSyncDate to MinValue, so the type is treated
                // as never synchronized.
                if (_typeRecList[i].nameRevit != revitParamName || _typeRecList[i].typeRevit != revitParamType)
                {
                    _typeRecList[i].nameRevit = revitParamName;
                    _typeRecList[i].typeRevit = revitParamType;
                    _typeRecList[i].lastSyncDate = DateTime.MinValue;
                }
                
                if (_typeRecList[i].synchronize)
                    selected.Add(_typeRecList[i].typeId, _typeRecList[i]);

                // Copies the edits into the dictionary so they survive the next loadFile.
                _typeRecDict[_typeRecList[i].getKey()] = _typeRecList[i];
            }

            // Returns before any values are read. The log file has already been created at this
            // point.
            if (selected.Count == 0)
            {
                TaskDialog.Show("Nothing selected", "No parameters were selected for synchronization.");
                _logWriter.WriteLine("No parameters selected for synchronization");
                return false;
            }

            RevitParamHandler revitParamHandler = new RevitParamHandler(this._uiApp, _logWriter);
            // Maps an element index (as a string) to all of its parameter records. attObjectList
            // holds flat pairs of element id followed by index.
            Dictionary<string, List<ParameterRecord>> objectIDs = new Dictionary<string, List<ParameterRecord>>();

            _logWriter.WriteLine("--");
            _logWriter.WriteLine("START SYNCHRONIZATION");
            _logWriter.WriteLine("--");
            _logWriter.WriteLine("READ DATA");
            _logWriter.WriteLine("--");

            List<object> attObjectList = new List<object>();
            if (_syncFileType == SyncFileType.Database)
            {
                SQLiteReader sqliteReader = new SQLiteReader(this._syncFileName);
                try
                {
                    // One flat list of pairs, ObjID then ObjIndex, in the same order the XML and
                    // JSON paths use.
                    attObjectList = sqliteReader.sendListQuery("SELECT ObjID, ObjIndex FROM ObjID_ObjIndex;");

                    List<object> parameters = new List<object>();
                    // Each query returns six columns, the last being a constant dtype code, so
                    // rows from all seven tables share one layout of six values. ORDER BY applies
                    // only within each table.
                    parameters.AddRange(sqliteReader.sendListQuery("SELECT ObjIndex,TypeID,bValue,Created,Updated," + (int)dtype.isBool + " FROM PropertyBool ORDER BY TypeID;"));
                    parameters.AddRange(sqliteReader.sendListQuery("SELECT ObjIndex,TypeID,dateValue,Created,Updated," + (int)dtype.isString + " FROM PropertyDate ORDER BY TypeID;"));
                    parameters.AddRange(sqliteReader.sendListQuery("SELECT ObjIndex,TypeID,dtValue,Created,Updated," + (int)dtype.isString + " FROM PropertyDateTime ORDER BY TypeID;"));
                    parameters.AddRange(sqliteReader.sendListQuery("SELECT ObjIndex,TypeID,dValue,Created,Updated," + (int)dtype.isDouble + " FROM PropertyDouble ORDER BY TypeID;"));
                    parameters.AddRange(sqliteReader.sendListQuery("SELECT ObjIndex,TypeID,lValue,Created,Updated," + (int)dtype.isInt + " FROM PropertyLong ORDER BY TypeID;"));
                    parameters.AddRange(sqliteReader.sendListQuery("SELECT ObjIndex,TypeID,sValue,Created,Updated," + (int)dtype.isString + " FROM PropertyString ORDER BY TypeID;"));
                    parameters.AddRange(sqliteReader.sendListQuery("SELECT ObjIndex,TypeID,uValue,Created,Updated," + (int)dtype.isURI + " FROM PropertyURI ORDER BY TypeID;"));

                    // The maximum is the count of values, not rows, which is why the progress goes
                    // up by 6 for each row. Rows with a null value skip the increment, so the bar
                    // can end below its maximum.
                    progressBar.Maximum = parameters.Count;
                    progressBar.Value = 0;
                    progressBar.Visible = true;

                    for (int i = 0; i < parameters.Count; i += 6)
                    {
                        // Null values are skipped, so they add no record and do not clear anything
                        // on the element.
                        object value = parameters[i + 2];
                        if (value == null)
                            continue;

                        ParameterRecord pr = new ParameterRecord();
                        pr.value = value;
                        pr.typeId = Convert.ToInt32(parameters[i + 1]);
                        string s_created;
                        string s_updated;
                        s_created = parameters[i + 3].ToString();
                        s_updated = null;
                        if (parameters[i + 4] != null)
                            s_updated = parameters[i + 4].ToString();
                        // When Updated is empty, the Created time is used as the update date.
                        if (string.IsNullOrEmpty(s_updated))
                            pr.updated = Convert.ToDateTime(s_created);
                        else
                            pr.updated = Convert.ToDateTime(s_updated);
                        // Comes from the constant sixth column, so the type follows the table the
                        // row came from and not the type definitions.
                        pr.type = (dtype)Convert.ToInt32(parameters[i + 5]);

                        // assign parameter to its element
                        string ObjectID = Convert.ToString(parameters[i]);
                        // Keyed by ObjIndex converted to a string, which is the same key form the
                        // XML and JSON paths use.
                        if (!objectIDs.ContainsKey(ObjectID))
                        {
                            objectIDs.Add(ObjectID, new List<ParameterRecord>());
                        }

                        objectIDs[ObjectID].Add(pr);

                        progressBar.Value = progressBar.Value + 6;
                    }

                    progressBar.Visible = false;
                }
                finally
                {
                    // Disposes the reader even if a query or a conversion throws; the exception
                    // still leaves synchronize.
                    sqliteReader.Dispose();
                }
            }
            else if (_syncFileType == SyncFileType.Xml)
            {
                var repository = _xmlDocument.DocumentElement.SelectSingleNode("repository");

                if (repository != null)
                {
                    // XML values carry no timestamps of their own, so every value gets the file's
                    // last write time as its update date.
                    DateTime lastWriteTime = File.GetLastWriteTime(this._syncFileName);

                    // create dictionary of index-to-id first
                    XmlNode IDMapping = repository.SelectSingleNode("IDMapping");
                    if (IDMapping != null)
                    {
                        foreach (XmlNode IDMap in IDMapping.ChildNodes)
                        {
                            // In IDMapping, "k" is the element index and "v" is the element id.
                            string elementIdx = IDMap.Attributes["k"].InnerText;
                            string elementID = IDMap.Attributes["v"].InnerText;

                            // Stored as id then index, the pair order of the other paths.
                            attObjectList.Add(elementID);
                            attObjectList.Add(elementIdx);
                        }
                    }

                    XmlNode propertySection = repository.SelectSingleNode("propertySection");
                    if (propertySection != null)
                    {
                        // One step for each child node, counted whether or not a record is made
                        // from it.
                        progressBar.Maximum = propertySection.ChildNodes.Count;
                        progressBar.Value = 0;
                        progressBar.Visible = true;

                        foreach (XmlNode property in propertySection.ChildNodes)
                        {
                            string propValue = property.InnerText;

                            if (propValue != null)
                            {
                                ParameterRecord pr = new ParameterRecord();
                                pr.value = propValue;
                                pr.updated = lastWriteTime;
                                // refType is the type id. It must be present and numeric,
                                // otherwise the property throws out of synchronize.
                                string propRefType = property.Attributes["refType"].InnerText;
                                pr.typeId = Convert.ToInt32(propRefType);

                                // Ids missing from the mapping keep ParameterRecord's default
                                // type. A datatype that setTypeFromString does not know is logged
                                // and, as the log line says, treated as a string.
                                if (_typeMapping.ContainsKey(propRefType))
                                {
                                    var datatype = _typeMapping[propRefType];
                                    if (!pr.setTypeFromString(datatype))
                                    {
                                        _logWriter.WriteLine("WARNING unknown data type '" + datatype + "' will be interpreted as STRING");
                                    }
                                }

                                // refID is the element index, the same key as "k" in IDMapping.
                                string elementIdx = property.Attributes["refID"].InnerText;

                                // assign parameter to its element
                                if (!objectIDs.ContainsKey(elementIdx))
                                {
                                    objectIDs.Add(elementIdx, new List<ParameterRecord>());
                                }

                                objectIDs[elementIdx].Add(pr);
                            }

                            progressBar.Value = progressBar.Value + 1;
                        }

                        progressBar.Visible = false;
                    }
                }
            }
            else if (_syncFileType == SyncFileType.Json)
            {
                // As for XML, the file's last write time becomes the update date of every value.
                DateTime lastWriteTime = File.GetLastWriteTime(this._syncFileName);

                // No geometry entries means there are no values; the run ends after the log has
                // been opened.
                if (_jsonDict.domains.geometry.Count == 0)
                {
                    TaskDialog.Show("JSON Parser", "No Properties found in the JSON file.");
                    return false;
                }

                progressBar.Maximum = _jsonDict.domains.geometry.Count;
                progressBar.Value = 0;
                progressBar.Visible = true;

                for (int i = 0; i < _jsonDict.domains.geometry.Count; i++)
                {
                    // Each entry maps property type ids (as strings) to values, together with the
                    // "ID" and "Name" entries.
                    Dictionary<string, object> props = _jsonDict.domains.geometry[i];

                    // create dictionary of index-to-id first
                    string elementID = props["ID"].ToString();
                    // The entry's position in the list acts as its element index. It is stored as
                    // a string key in objectIDs but as an int in attObjectList.
                    string elementIdx = i.ToString();

                    attObjectList.Add(elementID);
                    attObjectList.Add(i);

                    foreach (KeyValuePair<string, object> prop in props)
                    {
                        string key = prop.Key;
                        if (key == "ID" || key == "Name")
                        {
                            continue;
                        }

                        Int32 keyId;
                        try
                        {
                            // Keys that are not integers, for example other descriptive fields,
                            // are skipped by the catch below.
                            keyId = Convert.ToInt32(key);
                        }
                        catch
                        {
                            continue;
                        }

                        ParameterRecord pr = new ParameterRecord();

                        // The value keeps the type the deserializer gave it; only the datatype tag
                        // comes from the mapping.
                        pr.value = prop.Value;
                        pr.typeId = keyId;
                        pr.updated = lastWriteTime;

                        if (_typeMapping.ContainsKey(key))
                        {
                            var datatype = _typeMapping[key];

                            if (!pr.setTypeFromString(datatype))
                            {
                                _logWriter.WriteLine("WARNING unknown data type '" + datatype + "' will be interpreted as STRING");
                            }
                        }

                        // assign parameter to its element
                        if (!objectIDs.ContainsKey(elementIdx))
                        {
                            objectIDs.Add(elementIdx, new List<ParameterRecord>());
                        }

                        objectIDs[elementIdx].Add(pr);
                    }

                    progressBar.Value = progressBar.Value + 1;
                }

                progressBar.Visible = false;
            }
            
            // collect unique ids of elements
            var collector = new FilteredElementCollector(_doc).WhereElementIsNotElementType();
            IList<Element> elements = collector.ToElements();

            HashSet<String> UniqueIDs = new HashSet<string>();
            // Elements with no category, and those whose category name contains "onstraint" (so
            // both "Constraints" and "constraints" match), are left out.
            foreach (Element e in elements)
            {
                // suppress missing categories, e.g., Constraints
                if (e.Category != null && !e.Category.Name.Contains("onstraint"))
                    UniqueIDs.Add(e.UniqueId.ToString());
            }

            // Groups reported by updateElement are collected here and handled after all ungrouped
            // elements.
            HashSet<string> UniqueIDs_Groups = new HashSet<string>();

            // The maximum counts elements only. Each newly found group takes one step back, and
            // the group pass adds it again. Example: with 100 elements and one group, the element
            // loop ends at 99 and the group pass brings the bar to 100.
            progressBar.Maximum = UniqueIDs.Count;
            progressBar.Value = 0;
            progressBar.Visible = true;
                            
            _logWriter.WriteLine("UNGROUPED ELEMENTS");
            _logWriter.WriteLine("--");

            int counter = 0;
            // start transaction (valnevo :)
            using (Transaction tr = new Transaction(_doc, "valnevo Plugin: Parameter Synchronization"))
            {
                // All writes of both passes happen in this one transaction; returning before
                // Commit disposes it and rolls back the changes of this run.
                tr.Start();

                foreach (string uniqueId in UniqueIDs)
                {
                    progressBar.Value = progressBar.Value + 1;

                    // The unique ids come from the document itself, so a null here is only logged
                    // and the element is skipped.
                    Element e = _doc.GetElement(uniqueId);

                    if (e == null)
                    {
                        _logWriter.WriteLine("ERROR while iterating over the project's elements: UNKNOWN GUID " + uniqueId);
                    }
                    else if (e.Category != null)
                    {
                        int result = -1;
                        try
                        {
                            // A result of 2 makes the code look up the element's group and queue
                            // it for the group pass.
                            result = revitParamHandler.updateElement(_doc, e, attObjectList, objectIDs, selected,
                                updateOnlyNewer, createParameters, ref errorFlags);
                        }
                        catch (Exception ex)
                        {
                            // Any exception from one element aborts the whole run. It is logged
                            // with the element name, id and unique id.
                            _logWriter.WriteLine("ERROR processing element '" + e.Name + " (" + e.Id + ")' - " + uniqueId + " - ABORTING");
                            _logWriter.WriteLine("CAUGHT EXCEPTION: " + ex.ToString());
                            Output.box("An unexpected Error occurred; process aborted. \nCheck log for details! \n" + this._logWriter.getLogFileName(), "ERROR");
                            return false;
                        }
                        
                        if (result == 2)
                        {
                            var group = _doc.GetElement(e.GroupId) as Group;
                            // HashSet.Add returns false for a group already queued, so each group
                            // is queued and counted once.
                            if (group != null && UniqueIDs_Groups.Add(group.UniqueId.ToString()))
                            {
                                progressBar.Value = progressBar.Value - 1;
                            }
                        }

                        // After every 201 elements, DoEvents lets the form handle pending
                        // messages, such as repainting the progress bar.
                        if (++counter > 200)
                        {
                            System.Windows.Forms.Application.DoEvents();
                            counter = 0;
                        }
                    }
                }

                _logWriter.WriteLine("--");
                _logWriter.WriteLine(revitParamHandler.propParamsWritten + " parameters written to " + revitParamHandler.propElementsAffected + " elements");

                _logWriter.WriteLine("--");
                _logWriter.WriteLine("GROUPED ELEMENTS");
                _logWriter.WriteLine("--");

                // Runs only after every ungrouped element has been handled, still inside the same
                // transaction.
                foreach (string uniqueId in UniqueIDs_Groups)
                {
                    Group group = _doc.GetElement(uniqueId) as Group;

                    if (group == null)
                    {
                        _logWriter.WriteLine("ERROR: Failed to fetch group! - " + uniqueId);
                    }
                    else
                    {
                        // Uses the same index map, value map and selection as the element pass,
                        // and can set more error flags.
                        revitParamHandler.updateGroup(_doc, group, attObjectList, objectIDs, selected,
                            updateOnlyNewer, createParameters, ref errorFlags);

                        progressBar.Value = progressBar.Value + 1;
                    }
                }

                // Everything written so far is saved in one step.
                tr.Commit();
            }


            // Parameters that the handler put aside for nested family instances are written after
            // the main transaction has been committed.
            if (revitParamHandler.hasDelayedFamilyInstanceProperties())
            {
                _logWriter.WriteLine("--");
                _logWriter.WriteLine("NESTED FAMILY INSTANCE PARAMETERS");
                _logWriter.WriteLine("--");

                revitParamHandler.handleDelayedFamilyInstanceParameters(_doc, ref errorFlags);

                _logWriter.WriteLine(revitParamHandler.propAssociatedParamsWritten + " associated parameters written");
                _logWriter.WriteLine("--");
            }

            _logWriter.WriteLine("--");
            _logWriter.WriteLine("FINISHED SYNCHRONIZATION");
            // The totals include both the ungrouped and the grouped pass.
            _logWriter.WriteLine(revitParamHandler.propParamsWritten + " parameters written to " + revitParamHandler.propElementsAffected + " elements");
            _logWriter.WriteLine(revitParamHandler.propAssociatedParamsWritten + " associated parameters written");
            
            // dispose
            revitParamHandler.Dispose();

            progressBar.Visible = false;
            progressBar.Value = 0;

            // The dialog blocks until it is closed; only after that are the sync dates updated.
            this.showCompletionMessageBox(revitParamHandler.propParamsWritten, revitParamHandler.propElementsAffected, revitParamHandler.propAssociatedParamsWritten, errorFlags);
            
            // update sync date
            this.updateLastSyncDate();

            return true;
        }

        /// <summary>
        /// The counts go into the main instruction. Each set error flag adds a warning paragraph to
        /// the content.
        /// </summary>
        private void showCompletionMessageBox(int paramsWritten, int elementsAffected, int associatedParamsWritten, ErrorFlags errorFlags)
        {
            TaskDialog dialog = new TaskDialog("Synchronization complete");
            dialog.MainInstruction = Convert.ToString(paramsWritten) + " parameter value(s) written to " + Convert.ToString(elementsAffected) + " element(s) in the Revit document.";

            string content = "";
            if (associatedParamsWritten > 0)
                content = Convert.ToString(associatedParamsWritten) + " associated parameter(s) written. " + "\n\n";
            if (errorFlags.multipleValues == true)
                content += "WARNING:\nSome parameters could not be written properly because they belong to child elements that do not exist in the Revit project as separate entities. " + "\n\n";
            if (errorFlags.missingParameter == true)
                content += "WARNING:\nParameter values have not been written to elements that did not already have that Parameter (option to create new Parameters was not set). " + "\n\n";
            if (errorFlags.group == true)
                content += "WARNING:\nParameter values have not been written to grouped elements when there was more than one instance of the group. " + "\n\n";
            if (errorFlags.nestedGroup == true)
                content += "WARNING:\nParameter values have not been written to grouped elements when the group was nested or an array. " + "\n\n";
            if (errorFlags.readOnly == true)
                content += "WARNING:\nParameter values have not been written to Read-Only elements when no writeable associated parameter could be found. " + "\n\n";
            if (errorFlags.typeCast == true)
                content += "WARNING:\nThere have been data type conversions. " + "\n\n";
            if (errorFlags.typeCastFail == true)
                content += "WARNING:\nSome Parameter values have not been written because type conversions failed. " + "\n\n";

            char[] charsToTrim = { '\n', ' ' };
            content = content.TrimEnd(charsToTrim);

            dialog.MainContent = content;

            char nbsp = '\u00A0';
            // Spaces become non-breaking and each backslash gets spaces around it, so the dialog
            // wraps a long path only at its separators.
            string logFile = _logWriter.getLogFileName().Replace(' ', nbsp).Replace("\\", " \\ ");
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "See log for details", logFile);
            dialog.CommonButtons = TaskDialogCommonButtons.Close;

            TaskDialogResult tResult = dialog.Show();
            if (TaskDialogResult.CommandLink1 == tResult)
            {
                // Opens the log file with the program the system associates with its type.
                Process.Start(_logWriter.getLogFileName());
            }
        }

        /// <summary>
        /// Gives every selected type in the current list the same timestamp. Unselected types, and
        /// records that are only in the dictionary, keep their old dates.
        /// </summary>
        private void updateLastSyncDate()
        {
            DateTime syncDate = DateTime.Now;
            foreach (TypeRecord paramInfo in _typeRecList)
            {
                if (paramInfo.synchronize == true)
                {
                    paramInfo.lastSyncDate = syncDate;
                }
            }
        }
    }
}
