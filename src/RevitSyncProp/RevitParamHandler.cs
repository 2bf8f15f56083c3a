/*
 * Writes property values from an external table into Revit element parameters and counts the
 * writes. The constructor swaps the application's shared parameter file for an empty temporary
 * file, which createProjectParameter fills with new definitions, and Dispose restores the original
 * path and deletes that file, so each instance should be disposed. updateElement finds an
 * element's records, merges runs for the same type and hands each value to setRevitParameter,
 * which converts it through the valueTo methods. Read-only values on family instances are queued
 * for handleDelayedFamilyInstanceParameters, and updateGroup ungroups a group so its members can
 * be written, then regroups them.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitValnevoPlugin;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Linq;

namespace RevitSyncProp
{
    /// <summary>
    /// Owns the temporary shared parameter file and the queue of delayed read-only writes; as an
    /// IDisposable it can sit in a using block, which restores the original shared parameter file
    /// even when writing throws.
    /// </summary>
    public class RevitParamHandler : IDisposable
    {
        /// <summary>
        /// Scale factor for converted numbers: valueToDouble multiplies Length values by it once,
        /// Area values by its square and Volume values by its cube, so a length of 2 becomes
        /// 6.5616798.
        /// </summary>
        const double _FOOT = 3.2808399;
        UIApplication _uiApp;
        /// <summary>
        /// Shared parameter file path that was active before construction; Dispose writes it back.
        /// </summary>
        string _oriFile;
        /// <summary>
        /// Unique empty file in the temp folder that serves as the shared parameter file while this
        /// object lives.
        /// </summary>
        string _tempFile;
        LogWriter _logWriter;
        /// <summary>
        /// Every category that allows bound parameters, gathered in the constructor;
        /// createProjectParameter binds each new parameter to all of them. The field is static, so
        /// each new handler replaces the set for all instances.
        /// </summary>
        static CategorySet _cats;
        /// <summary>
        /// Read-only parameters on family instances, filled by setRevitParameter and consumed by
        /// handleDelayedFamilyInstanceParameters.
        /// </summary>
        HashSet<FamilyInstanceParameterRecord> _delayedFamilyInstanceParams = new HashSet<FamilyInstanceParameterRecord>();

        /// <summary>
        /// True while at least one read-only family instance write is waiting for
        /// handleDelayedFamilyInstanceParameters.
        /// </summary>
        public bool hasDelayedFamilyInstanceProperties()
        {
            return (_delayedFamilyInstanceParams.Count != 0);
        }
        /// <summary>
        /// Counts setRevitParameter calls that set a value and returned true.
        /// </summary>
        public int propParamsWritten { get; private set; }
        /// <summary>
        /// Counts elements for which updateElement wrote at least one parameter and returned 3.
        /// </summary>
        public int propElementsAffected { get; private set; }
        /// <summary>
        /// Counts read-only values written through an associated family parameter by
        /// handleDelayedFamilyInstanceParameters.
        /// </summary>
        public int propAssociatedParamsWritten { get; private set; }

        /// <summary>
        /// Constructor, see Dispose() destructor
        /// </summary>
        /// <param name="app"></param>
        /// <param name="log"></param>
        public RevitParamHandler(UIApplication app, LogWriter log)
        {
            _uiApp = app;
            // Read before anything changes so Dispose can put it back.
            _oriFile = _uiApp.Application.SharedParametersFilename;

            _cats = new CategorySet();
            // Only categories of the active document whose AllowsBoundParameters is true are
            // collected, so every binding made later covers all categories that can take a project
            // parameter.
            foreach (Category cat in _uiApp.ActiveUIDocument.Document.Settings.Categories)
            {
                if (cat.AllowsBoundParameters) 
                {
                    _cats.Insert(cat);
                }
            }
            // The name is the temp folder path plus cptemp, the 32 hex digits of the Guid in N
            // format, and .txt.
            _tempFile = Path.Combine(Path.GetTempPath(), "cptemp" + Guid.NewGuid().ToString("N") + ".txt");
            using (File.Create(_tempFile))
            {
                // We need to close the newly created file in order to be able to use it
                // in the next step. 
                // Guid ensures there are no leftover files from other program runs
            }
            // From here on OpenSharedParameterFile, as used by createProjectParameter, works on
            // the temporary file, so the definition groups it creates never reach the user's file.
            _uiApp.Application.SharedParametersFilename = _tempFile;
            _logWriter = log;
            propParamsWritten = 0;
            propElementsAffected = 0;
        }
        /// <summary>
        /// Restores the saved shared parameter file path, then deletes the temporary file together
        /// with every definition group written into it.
        /// </summary>
        public void Dispose()
        {
            _uiApp.Application.SharedParametersFilename = _oriFile;
            File.Delete(_tempFile);
        }


        /// <summary>
        /// Creates/extends Parameter binding for category and assigns category
        /// </summary>
        /// <param name="app"></param>
        /// <param name="tr"></param>
        /// <param name="cat"></param>
        /// <param name="group"></param>
        /// <param name="instanceParameter"></param>
        /// <returns>Wether parameter has been created or not</returns>
        public bool createProjectParameter(UIApplication app, TypeRecord tr, Category cat, BuiltInParameterGroup group, bool instanceParameter)
        {
            // Returns false without creating anything when the document already binds a definition
            // with the same name and parameter type, when the new definition is invalid, or when
            // any step throws; a definition with the same name but another type does not block
            // creation.
            try
            {
                BindingMap map = app.ActiveUIDocument.Document.ParameterBindings;
                DefinitionBindingMapIterator itTest = map.ForwardIterator();
                // Reset places the iterator before the first binding so MoveNext visits all of
                // them.
                itTest.Reset();

                while (itTest.MoveNext()) { // iterate over parameters
                    Definition def = itTest.Key;

                    if (def != null && def.Name == tr.nameRevit && def.ParameterType == tr.typeRevit)
                    {
                        _logWriter.WriteLine("WARNING: Trying to create Parameter Type '" + tr.nameRevit + " (" + tr.typeRevit + ")' a second time!");
                        return false;
                    }
                }

                // Each call creates a new group in the temporary file; the Guid suffix keeps the
                // group names distinct between calls.
                DefinitionGroup defGroup = _uiApp.Application.OpenSharedParameterFile()
                                   .Groups.Create("TemporaryDefintionGroup" + Guid.NewGuid().ToString("N"));

                // Visible set to true lets the parameter appear in the user interface.
                ExternalDefinitionCreationOptions opt = new ExternalDefinitionCreationOptions(tr.nameRevit, tr.typeRevit);
                opt.Visible = true;
                Definition definition = defGroup.Definitions.Create(opt) as ExternalDefinition;
                if (!definition.IsValidObject)
                {
                    _logWriter.WriteLine("WARNING: Creation of Parameter Type '" + tr.nameRevit + "' failed because of invalid ExternalDefinition");
                    return false;
                }
                Binding bind = null;
                // The binding covers the whole static category set from the constructor;
                // instanceParameter chooses an instance or a type binding, and setRevitParameter
                // always asks for an instance binding.
                if (instanceParameter)
                {
                    bind = app.Application.Create.NewInstanceBinding(_cats);
                }
                else
                {
                    bind = app.Application.Create.NewTypeBinding(_cats);
                }
                // Success is reported once Insert returns without throwing.
                map.Insert(definition, bind, group);
            }
            catch (Exception ex)
            {
                _logWriter.WriteLine("ERROR: Creation of Parameter Type '" + tr.nameRevit + "' failed!");
                _logWriter.WriteLine("CAUGHT EXCEPTION: " + ex.ToString());
                return false;
            }
            return true;
        }


        /// <summary>
        /// Walks the list of parameters with a given name, assigns the value if type matches
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="element"></param>
        /// <param name="tr"></param>
        /// <param name="pvalue"></param>
        /// <param name="ptype"></param>
        /// <param name="createNewParameter"></param>
        /// <param name="errorFlags"></param>
        /// <returns></returns>
        public bool setRevitParameter(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Element element, TypeRecord tr, object pvalue, dtype ptype, bool createNewParameter, ref ErrorFlags errorFlags)
        {
            // A null value writes nothing and returns false without touching errorFlags.
            if (pvalue == null) 
            {
                return false;
            }
            // Only parameters with the record's name and its Revit parameter type count; a
            // same-named parameter of another type is ignored.
            List<Parameter> pList = getRevitParameterList(element,tr);
            if (pList.Count == 0) 
            {
                // Without permission to create, a missing parameter sets missingParameter and logs
                // the value that was dropped.
                if (!createNewParameter) 
                {
                    _logWriter.WriteLine("WARNING: Element '" + element.Name + " (" + element.Id + ")' does not have the Parameter '" + tr.nameRevit + " (" + tr.typeRevit + ")'; Value '" + pvalue.ToString() + "' not written!");
                    errorFlags.missingParameter = true;
                    return false;
                }
                // Create the param in the same group as standard valnevo parameters to not disturb it's placement
                BuiltInParameterGroup group = BuiltInParameterGroup.INVALID;
                string logstr = "Element '" + element.Name + " (" + element.Id + ")' does not have the Parameter '" + tr.nameRevit + " (" + tr.typeRevit + ")', creating it in group ";
                // Only cpiFitMatchKey is placed in Identity Data; every other name keeps INVALID,
                // which the log reports as the Other group.
                if (tr.nameRevit != "cpiFitMatchKey")
                {
                    logstr += "'Other'";
                }
                else {
                    group = BuiltInParameterGroup.PG_IDENTITY_DATA;
                    logstr += "'Identity Data'";
                }
                _logWriter.WriteLine(logstr);
                // Whether creation worked shows in the second lookup: if the list is still empty,
                // the write loop below runs zero times and false is returned.
                createProjectParameter(_uiApp, tr, element.Category, group, true);
                pList = getRevitParameterList(element, tr);
            }
            bool readonlyWriting = false;
            // One read-only match blocks the write for all matches, and false is returned. On a
            // family instance the value is queued for handleDelayedFamilyInstanceParameters; on
            // any other element readOnly is flagged and an error logged.
            foreach (Parameter param in pList)
            {
                if (param.IsReadOnly)
                {
                    FamilyInstance fInst = element as FamilyInstance;
                    if (fInst != null)
                    {
                        FamilyInstanceParameterRecord record = new FamilyInstanceParameterRecord();
                        record.param = param;
                        record.fInst = fInst;
                        record.ptype = ptype;
                        record.pvalue = pvalue;
                        record.tr = tr;
                        if (!_delayedFamilyInstanceParams.Contains(record))
                        {
                            _delayedFamilyInstanceParams.Add(record);
                        }
                        _logWriter.WriteLine("NOTE: Parameter '" + tr.nameRevit + "' on FamilyInstance '" + element.Name + " (" + element.Id + ")' is Read Only - Writing delayed");
                    }
                    else
                    {
                        errorFlags.readOnly = true;
                        _logWriter.WriteLine("ERROR: Parameter '" + tr.nameRevit + "' on Element '" + element.Name + " (" + element.Id + ")' is Read Only!");
                    }
                    readonlyWriting = true;
                }
            }
            if (readonlyWriting)
            {
                return false;
            }
            else
            {
                bool paramSet=false;
                // Every match receives the same value, converted according to the record's Revit
                // type rather than the incoming dtype, so a string can reach a double parameter
                // through valueToDouble. paramSet holds the result of the last parameter set,
                // which decides both the return value and the counter.
                foreach (Parameter param in pList)
                {
                    if (tr.typeRevitIsDouble())
                    {
                        double dvalue = this.valueToDouble(pvalue, tr, ptype, ref errorFlags);
                        paramSet = param.Set(dvalue);
                    }
                    if (tr.typeRevitIsInteger())
                    {
                        int ivalue = this.valueToInteger(pvalue, tr, ptype, ref errorFlags);
                        paramSet = param.Set(ivalue);
                    }
                    if (tr.typeRevitIsString())
                    {
                        string svalue = this.valueToString(pvalue, tr, ptype, ref errorFlags);
                        paramSet = param.Set(svalue);
                    }
                    if (tr.typeRevitIsElementId())
                    {
                        ElementId evalue = this.valueToElementId(doc, pvalue, tr, ptype, ref errorFlags);
                        // An invalid id from valueToElementId, such as for a non-Material text
                        // value or a failed Material.Create, is not written.
                        if (evalue == null || evalue == ElementId.InvalidElementId)
                        {
                            paramSet = false;
                        }
                        else
                        {
                            paramSet = param.Set(evalue);
                        }
                    }
                }
                if (paramSet)
                {
                    propParamsWritten++;
                }
                return paramSet;
            }
        }

        /// <summary>
        /// Converts a value into a double
        /// </summary>
        /// <param name="pvalue"></param>
        /// <param name="tr"></param>
        /// <returns></returns>
        public double valueToDouble(object pvalue, TypeRecord tr, dtype ptype, ref ErrorFlags errorFlags)
        {
            // Integer and double input converts without a warning; anything else flags typeCast
            // but is still parsed.
            if (ptype != dtype.isDouble && ptype != dtype.isInt)
            {
                errorFlags.typeCast = true;
                _logWriter.WriteLine("WARNING: Type cast on property '" + tr.nameRevit + "' : " + "Value '" + pvalue.ToString() + "' was converted from " + tr.typeDesite + " to Double (" + tr.typeRevit + ")");
            }
            double dval = 0.0;
            try
            {
                NumberStyles styles = (NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowTrailingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands | NumberStyles.AllowCurrencySymbol);
                decimal dtemp;

                CultureInfo preferredCulture;
                // The decimal separator is guessed from the text: with a dot the invariant culture
                // reads it, otherwise German formatting reads a comma as decimal point. For
                // example '1,5' parses to 1.5, and '1,234.5' parses to 1234.5 under the invariant
                // culture with thousands allowed.
                if (pvalue.ToString().Contains("."))
                {
                    preferredCulture = CultureInfo.InvariantCulture;
                }
                else
                {
                    preferredCulture = CultureInfo.CreateSpecificCulture("de-DE");
                }
                // Parsing goes through decimal, so text beyond decimal's range makes TryParse
                // return false and falls through to the next attempt.
                if (decimal.TryParse(pvalue.ToString(), styles, preferredCulture, out dtemp))
                {
                    dval = (double)dtemp;
                }
                else
                {
                    preferredCulture = CultureInfo.CurrentCulture;
                    if (decimal.TryParse(pvalue.ToString(), styles, preferredCulture, out dtemp))
                    {
                        dval = (double)dtemp;
                    }
                    else
                    {
                        dval = Convert.ToDouble(pvalue);
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the result stays 0.0, which the scaling below keeps at 0.
                errorFlags.typeCastFail = true;
                _logWriter.WriteLine("ERROR: Type cast to Double has FAILED for value '" + pvalue.ToString() + "', writing 0.0 instead!");
                _logWriter.WriteLine("CAUGHT EXCEPTION: " + ex.ToString());
            }
            // Length, Area and Volume are scaled by _FOOT to the first, second and third power; an
            // area of 2 becomes 2 × 3.2808399² ≈ 21.528.
            if (tr.typeRevit == ParameterType.Length)
            {
                dval = dval * _FOOT;
            }
            if (tr.typeRevit == ParameterType.Area)
            {
                dval = dval * _FOOT * _FOOT;
            }
            if (tr.typeRevit == ParameterType.Volume)
            {
                dval = dval * _FOOT * _FOOT * _FOOT;
            }
            return dval;
        }

        /// <summary>
        /// Converts a value into an integer
        /// </summary>
        /// <param name="pvalue"></param>
        /// <param name="tr"></param>
        /// <returns></returns>
        public int valueToInteger(object pvalue, TypeRecord tr, dtype ptype, ref ErrorFlags errorFlags)
        {
            // Integer and boolean input converts silently; other types flag typeCast.
            if (ptype != dtype.isInt && ptype!=dtype.isBool)
            {
                errorFlags.typeCast = true;
                _logWriter.WriteLine("WARNING: Type cast on property '" + tr.nameRevit + "' : " + "Value '" + pvalue.ToString() + "' was converted from " + tr.typeDesite + " to Integer (" + tr.typeRevit + ")");
            }
            int ival = 0;
            try
            {
                // Boolean text matches regardless of case, so 'True' gives 1 and 'FALSE' gives 0;
                // anything else goes to Convert.ToInt32, which rounds a double 3.7 to 4 but throws
                // on the text '3.7'.
                if (pvalue.ToString().ToLower() == "false")
                {
                    ival = 0;
                }
                else if (pvalue.ToString().ToLower() == "true")
                {
                    ival = 1;
                }
                else
                {
                    ival = Convert.ToInt32(pvalue);
                }
            }
            catch (Exception ex)
            {
                // Any conversion failure, overflow included, leaves 0 and sets typeCastFail.
                errorFlags.typeCastFail = true;
                _logWriter.WriteLine("ERROR: Type cast to Integer has FAILED for value '" + pvalue.ToString() + "', writing 0 instead!");
                _logWriter.WriteLine("CAUGHT EXCEPTION: " + ex.ToString());
            }
            return ival;
        }

        /// <summary>
        /// Converts a value into a string
        /// </summary>
        /// <param name="pvalue"></param>
        /// <param name="tr"></param>
        /// <returns></returns>
        public string valueToString(object pvalue, TypeRecord tr, dtype ptype, ref ErrorFlags errorFlags)
        {
            // String and URI input passes through without a warning; any other type flags typeCast
            // before Convert.ToString formats it with the current culture.
            if (ptype != dtype.isString && ptype != dtype.isURI)
            {
                errorFlags.typeCast = true;
                _logWriter.WriteLine("WARNING: Type cast on property '" + tr.nameRevit + "' : " + "Value '" + pvalue.ToString() + "' was converted from " + tr.typeDesite + " to String (" + tr.typeRevit + ")");
            }
            return Convert.ToString(pvalue);
        }

        /// <summary>
        /// Converts a value into an ElementId i.e. Material. If a Material with given name does not
        /// exist yet, one is created.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="pvalue"></param>
        /// <param name="tr"></param>
        /// <param name="ptype"></param>
        /// <param name="errorFlags"></param>
        /// <returns>ElementId of Material</returns>
        public ElementId valueToElementId(Document doc, object pvalue, TypeRecord tr, dtype ptype, ref ErrorFlags errorFlags)
        {
            // typeCast records whether either branch produced an id; a value matching neither
            // branch stays InvalidElementId and is reported as a failure.
            bool typeCast = false;
            ElementId evalue = ElementId.InvalidElementId;

            if (ptype == dtype.isString)
            {
                
                // Only Material parameters accept a name: the document's materials are scanned for
                // an exact, case-sensitive name match, and the first match wins.
                if (tr.typeRevit == ParameterType.Material)
                {
                    FilteredElementCollector fec = new FilteredElementCollector(doc);
                    FilteredElementCollector Materials = fec.WherePasses(new ElementClassFilter(typeof(Material)));
                    foreach (Element e in Materials)
                    {
                        if (e.Name == pvalue.ToString())
                        {
                            evalue = e.Id;
                            typeCast = true;
                            break;
                        }
                    }
                    // With no match, a material of that name is created; if creation throws, the
                    // id stays invalid and the failure is logged below.
                    if (!typeCast)
                    {
                        try
                        {
                            // if Material with given name does not exist, create it
                            evalue = Material.Create(doc, pvalue.ToString());
                            typeCast = true;
                        }
                        catch (Exception)
                        {
                            evalue = ElementId.InvalidElementId;
                            typeCast = false;
                        }
                    }
                }
            }
            
            // Integer input becomes an element id as given; the element it names is not looked up.
            if(ptype == dtype.isInt)
            {
                int ival = valueToInteger(pvalue, tr, ptype, ref errorFlags);
                evalue = new ElementId(ival);
                typeCast = true;
            }

            // A successful conversion also sets the typeCast flag and logs a warning; a failure
            // sets typeCastFail instead.
            if (typeCast)
            {
                errorFlags.typeCast = true;
                _logWriter.WriteLine("WARNING: Type cast on property '" + tr.nameRevit + "' : " + "Value '" + pvalue.ToString() + "' was converted from " + tr.typeDesite + " to ElementId (" + tr.typeRevit + ")");
            }
            else
            {
                errorFlags.typeCastFail = true;
                _logWriter.WriteLine("WARNING: Type cast FAILED for property '" + tr.nameRevit + "' : " + "Value '" + pvalue.ToString() + "' could not be converted to ElementId (" + tr.typeRevit + ") - skipping!");
            }
            
            return evalue;
        }

        /// <summary>
        /// Returns all parameters with same name from an element
        /// </summary>
        /// <param name="element"></param>
        /// <param name="tr"></param>
        /// <returns></returns>
        public List<Parameter> getRevitParameterList(Autodesk.Revit.DB.Element element, TypeRecord tr)
        {
            // Empty when the element has no parameter of that name or none of the record's
            // parameter type; several same-named parameters of the matching type are all kept.
            List<Parameter> pList = new List<Parameter>();
            IList<Parameter> pListUnfiltered = element.GetParameters(tr.nameRevit);
            foreach (Parameter p in pListUnfiltered)
            {
                if (p.Definition.ParameterType == tr.typeRevit)
                {
                    pList.Add(p);
                }
            }
            return pList;
        }

        /// <param name="doc"></param>
        /// <param name="element"></param>
        /// <param name="objID"></param>
        /// <param name="parameterTable"></param>
        /// <param name="idToTypeRecord"></param>
        /// <param name="checkLastSynchronization"></param>
        /// <param name="createNewParameter"></param>
        /// <param name="errorFlags"></param>
        /// <returns>0 = NOT FOUND, 1 = SKIPPED, 2 = ERROR GROUPED, 3 = WRITTEN, 4 = NOTHING WRITTEN</returns>
        public int updateElement(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Element element, List<object> objID, Dictionary<string, List<ParameterRecord>> parameterTable, Hashtable idToTypeRecord, bool checkLastSynchronization, bool createNewParameter, ref ErrorFlags errorFlags)
        {
            int paramsWritten = 0;
            // The element is matched under three spellings of its identity: the UniqueId, and the
            // GUID and IFC GUID that Utility derives from it.
            String id = element.UniqueId.ToString();
            String guid = Utility.UniqueID_to_GUID(id);
            String ifcGuid = Utility.GUID_to_IFCGUID(guid);
            // An empty conversion is replaced by a marker because Contains with an empty string is
            // true for every entry, which would match the element against the whole list.
            if (guid == "")
            {
                guid = "###ERROR###";
            }
            if (ifcGuid == "")
            {
                ifcGuid = "###ERROR###";
            }

            List<int> objIndex = new List<int>();
            // objID is read in pairs: an identifier string at each even index, followed by the key
            // of that object's records in parameterTable. Matching is by substring, so an entry
            // only has to contain one of the three identities. An element matching several pairs
            // gets all their records merged.
            for (int i = 0; i < objID.Count; i += 2)
            {
                if ((objID[i] as String).Contains(id) || (objID[i] as String).Contains(guid) || (objID[i] as String).Contains(ifcGuid))
                {
                    int ind = Convert.ToInt32(objID[i + 1]);
                    objIndex.Add(ind);
                }
            }
            // 0 means no entry named this element.
            if (objIndex.Count == 0)
            {
                return 0;
            }

            List<ParameterRecord> prec = getParamRecList(objIndex, parameterTable);
            bool skipped = true;
            string lastSuccessfulOperation = "";
            HashSet<string> concatenatedStringSet = new HashSet<string>();
            DateTime paramConcatenatedUpdateTime = DateTime.MinValue;
            // Records are walked in order; consecutive records with the same typeId form a run for
            // one parameter, and only the last record of a run leads to a write. Records of one
            // type that are not adjacent are written separately, one after the other.
            for (int prind = 0; prind < prec.Count; prind++)
            {
                // Records whose typeId is missing from idToTypeRecord are ignored; if all of them
                // are, the element counts as skipped.
                if (idToTypeRecord.ContainsKey(prec[prind].typeId))
                {
                    skipped = false;
                    // An element inside a group is left untouched and reported with 2; updateGroup
                    // runs this method on members only after UngroupMembers.
                    if (doc.GetElement(element.GroupId) is Group)
                    {
                        return 2;
                    }
                    TypeRecord tr = (TypeRecord)idToTypeRecord[prec[prind].typeId];
                    // Not the last record of its run: its update time feeds the run's newest time,
                    // and a differing next value marks multiple values.
                    if (prec.Count > prind + 1 && prec[prind].typeId == prec[prind+1].typeId)
                    {
                        if (prec[prind].updated > paramConcatenatedUpdateTime)
                        {
                            paramConcatenatedUpdateTime = prec[prind].updated;
                        }
                        if (!object.Equals(prec[prind].value, prec[prind + 1].value))
                        {
                            // multipleValues is flagged only when the run would be written, that
                            // is when dates are not checked or the newest time so far is after the
                            // type's last synchronization.
                            if (!checkLastSynchronization || paramConcatenatedUpdateTime > tr.lastSyncDate)
                            {
                                errorFlags.multipleValues = true;
                            }
                            String multipleString;
                            // Differing string values are collected for concatenation; other types
                            // only log that the last value wins. The run's last record joins the
                            // set in the write branch.
                            if (prec[prind].type == dtype.isString && prec[prind].value != null)
                            {
                                concatenatedStringSet.Add(Convert.ToString(prec[prind].value));
                                multipleString = "WARNING: Multiple values for parameter '" + tr.nameRevit + "' on element '" + element.Name + " (" + element.Id + ")' - " + "strings concatenated";
                            }
                            else {
                                multipleString = "WARNING: Multiple values for parameter '" + tr.nameRevit + "' on element '" + element.Name + " (" + element.Id + ")' - " + "ONLY LAST VALUE USED";
                            }
                            // An identical warning directly repeating the previous one is not
                            // logged again.
                            if (multipleString != lastSuccessfulOperation)
                            {
                                _logWriter.WriteLine(multipleString);
                            }
                            lastSuccessfulOperation = multipleString;
                        }
                    }
                    else
                    {
                        object value;
                        // A non-empty set means the run had differing strings: the last value
                        // joins it, duplicates collapse, null or empty entries are dropped and the
                        // rest are joined with ' | '. For a run 'A', 'B', 'A' the set holds A and
                        // B, and the written text joins the two, e.g. 'A | B'.
                        if (concatenatedStringSet.Count > 0)
                        {
                            concatenatedStringSet.Add(Convert.ToString(prec[prind].value));
                            String s = "";
                            foreach (string value_string in concatenatedStringSet)
                            {
                                if (!string.IsNullOrEmpty(value_string))
                                {
                                    s += value_string + " | ";
                                }
                            }
                            // Removes the trailing ' | '; the length test covers a set of only
                            // empty strings, where s stays empty.
                            if (s.Length > 3)
                            {
                                s = s.Remove(s.Length - 3, 3);
                            }
                            value = s;
                            // Clearing keeps the next run from inheriting these strings.
                            concatenatedStringSet.Clear();
                            if (prec[prind].updated > paramConcatenatedUpdateTime)
                            {
                                paramConcatenatedUpdateTime = prec[prind].updated;
                            }
                        }
                        else
                        {
                            value = prec[prind].value;
                            if (prec[prind].updated > paramConcatenatedUpdateTime)
                            {
                                paramConcatenatedUpdateTime = prec[prind].updated;
                            }
                        }
                        // With date checking on, a run whose newest update is not after the type's
                        // last synchronization is logged and skipped; otherwise only a true result
                        // from setRevitParameter counts as written.
                        if (checkLastSynchronization && paramConcatenatedUpdateTime <= tr.lastSyncDate)
                        {
                            _logWriter.WriteLine("Parameter skipped: '" + tr.nameRevit + "', " + "value '" + value + "' NOT written to element '" + element.Name + " (" + element.Id + ")' - Last Update: "+ paramConcatenatedUpdateTime + ", Last Synchronization: " + tr.lastSyncDate);
                        }
                        else if (setRevitParameter(doc, element, tr, value, prec[prind].type, createNewParameter, ref errorFlags))
                        {
                            _logWriter.WriteLine("Parameter written: '" + tr.nameRevit + "', " + "value '" + value + "' written to element '" + element.Name + " (" + element.Id + ")'");
                            paramsWritten++;
                        }
                        // Resets the newest-time tracker so the next run starts from
                        // DateTime.MinValue.
                        paramConcatenatedUpdateTime = DateTime.MinValue;
                    }
                }
            }
            // 1 when no record had a known type, 3 when at least one parameter was written, which
            // also counts the element as affected, otherwise 4.
            if (skipped)
            {
                return 1;
            }
            if (paramsWritten > 0)
            {
                propElementsAffected++;
                return 3;
            }
            return 4;
        }

        /// <summary>
        /// Returns a list of <List>[ParameterRecord]s for the elements with the given indices
        /// </summary>
        /// <param name="objIndex"></param>
        /// <param name="parameterTable"></param>
        public List<ParameterRecord> getParamRecList(List<int> objIndex, Dictionary<string, List<ParameterRecord>> parameterTable)
        {
            // Records are appended in the order of objIndex; indices without an entry in the table
            // are skipped, and a repeated index adds its records again.
            List<ParameterRecord> prec = new List<ParameterRecord>();
            foreach (int ind in objIndex)
            {
                if (parameterTable.ContainsKey(ind.ToString()))
                {
                    prec.AddRange(parameterTable[ind.ToString()]);
                }
            }
            return prec;
        }

        /// <summary>
        /// let a group temporary dissolve for the parameter writing process
        /// the process of remaking a group in Revit API imply an id change. therefore all groups should be mapped to their locations before and mapped a new after they have been remade.
        /// </summary>
        /// <remarks>
        /// removes parameters group and remakes the group afterwards
        /// </remarks>
        /// 
        /// <param name="doc"></param>
        /// <param name="group"></param>
        /// <param name="objID"></param>
        /// <param name="parameterTable"></param>
        /// <param name="idToTypeRecord"></param>
        /// <param name="checkLastSynchronization"></param>
        /// <param name="createNewParameter"></param>
        /// <param name="errorFlags"></param>
        public void updateGroup(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Group group, List<object> objID, Dictionary<string, List<ParameterRecord>> parameterTable, Hashtable idToTypeRecord, bool checkLastSynchronization, bool createNewParameter, ref ErrorFlags errorFlags)
        {
            String groupName = group.Name;
            String groupId = group.Id.ToString();
            
            ICollection<ElementId> collection = group.GetMemberIds();
            // Nothing is done for an empty group.
            if (collection.Count == 0) return; // empty group
           
            GroupType groupType = group.GroupType;
            string groupTypeName = groupType.Name;
            // A group type used by more than one group is refused, flagged and logged before
            // anything is ungrouped.
            bool groupTypeIsUnique = (groupType.Groups.Size == 1);

if (!groupTypeIsUnique)
{
    errorFlags.group = true;
    _logWriter.WriteLine("WARNING: No parameters are written to elements in group '" + groupName + " (" + groupId + ")' because there is more than one instance of this Group Type!");
   return;
}

            // A group that sits inside another group is refused.
            if (!group.GroupId.Equals(ElementId.InvalidElementId))
            {
                errorFlags.nestedGroup = true;
                _logWriter.WriteLine("WARNING: No parameters are written to elements in group '" + groupName + " (" + groupId + ")' because it is a nested group!");
                return;
            }
            // A member that is a group, a grid or a family instance makes the whole group refused,
            // so nothing in it is written.
            foreach (ElementId id in collection)
            {
                bool isNestedGroup = doc.GetElement(id) is Autodesk.Revit.DB.Group;
                bool isGrid = doc.GetElement(id) is Autodesk.Revit.DB.Grid;
                bool isFamilyInstance = doc.GetElement(id) is Autodesk.Revit.DB.FamilyInstance;

                if (isNestedGroup || isGrid || isFamilyInstance)
                {
                    errorFlags.nestedGroup = true;
                    _logWriter.WriteLine("WARNING: No parameters are written to elements in group '" + groupName + " (" + groupId + ")' because it is a nested group or an Array!");
                    return;
                }
            }

            // start group revitization
            // remember max param writtings
            int previousParamsWritten = propParamsWritten;
            // Counter values from before ungrouping are kept so they can be restored.
            int previousElementsAffected = propElementsAffected;

            // ungroup grouped members
            collection = group.UngroupMembers();
            _logWriter.WriteLine("Group dissolved: '" + groupName + " (" + groupId + ")'");
            // write to every member of the group
            foreach (ElementId memberInGroup in collection)
            {
                // The members are now free-standing, so updateElement no longer returns 2 for
                // them; its return code is not used here, while its counters grow as usual.
                Element elem = doc.GetElement(memberInGroup);
                updateElement(doc, elem, objID, parameterTable, idToTypeRecord, checkLastSynchronization, createNewParameter, ref errorFlags);
            }
            
            // creates a group with recently written on elements again and give it back to the same variety
            Group grp = doc.Create.NewGroup(collection);
            // NewGroup builds a new group and a new group type from the same members, both with
            // new ids.
            GroupType regrouped = grp.GroupType;
            // The old type is deleted and the new type takes over its name, so the regrouped
            // members show under the former type name.
            if (groupTypeIsUnique)
            {
                doc.Delete(groupType.Id);
                regrouped.Name = groupTypeName;
            }
            else
            {
                try
                {
                    grp.GroupType = groupType;
                    doc.Delete(regrouped.Id);
                }
                catch
                {
                }
                finally { 
                    // notify group problem
                    errorFlags.group = true;
                    // revert max param writings
                    propParamsWritten = previousParamsWritten;
                    propElementsAffected = previousElementsAffected;
                }
            }

            // A regrouped object that is not valid is reported as an error, and the method ends
            // without the created-group log line.
            if (!grp.IsValidObject)
            {
                _logWriter.WriteLine("ERROR recreating the group!");
                return;
            }
            _logWriter.WriteLine("Group created: '" + grp.Name + " (" + grp.Id + ")'");
        }

        /// <summary>
        /// Writes delayed nested FamilyInstance parameters
        /// This must be done inside the FamilyDocument (so the parameter is actually writable), iterate to the superComponent
        /// and write the parameter of the superComponents parameter having an associated parameter containing the sought parameter.
        /// e.g. a valnevo_prop_guid can not be set because it is read only in a nested Door, but instead the valnevo_prop_guid
        /// of the respective insert (having a Host FamilyInstance) is written, is ideally of same type and has an associated parameter
        /// containing our parameter
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="errorFlags"></param>
        public void handleDelayedFamilyInstanceParameters(Document doc, ref ErrorFlags errorFlags)
        {
            // Returns at once when nothing was queued.
            if (_delayedFamilyInstanceParams.Count == 0) return;

            // Everything runs inside one transaction group; each write attempt below gets its own
            // nested group and transaction, and Assimilate at the end merges the kept ones into a
            // single undo entry.
            using (TransactionGroup transactionGroup = new TransactionGroup(doc))
            {
                transactionGroup.Start("valnevo plugin: Parameter Sync. Nested Families");
                
                HashSet<FamilyParameter> associatedParameters = new HashSet<FamilyParameter>();
                
                foreach (FamilyInstanceParameterRecord record in _delayedFamilyInstanceParams)
                {
                    associatedParameters.Clear();
                    
                    double dvalue = 0.0;
                    int ivalue = 0;
                    string svalue = "";
                    
                    // Only double, integer and string types get a converted value; for other Revit
                    // types all three keep their defaults, no Set branch below runs, and no write
                    // succeeds.
                    if(record.tr.typeRevitIsDouble()) 
                        dvalue = valueToDouble(record.pvalue, record.tr, record.ptype, ref errorFlags);
                    if(record.tr.typeRevitIsInteger())
                        ivalue = valueToInteger(record.pvalue, record.tr, record.ptype, ref errorFlags);
                    if(record.tr.typeRevitIsString())
                        svalue = valueToString(record.pvalue, record.tr, record.ptype, ref errorFlags);
                    
                    // A parameter that already shows the target value is logged and skipped.
                    if(parameterHasValue(record.tr, record.param, dvalue, ivalue, svalue))
                    {
                        _logWriter.WriteLine("SKIPPING: '" + record.tr.nameRevit + "', " + "value '" + record.pvalue + "' NOT written to element '" + record.fInst.Name + " (" + record.fInst.Id + ")' - value is up to date");
                        continue;
                    }

                    // Climbs the SuperComponent links to the outermost family instance, which
                    // arrInst and superInst then both name; for an instance with no family
                    // instance above it the loop runs zero times.
                    FamilyInstance arrInst = record.fInst;
                    FamilyInstance superInst = arrInst.SuperComponent as FamilyInstance;
                    while (superInst != null)
                    {
                        arrInst = superInst;
                        superInst = arrInst.SuperComponent as FamilyInstance;
                    }
                    superInst = arrInst;

                    // EditFamily opens the outermost instance's family as a separate family
                    // document, which is closed without saving when no candidate is found and
                    // after the candidates are tried.
                    Document famDoc = doc.EditFamily(superInst.Symbol.Family);
                    foreach (FamilyParameter famParam in famDoc.FamilyManager.Parameters)
                    {
                        foreach (Parameter assocParam in famParam.AssociatedParameters)
                        {
                            // A family parameter is a candidate when one of its associated
                            // parameters has the read-only parameter's id, sits on a family
                            // instance with the same symbol name and an almost equal symbol
                            // bounding box, and lies at the same offset as the queued instance;
                            // the offset tells apart copies of one nested type.
                            if (record.param.Id == assocParam.Id)
                            {
                                FamilyInstance assocInst = assocParam.Element as FamilyInstance;
                                if (assocInst != null)
                                {
                                    if (record.fInst.Symbol.Name == assocInst.Symbol.Name)
                                    {
                                        BoundingBoxXYZ bbMine = record.fInst.Symbol.get_BoundingBox(null);
                                        BoundingBoxXYZ bbOther = assocInst.Symbol.get_BoundingBox(null);
                                        if (bbMine.Min.IsAlmostEqualTo(bbOther.Min) && bbMine.Max.IsAlmostEqualTo(bbOther.Max))
                                        {
                                            // mineDif measures the queued instance from the
                                            // minimum of its super component's bounding box,
                                            // otherDif measures the associated instance from the
                                            // minimum of the outermost symbol's bounding box; the
                                            // two must be almost equal.
                                            LocationPoint mineLoc = record.fInst.Location as LocationPoint;
                                            XYZ minePt = mineLoc.Point;
                                            XYZ mineSup = record.fInst.SuperComponent.get_BoundingBox(null).Min;
                                            XYZ mineDif = minePt.Subtract(mineSup);

                                            LocationPoint otherLoc = assocParam.Element.Location as LocationPoint;
                                            XYZ otherPt = otherLoc.Point;
                                            XYZ otherSup = superInst.Symbol.get_BoundingBox(null).Min;
                                            XYZ otherDif = otherPt.Subtract(otherSup);

                                            if (mineDif.IsAlmostEqualTo(otherDif) && !associatedParameters.Contains(famParam))
                                            {
                                                associatedParameters.Add(famParam);
                                            }
                                        }
                                    }
                                }
                            }
                         }
                    }

                    // Without a candidate the value cannot be reached: readOnly is flagged and the
                    // family document closed before the next record.
                    if (associatedParameters.Count == 0)
                    {
                        _logWriter.WriteLine("ERROR: '" + record.tr.nameRevit + "', " + "value '" + record.pvalue + "' NOT written to element '" + record.fInst.Name + " (" + record.fInst.Id + ")' - Read-Only and no associated Family Parameter found!");
                        errorFlags.readOnly = true;
                        famDoc.Close(false);
                        continue;
                    }

                    bool success = false;
                    int asscIndex = 1;
                    // Candidates are tried in set order until one works; each attempt writes the
                    // parameter of the same name on the outermost instance.
                    foreach (FamilyParameter assocParam in associatedParameters)
                    {
                        IList<Parameter> paramList = arrInst.GetParameters(assocParam.Definition.Name);

                        // An ambiguous name is skipped, and so is a name the top-level instance does
                        // not have, e.g. a type parameter, so paramList[0] below always exists.
                        if (paramList.Count > 1)
                        {
                            _logWriter.WriteLine("ERROR: '" + record.tr.nameRevit + "' on element '" + record.fInst.Name + " (" + record.fInst.Id + ")' is ambiguous!");
                            continue;
                        }
                        if (paramList.Count == 0) continue;

                        Parameter assocProxyParam = paramList[0];
                        // The nested group wraps the transaction so that a write which commits but
                        // does not reach the nested parameter can still be undone by rolling back
                        // the group.
                        using (TransactionGroup transactionGroup2 = new TransactionGroup(doc))
                        {
                            transactionGroup2.Start("nested transaction group");
                            using (Transaction transaction = new Transaction(doc))
                            {
                                transaction.Start("Assigned Parameter Transaction");

                                if (record.tr.typeRevitIsDouble())
                                {
                                    success = assocProxyParam.Set(dvalue);
                                }
                                if (record.tr.typeRevitIsInteger())
                                {
                                    success = assocProxyParam.Set(ivalue);
                                }
                                if (record.tr.typeRevitIsString())
                                {
                                    success = assocProxyParam.Set(svalue);
                                }

                                // A refused Set rolls back both the transaction and its group and
                                // moves on to the next candidate.
                                if (!success)
                                {
                                    transaction.RollBack();
                                    transactionGroup2.RollBack();
                                    continue;
                                }

                                // The check below reads the nested parameter only after this
                                // commit.
                                transaction.Commit();

                                // Success counts only if the original read-only parameter now
                                // shows the value; the group is then kept, the counter grows, the
                                // log names which candidate of how many worked, and the search
                                // stops.
                                if (parameterHasValue(record.tr, record.param, dvalue, ivalue, svalue))
                                {
                                    transactionGroup2.Commit();
                                    success = true;
                                    propAssociatedParamsWritten++;
                                    _logWriter.WriteLine("Associated Parameter written: '" + assocProxyParam.Definition.Name + "', " + "value '" + record.pvalue + "' written to element '" + arrInst.Name + " (" + arrInst.Id + ")' as proxy for '" + record.param.Definition.Name + "' on element '" + record.fInst.Name + " (" + record.fInst.Id + ")' [" + (asscIndex++) + "/" + associatedParameters.Count + "]");
                                    break;
                                }
                                // Otherwise the group rollback also undoes the committed
                                // transaction, and the next candidate is tried with the index
                                // moved on.
                                transactionGroup2.RollBack();
                                success = false;
                                asscIndex++;
                            }
                        }
                    }
                    famDoc.Close(false);

                    // When every candidate failed, or each was skipped as missing or ambiguous,
                    // readOnly is flagged with a warning.
                    if (!success) 
                    {
                        errorFlags.readOnly = true;
                        _logWriter.WriteLine("WARNING: '" + record.tr.nameRevit + "', " + "value '" + record.pvalue + "' NOT written to element '" + record.fInst.Name + " (" + record.fInst.Id + ")' - Read-Only and no matching associated Family Parameter found!");
                    }
                }
                transactionGroup.Assimilate();
            }   
        }

        /// <summary>
        /// Compares a parameter's current value with the converted value of the record's Revit
        /// type: doubles through Utility.almostEqual, integers and strings exactly. Any other type
        /// gives false, so such a value is never treated as up to date.
        /// </summary>
        private static bool parameterHasValue(TypeRecord tr, Parameter p, double dval, int ival, string sval)
        {
            if (tr.typeRevitIsDouble())
            {
                return Utility.almostEqual(p.AsDouble(), dval);
            }
            if (tr.typeRevitIsInteger())
            {
                return p.AsInteger() == ival;
            }
            if (tr.typeRevitIsString())
            {
                return p.AsString() == sval;
            }
            return false;
        }

        /// <summary>
        /// Shows a dialog listing, for each parameter of the element, the family parameters of its
        /// outermost family that associate with a parameter of the same id, with the owning
        /// element's id and whether symbol name and symbol bounding box match the element's own. A
        /// non-family-instance element gets no dialog.
        /// </summary>
        public static void showAssociatedParameters(Autodesk.Revit.DB.Document doc, Element elem)
        {
            FamilyInstance elemInst = elem as FamilyInstance;
            if (elemInst == null) return;

            // mainInst keeps the selected element while elemInst climbs to the outermost instance.
            FamilyInstance mainInst = elemInst;
            FamilyInstance superInst = elemInst.SuperComponent as FamilyInstance;
            while (superInst != null)
            {
                elemInst = superInst;
                superInst = elemInst.SuperComponent as FamilyInstance;
            }
            superInst = elemInst;

            // The family document is only read here and is closed without saving before the dialog
            // appears.
            Document famDoc = doc.EditFamily(superInst.Symbol.Family);

            StringBuilder s = new StringBuilder();

            foreach (Parameter param in elem.GetOrderedParameters())
            {
                foreach (FamilyParameter famParam in famDoc.FamilyManager.Parameters)
                {
                    foreach (Parameter assocParam in famParam.AssociatedParameters)
                    {
                        if (param.Id == assocParam.Id)
                        {
                            // The id is also printed as a BuiltInParameter; an id that is no
                            // defined built-in value prints as its number.
                            s.AppendLine("'" + assocParam.Definition.Name + "(" + (BuiltInParameter)assocParam.Id.IntegerValue + ")' <-> '" + famParam.Definition.Name + "(" + famParam.Id.IntegerValue + ")'");
                            s.AppendLine("on Element: " + assocParam.Element.Id.ToString());

                            // Each stays 'No' unless its check below succeeds; a matching symbol
                            // name is printed in place of 'No'.
                            String symbolName = "No";
                            String boundingBox = "No";
                            FamilyInstance assocInst = assocParam.Element as FamilyInstance;
                            // An association on an element that is no family instance, e.g. an
                            // extrusion's material, has no symbol to compare.
                            if (assocInst == null) continue;
                            if (mainInst.Symbol.Name == assocInst.Symbol.Name)
                            {
                                symbolName = mainInst.Symbol.Name;
                            }
                            s.AppendLine("Symbol Name identical: " + symbolName);

                            BoundingBoxXYZ bbMine = mainInst.Symbol.get_BoundingBox(null);
                            BoundingBoxXYZ bbOther = assocInst.Symbol.get_BoundingBox(null);
                            if (bbMine.Min.IsAlmostEqualTo(bbOther.Min) && bbMine.Max.IsAlmostEqualTo(bbOther.Max))
                            {
                                boundingBox = "Yes";
                            }
                            s.AppendLine("Symbol BB identical: " + boundingBox);
                        }
                    }
                }
            }
            famDoc.Close(false);

            TaskDialog overView = new TaskDialog("Parameter associations");
            overView.MainContent = s.ToString();
            // With TitleAutoPrefix off the dialog title shows exactly 'Parameter associations'
            // without an added prefix.
            overView.TitleAutoPrefix = false;
            overView.Show();
        }
    }
}
