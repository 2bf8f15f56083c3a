// Import of geometry and properties from CPIXML Files

using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Windows.Forms;
using System.Xml;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using RevitValnevoPlugin;
using RevitSyncProp;


namespace RevitGeometryImport
{
    /// <summary>
    /// Static entry point that reads a CPIXML file into an open Revit document. It parses the XML
    /// once and builds lookup tables from its IDMapping, data3D and property sections. It then
    /// creates one element per object3D inside a single transaction and reports the totals in a
    /// dialog.
    /// </summary>
    public class ImportCPIXML
    {

        /// <summary>
        /// Work runs in a fixed order: ID mapping, data3D index, property lists, optional map of
        /// existing elements, optional material creator, then the object loop. Every later stage
        /// looks up IDs in the first map, so a refID, ID or matID not listed under IDMapping raises
        /// KeyNotFoundException, which the catch turns into a full rollback before rethrowing. The
        /// ui argument supplies the Revit application, the progress bar and the cancel flag;
        /// logWriter gets a line per stage and per object.
        /// </summary>
        public static void importCpixmlFile(
            string filename, 
            Document document, 
            bool importMaterials,
            bool importProperties,
            bool replaceExisting,
            LogWriter logWriter,
            ImportDialog ui)
        {

            // https://thebuildingcoder.typepad.com/blog/2014/07/avoid-jtransaction-rainy-day-failures-makes.html
            // // Why you should NOT use a TransactionGroup here:
            // Transaction group::Rollback() is only way to roll back.Proper transactions can rollback all, or those that failed, on exceptions.
            using (var tx = new Transaction(document, "valnevo Plugin: Import from CPIXML"))
            {
                tx.Start();
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // reads the entire CPIXML file into memory
                    xmlDoc.Load(filename);

                    // read idMapping section
                    XmlNodeList idMappingNodes = xmlDoc.GetElementsByTagName("IDMapping");
                    // Exactly one IDMapping element is required. Zero or several both mean the
                    // file is treated as not CPIXML, and at that point nothing in the model has
                    // been changed.
                    if( idMappingNodes.Count != 1 )
                    {
                        Output.box("No <IDMapping> tag found - the file does not seem to be a CPIXML file!", "Output::box");
                        return;
                    }

                    XmlNode idMappingNode = idMappingNodes.Item(0);
                    XmlNodeList idNodes = idMappingNode.ChildNodes;

                    Dictionary<string, string> idCpToName
                        = new Dictionary<string, string>();

                    // Only child elements named ID are read. Each maps its k attribute, the key
                    // that refID, ID and matID refer to elsewhere, to its v attribute, which
                    // becomes the cpID value written to Revit. A repeated k makes Dictionary.Add
                    // throw, and an ID element lacking k or v fails on the null attribute; either
                    // ends the import with a rollback.
                    foreach (XmlNode chNod in idNodes)
                    {
                        if (chNod.Name == "ID")
                        {
                            idCpToName.Add(chNod.Attributes["k"].Value, chNod.Attributes["v"].Value);
                        }
                    }
                    logWriter.WriteLine("Finished reading ID Mapping; " + idCpToName.Count + " IDs found.");


                    // read data3D section (1 each for each Object3D)
                    Dictionary<string, XmlNode> data3DpcIdToNode
                        = new Dictionary<string, XmlNode> ();
                    XmlNodeList data3D = xmlDoc.GetElementsByTagName("data3D");
                    // data3D elements without children are left out of the index, so their objects
                    // later fall into the no-data3D skip branch. Each kept node is keyed by its
                    // refID, which is matched against the ID attribute of an object3D; two data3D
                    // nodes with the same refID make Add throw.
                    foreach (XmlNode data3d in data3D)
                    {
                        if (data3d.HasChildNodes)
                        {
                            data3DpcIdToNode.Add(data3d.Attributes["refID"].Value, data3d);
                        }
                    }
                    logWriter.WriteLine("Finished mapping Data Nodes; " + data3DpcIdToNode.Count + " <data3D> tags found.");

                    // read properties
                    Dictionary<string, List<PropertyRecord>> objID_TO_ListOfPROP
                        = new Dictionary<string, List<PropertyRecord>>();

                    // In both branches each list starts with a record built from the mapped name
                    // alone. With properties on, only objects that have at least one property tag
                    // get a list here; the object loop supplies a cpID-only list for the rest.
                    if(importProperties)
                    {
                        XmlNodeList propertyNodes = xmlDoc.GetElementsByTagName("property");
                        foreach (XmlNode aProperty in propertyNodes)
                        {
                            // get a PropertyRecord from this property
                            var aPropertyRecord = new PropertyRecord(aProperty);
                            string objectId = aProperty.Attributes["refID"].Value;

                            List<PropertyRecord> thePropertiesForThisObjectID;
                            // Lists group properties per object: three property tags with refID
                            // "7" produce one list for "7" holding the cpID record followed by
                            // those three records in file order.
                            if (objID_TO_ListOfPROP.ContainsKey(objectId))
                            {
                                thePropertiesForThisObjectID = objID_TO_ListOfPROP[objectId];
                            }
                            else
                            {
                                thePropertiesForThisObjectID = new List<PropertyRecord>();
                                // add name (cpID) property - hm - well, who knows what is in the term dictionary - we override it probably ...
                                thePropertiesForThisObjectID.Add(new PropertyRecord(idCpToName[objectId]));
                                objID_TO_ListOfPROP.Add(objectId, thePropertiesForThisObjectID);
                            }
                            thePropertiesForThisObjectID.Add(aPropertyRecord);
                        }
                        // The logged count is the number of property tags, not the number of
                        // objects that received properties.
                        logWriter.WriteLine("Finished reading Properties; " + propertyNodes.Count + " <property> tags found.");
                    }
                    else
                    {
                        // add just the origin cpID
                        foreach (var aID in idCpToName.Keys)
                        {
                            var thePropertiesForThisObjectID = new List<PropertyRecord>();
                            thePropertiesForThisObjectID.Add(new PropertyRecord(idCpToName[aID]));
                            objID_TO_ListOfPROP.Add(aID, thePropertiesForThisObjectID);
                        }
                    }


                    // readin k-tags and write parameters to revit model
                    RevitParamHandler param = new RevitParamHandler(ui.getUiApp(), logWriter);
                    ErrorFlags errorFlags = new ErrorFlags();
                    // Every parameter in this import is written with the string type, whatever its
                    // value looks like.
                    dtype valueType = dtype.isString;



                    // create all elements
                    GeometricObjectCreator objCreator = new GeometricObjectCreator(logWriter);

                    // Build a Dictionary of elements in Revit from their cpIds to allow deletion/replacement of objects
                    //  - this is only actually used when updating re-imported files
                    Dictionary<string, List<ElementId>> idMapFromRevit = null;
                    // The map is built once, before any deletion or creation, so it holds only
                    // elements that existed before this import started.
                    if(replaceExisting)
                    {
                        idMapFromRevit = createCpToRevitIdMappingDict(document);
                    }

                    // extract colours and materials and link them to their elements
                    //  -> logic done in MaterialCreator helper class
                    MaterialCreator materialCreator = null;
                    if(importMaterials)
                    {
                        materialCreator = new MaterialCreator(document, xmlDoc, idCpToName);
                    }
                    // currentObj starts at 1 and advances after every object, skipped or not. With
                    // 3 objects the bar is set to 1, 2, 3 and reaches totalNrObjects exactly when
                    // the loop ends.
                    XmlNodeList object3DNodes = xmlDoc.GetElementsByTagName("object3D");
                    int totalNrObjects = object3DNodes.Count;
                    logWriter.WriteLine("Processing " + totalNrObjects + " <object3D> tags");
                    ui.setProgressMaximum(totalNrObjects);
                    int currentObj = 1;
                    int noData3dCount = 0;
                    bool cancelled = false;

                    foreach (XmlNode obj3D in object3DNodes)
                    {
                        // The cancel flag is polled once per object. Breaking here keeps the
                        // objects already created, which the finally block commits.
                        if (ui.getCancelClicked())
                        {
                            logWriter.WriteLine("Import cancelled by user!");
                            ui.setProgressMessage("Import cancelled by user.");
                            cancelled = true;
                            break;
                        }
                        // Objects lacking any of the three attributes are counted as skipped
                        // errors in the creator's statistics, separately from noData3dCount.
                        if ( 
                            obj3D.Attributes["ID"] == null ||
                            obj3D.Attributes["matID"] == null ||
                            obj3D.Attributes["name"] == null )
                        {
                            logWriter.WriteLine("WARNING: Skipping Object: Missing Attributes (ID, matID or name) on <object3D> tag!");
                            ui.setProgressValue(currentObj++);
                            objCreator.getImportStatistics().skipped.error++;
                            continue;
                        }
                        // else
                        string objId = obj3D.Attributes["ID"].Value;
                        string matId = obj3D.Attributes["matID"].Value;
                        string objNa = obj3D.Attributes["name"].Value;

                        if (! data3DpcIdToNode.ContainsKey(objId))
                        {
                            // The skipped object is logged with both its file ID and its IDMapping
                            // name.
                            logWriter.WriteLine("WARNING: Skipping Object ID " + objId + " , " + idCpToName[objId] + " : No corresponding <data3D> found!");
                            ui.setProgressValue(currentObj++);
                            noData3dCount++;
                            continue;
                        }
                        // else
                        ui.setProgressMessage("Processing Object " + currentObj + " / " + totalNrObjects + " (ID "+objId+")");
                        // Without material import the element is created with InvalidElementId as
                        // its material.
                        ElementId matRevitID = ElementId.InvalidElementId;
                        if ( materialCreator != null )
                        {
                            // matID is first resolved to its IDMapping name, and that name is what
                            // is passed to the material creator together with the parameter
                            // handler.
                            string matCpName = idCpToName[matId];
                            matRevitID = materialCreator.getOrCreateMaterialByCpID(document, matCpName, param);
                        }

                        logWriter.WriteLine("Creating Object: ID " + objId + " , matID " + matId + " , name " + objNa);

                        // if 'Replace Existing' is checked, delete any element already existing in Revit with same cpID property
                        if (replaceExisting)
                        {
                            // Replacement matches on the IDMapping name, the same value later
                            // written as cpID, not on the file's object ID.
                            string cpObjectId = idCpToName[objId];
                            if (idMapFromRevit.ContainsKey(cpObjectId))
                            {
                                foreach (ElementId existingRevitElementId in idMapFromRevit[cpObjectId])
                                {
                                    // An element is deleted before its replacement is created; a
                                    // later exception rolls the deletion back with the transaction.
                                    document.Delete(existingRevitElementId);
                                    logWriter.WriteLine("Deleted Object prior to re-import: " + cpObjectId);
                                }
                                // a cpID that appears twice in the file has its elements deleted only once
                                idMapFromRevit.Remove(cpObjectId);
                            }
                        }

                        // The element receives the IDMapping name and the object3D name as
                        // separate arguments. On a null result no parameters are written, and the
                        // object only advances the progress counter.
                        ElementId obj_revitID = objCreator.createObjectFromCpixmlNode(
                                  document, xmlDoc, data3DpcIdToNode[objId],
                                  idCpToName[objId], objNa, matRevitID);

                        if (obj_revitID != null)
                        {
                            Element objElement = document.GetElement(obj_revitID);
                            // an object without <property> tags still gets its cpID
                            List<PropertyRecord> theProperties = objID_TO_ListOfPROP.ContainsKey(objId) ? objID_TO_ListOfPROP[objId] : new List<PropertyRecord> { new PropertyRecord(idCpToName[objId]) };
                            // Records are written in list order, so the cpID record goes first.
                            // Passing true lets the handler add a parameter the element does not
                            // have yet, and errorFlags collects problems across all calls by
                            // reference.
                            foreach (PropertyRecord aProp in theProperties)
                            {
                                param.setRevitParameter(document, objElement, aProp.tr, aProp.value, valueType, /*createNewParameter*/ true, ref errorFlags);
                            }
                        }
                        ui.setProgressValue(currentObj++);
                        // After every tenth object the Windows message queue is pumped, letting
                        // the progress dialog repaint and register a cancel click while the loop
                        // keeps running.
                        if( currentObj % 10 == 0) 
                            Application.DoEvents();
                    }
                    // give the session its shared parameter file back
                    param.Dispose();
                    // The summary dialog below is shown before the finally block commits, so the
                    // transaction is still open while the user reads it.
                    int nrCreatedMaterials = 0;
                    if(materialCreator != null)
                    {
                        nrCreatedMaterials = materialCreator.countCreatedMaterials();
                    }
                    showCompletionMessageBox(
                        objCreator.getImportStatistics(),
                        nrCreatedMaterials,
                        noData3dCount,
                        param.propParamsWritten,
                        logWriter.getLogFileName(), cancelled
                        );

                }
                catch
                {
                    // on errors in the import, roll back every change made so far, including objects deleted for
                    // replacement, and re-throw - process is interrupted without access to windows, so the calling method needs to handle this!
                    tx.RollBack();
                    // A bare throw keeps the original exception and its stack trace for the
                    // caller.
                    throw;
                }
                finally
                {
                    // Commits on success, after a cancel and on the early return; a rolled-back
                    // transaction is not committed.
                    if (tx.GetStatus() == TransactionStatus.Started)
                        tx.Commit();
                }
            }
        }

        // no longer used
        private static void removeExistingObjectByCpID(Document document, string cpId, LogWriter logWriter)
        {
            // This is the same search as createCpToRevitIdMappingDict, but for a single cpID:
            // every Generic Model element whose cpID parameter equals cpId is deleted.
            FilteredElementCollector collector
                = new FilteredElementCollector(document)
                .OfCategory(BuiltInCategory.OST_GenericModel);
            // IDs are gathered first and deleted in a second loop, so the document is not modified
            // while the collector is being enumerated.
            var revitIDsToDelete = new List<ElementId>();
            foreach (Element aRevitEl in collector)
            {
                Parameter otherProp = aRevitEl.LookupParameter("cpID");
                if(otherProp!=null && otherProp.AsString() == cpId)
                {
                    revitIDsToDelete.Add(aRevitEl.Id);
                }
            }
            foreach(ElementId id in revitIDsToDelete)
            {
                document.Delete(id);
                logWriter.WriteLine("Deleted Object prior to re-import: "+cpId);
            }
        }
        
        /// <summary>
        /// Builds a map from each non-empty string cpID parameter value to the IDs of the Generic
        /// Model elements carrying it. Elements of other categories, and cpID parameters with no
        /// value or a non-string storage type, are ignored. Two elements sharing one cpID end up in
        /// the same list, so a re-import with replacement deletes both.
        /// </summary>
        private static Dictionary<string, List<ElementId>> createCpToRevitIdMappingDict(Document document)
        {
            var mapCpToRevitId = new Dictionary<string, List<ElementId>>();

            FilteredElementCollector collector
                = new FilteredElementCollector(document)
                .OfCategory(BuiltInCategory.OST_GenericModel);
            foreach (Element aRevitEl in collector)
            {
                Parameter p = aRevitEl.LookupParameter("cpID");
                string thisCpId;
                List<ElementId> elementsWithCpId;

                if ( p!=null && p.HasValue && p.StorageType == StorageType.String)
                {
                    thisCpId = p.AsString();
                    if(thisCpId!=null && thisCpId != "")
                    {
                        if (mapCpToRevitId.ContainsKey(thisCpId))
                        {
                            elementsWithCpId = mapCpToRevitId[thisCpId];
                        }
                        else
                        {
                            elementsWithCpId = new List<ElementId>();
                            mapCpToRevitId.Add(thisCpId, elementsWithCpId);
                        }
                        if ( ! elementsWithCpId.Contains(aRevitEl.Id))
                        {
                            elementsWithCpId.Add(aRevitEl.Id);
                        }
                      
                    }
                }
            }
            return mapCpToRevitId;
        }

        private static void showCompletionMessageBox(
            ImportStatistics stats,
            int writtenMaterials,
            int noData3dCount,
            int writtenProperties,
            string logFileName,
            bool cancelled)
        {
            TaskDialog messageBox = null;
            if ( cancelled)
            {
                messageBox = new TaskDialog("Import cancelled");
                messageBox.MainInstruction = "Import of CPIXML file stopped by user.";
            }
            else
            {
                messageBox = new TaskDialog("Import complete");
                messageBox.MainInstruction = "Import of CPIXML file finished.";
            }

            string boxContent = "";
            // Closed and open BReps are reported as one count. Tessellated fallbacks are reported
            // separately below and are not included in it.
            int nrBrepObjects = stats.solidBrep + stats.openBrep;
            boxContent += nrBrepObjects + " Objects created as BRep. \n\n";
            if (stats.openTess > 0)
            {
                boxContent += stats.openTess + " Objects created as simple Tesselated Mesh as a fallback from BRep Builder errors. \n\n";
            }
            if(noData3dCount > 0)
            {
                boxContent += noData3dCount + " Objects skipped because no matching <data3D> section was found. \n\n";
            }

            if (stats.skipped.noTriangles > 0)
            {
                boxContent += stats.skipped.noTriangles + " Objects skipped because no triangles were found. \n\n";
            }

            if (stats.skipped.error > 0)
            {
                boxContent += stats.skipped.error + " Objects skipped because of unresolvable errors. \n\n";
            }

            if (stats.nameChanged > 0)
            {
                boxContent += stats.nameChanged + " Object names were changed as the originals were not compliant with Revit Object naming rules. \n\n";
            }

            if (writtenMaterials > 0)
            {
                boxContent += writtenMaterials + " Materials created. \n\n";
            }

            if (writtenProperties > 0)
            {
                string additional = "";
                // Example: 10 objects and 2 materials give a limit of 12, so 12 written properties
                // are labelled "(cpID only)" and 13 are not.
                if (writtenProperties <= writtenMaterials + stats.totalObjects() ) // this is NECESSARY that no additional PropertyRecords are created - e.g. in the Properties Dialog!
                {
                    additional = " (cpID only)";
                }
                boxContent += writtenProperties + " Properties written" + additional + ". \n\n";
            }

            // With no log file name, the content keeps its trailing line breaks and no command
            // link or Close button is added.
            if (logFileName != "")
            {
                char[] cToTrim = { '\n', ' ' };
                boxContent = boxContent.TrimEnd(cToTrim);
                char c = '\u00A0';
                // Only the displayed text is altered: every space becomes a non-breaking space and
                // every backslash gets a space on each side. So C:\Log Dir\a.txt shows as "C: \
                // Log Dir \ a.txt" with a non-breaking space inside "Log Dir"; the unaltered name
                // is what gets opened below.
                string escapedLogFileName = logFileName.Replace(' ', c).Replace("\\", " \\ ");
                messageBox.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "See log for details", escapedLogFileName);
                messageBox.CommonButtons = TaskDialogCommonButtons.Close;
            }

            messageBox.MainContent = boxContent;
            // Show blocks until the user closes the dialog or picks the command link.
            TaskDialogResult tResult = messageBox.Show();
            if (TaskDialogResult.CommandLink1 == tResult)
            {
                // Process.Start on a file path hands it to the Windows shell, which opens the log
                // with the program associated with its file type.
                System.Diagnostics.Process.Start(logFileName);
            }
        }
    } // End Class
} // End NameSpace
