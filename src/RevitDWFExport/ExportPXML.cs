/*
 * Builds the property records for a PXML file from the elements of a collector and hands them to
 * WriteXML. exportPxmlFile first counts the elements that have both a category and geometry. It
 * then walks the collector again and turns each such element's identity, group, assembly, nesting,
 * room, workset, material and parameter data into Property records keyed by the element's integer
 * id. Progress and cancellation go through the ExportDialog. Materials met along the way are
 * gathered in a dictionary, and their parameters are recorded under the material's own id; the
 * records are sorted by object and type before writing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.IO;
using System.Windows.Forms;

namespace RevitDWFExport
{
    public class ExportPXML
    {
        public static bool abortPxmlExportFlag = false;


        /// <summary>
        /// Converts one Revit parameter into a Property for the given object id. It returns null
        /// when the parameter has no definition or its string form is null or empty, and callers
        /// skip those. The typeID comes from the PropertyType returned for the parameter.
        /// </summary>
        public static Property parameterToProperty(Parameter parameter, int elementId)
        {
            if (parameter.Definition == null)
            {
                return null;
            }

            PropertyType pt = PropertyType.getPropertyType(parameter);
            Property p = new Property();
            p.objID = elementId;
            p.typeID = pt.id;
            p.propertyValue = Property.ParameterToString(parameter);



            if (p.propertyValue == null || p.propertyValue.Length <= 0)
            {
                return null;
            }
            else if (pt.dataType == "xs:double" || pt.dataType == "xs:float")
            {
                // ParameterToString formats numbers with the current culture, so a decimal comma
                // can appear; for double and float types "2,75" becomes "2.75".
                p.propertyValue = p.propertyValue.Replace(",", ".");
            }

            return p;

        }

        /// <summary>
        /// Returns false as soon as the dialog reports a cancel, and the file is not written in
        /// that case; returns true after the file has been created. The collector is enumerated
        /// twice, once to count and once to export, so both passes must use the same
        /// category-and-geometry test for the progress to reach 100.
        /// </summary>
        public static bool exportPxmlFile(
            UIApplication app,
            Document doc, 
            string fileName, 
            FilteredElementCollector coll,
            ExportDialog ui)
        {
            var propertyList = new List<Property>();
            var materialDict = new Dictionary<int, Element>();

            int countTotalElements = 0;
            int countTotalHandledElements = 0;
            // The same geometry options serve both passes. An element is handled only if
            // get_Geometry with these options returns non-null.
            Options geometryOptions = app.Application.Create.NewGeometryOptions();

            foreach (Autodesk.Revit.DB.Element el in coll)
            {
                if (el.Category != null && el.get_Geometry(geometryOptions) != null)
                {
                    countTotalHandledElements++;
                }
            }

            foreach (Autodesk.Revit.DB.Element el in coll)
            {
                // Cancellation is checked before every element, including those the filter skips,
                // so a cancel takes effect on the next iteration.
                if (ui.getCancelClicked())
                {
                    ui.setProgressMessage("PXML export cancelled by user.");
                    return false;
                }
                else if (el.Category != null && el.get_Geometry(geometryOptions) != null)
                {
                    countTotalElements++;

                    // Percentage of handled elements, with the divisor from the first pass:
                    // element 50 of 200 gives 25.
                    ui.setProgressValue((int)(100.0 * countTotalElements / countTotalHandledElements));
                    ui.setProgressMessage("Handle element " + countTotalElements + " (ID " + el.Id + ")");

                    // Every handled element gets a marker property with value "1", its category
                    // name and its UniqueId. The properties after these are added only when the
                    // element has the matching data.
                    PropertyType ptExportedToValnevo = PropertyType.getPropertyType("desite", "cpHandledByExtDwf", "xs:long");
                    Property p_exportedToValnevo = new Property();
                    p_exportedToValnevo.objID = el.Id.IntegerValue;
                    p_exportedToValnevo.typeID = ptExportedToValnevo.id;
                    p_exportedToValnevo.propertyValue = "1";
                    propertyList.Add(p_exportedToValnevo);

                    PropertyType ptCategory = PropertyType.getPropertyType("desite", "cpRevitCategory", "xs:string");
                    Property p_category = new Property();
                    p_category.objID = el.Id.IntegerValue;
                    p_category.typeID = ptCategory.id;
                    p_category.propertyValue = el.Category.Name;
                    propertyList.Add(p_category);

                    PropertyType ptGuid = PropertyType.getPropertyType("desite", "cpRevitGuid", "xs:ID");
                    Property p_guid = new Property();
                    p_guid.objID = el.Id.IntegerValue;
                    p_guid.typeID = ptGuid.id;
                    p_guid.propertyValue = el.UniqueId;
                    propertyList.Add(p_guid);

                    // LevelId may resolve to nothing or to a non-Level element; the cast then
                    // yields null and no level property is written.
                    var level = el.Document.GetElement(el.LevelId) as Level;
                    if (level != null)
                    {
                        PropertyType ptLevel = PropertyType.getPropertyType("desite", "cpRevitLevel", "xs:string");
                        Property p_level = new Property();
                        p_level.objID = el.Id.IntegerValue;
                        p_level.typeID = ptLevel.id;
                        p_level.propertyValue = level.Name;
                        propertyList.Add(p_level);
                    }

                    // The material summary holds the name when there is one material. It holds an
                    // "InvalidMaterialID(id)" marker when that id does not resolve to a Material,
                    // and a count such as "3-Materials" when there are several.
                    ICollection<ElementId> elMatIds = el.GetMaterialIds(false);
                    int countMatIds = elMatIds.Count;
                    if (elMatIds != null && countMatIds > 0)
                    {
                        PropertyType ptMat = PropertyType.getPropertyType("desite", "cpMaterial", "xs:string");
                        Property p_mat = new Property();
                        p_mat.objID = el.Id.IntegerValue;
                        p_mat.typeID = ptMat.id;

                        if (countMatIds == 1)
                        {
                            foreach (ElementId id in elMatIds)
                            {
                                Material material = el.Document.GetElement(id) as Material;
                                if (material != null)
                                {
                                    p_mat.propertyValue = material.Name;
                                }
                                else
                                {
                                    p_mat.propertyValue = "InvalidMaterialID(" + id + ")";
                                }
                            }
                        }
                        else if (countMatIds > 1)
                        {
                            p_mat.propertyValue = countMatIds + "-Materials";
                        }

                        propertyList.Add(p_mat);
                    }

                    // Check whether element belongs to a group: if yes, create some additional properties containing group information
                    if (!el.GroupId.Equals(ElementId.InvalidElementId))
                    {
                        // Writes three group properties on the member element: the group's
                        // UniqueId, its integer id and its name.
                        Autodesk.Revit.DB.Group group = doc.GetElement(el.GroupId) as Autodesk.Revit.DB.Group;

                        PropertyType ptGId = PropertyType.getPropertyType("desite", "cpGroupId", "xs:ID");
                        Property p_gid = new Property();
                        p_gid.objID = el.Id.IntegerValue;
                        p_gid.typeID = ptGId.id;
                        p_gid.propertyValue = group.UniqueId;
                        propertyList.Add(p_gid);

                        PropertyType ptIntGId = PropertyType.getPropertyType("desite", "cpGroupIdInt", "xs:long");
                        Property p_intGroupId = new Property();
                        p_intGroupId.objID = el.Id.IntegerValue;
                        p_intGroupId.typeID = ptIntGId.id;
                        p_intGroupId.propertyValue = group.Id.ToString();
                        propertyList.Add(p_intGroupId);

                        PropertyType ptGName = PropertyType.getPropertyType("desite", "cpGroupName", "xs:string");
                        Property p_groupName = new Property();
                        p_groupName.objID = el.Id.IntegerValue;
                        p_groupName.typeID = ptGName.id;
                        p_groupName.propertyValue = group.Name;
                        propertyList.Add(p_groupName);
                    }

                    // add assembly information
                    if (!el.AssemblyInstanceId.Equals(ElementId.InvalidElementId)) 
                    {
                        // The same three properties as for groups, taken from the assembly
                        // instance that contains the element.
                        AssemblyInstance ai = doc.GetElement(el.AssemblyInstanceId) as AssemblyInstance;

                        PropertyType ptAId = PropertyType.getPropertyType("desite", "cpAssemblyId", "xs:ID");
                        Property p_aid = new Property();
                        p_aid.objID = el.Id.IntegerValue;
                        p_aid.typeID = ptAId.id;
                        p_aid.propertyValue = ai.UniqueId;
                        propertyList.Add(p_aid);

                        PropertyType ptIntAId = PropertyType.getPropertyType("desite", "cpAssemblyIdInt", "xs:long");
                        Property p_intAssemblyId = new Property();
                        p_intAssemblyId.objID = el.Id.IntegerValue;
                        p_intAssemblyId.typeID = ptIntAId.id;
                        p_intAssemblyId.propertyValue = ai.Id.ToString();
                        propertyList.Add(p_intAssemblyId);

                        PropertyType ptAName = PropertyType.getPropertyType("desite", "cpAssemblyName", "xs:string");
                        Property p_assemblyName = new Property();
                        p_assemblyName.objID = el.Id.IntegerValue;
                        p_assemblyName.typeID = ptAName.id;
                        p_assemblyName.propertyValue = ai.Name;
                        propertyList.Add(p_assemblyName);
                    }

                    // this info is only available for Part elements
                    Part part = el as Part;
                    if (part != null)
                    {
                        // Source properties are written only when the part has exactly one source
                        // element. The integer host id is written even if it does not resolve in
                        // this document, while the GUID is written only if it does.
                        ICollection<LinkElementId> sourceElIds = part.GetSourceElementIds();
                        if (sourceElIds.Count == 1)
                        {
                            LinkElementId linkElId = sourceElIds.First();
                            ElementId sourceElId = linkElId.HostElementId; 

                            PropertyType ptRSourceElId = PropertyType.getPropertyType("desite", "cpRevitSourceElement", "xs:IDREF");
                            Property p_rSourceEl = new Property();
                            p_rSourceEl.objID = el.Id.IntegerValue;
                            p_rSourceEl.typeID = ptRSourceElId.id;
                            p_rSourceEl.propertyValue = sourceElId.ToString();
                            propertyList.Add(p_rSourceEl);

                            Element srElement = doc.GetElement(sourceElId);
                            if (srElement != null)
                            {
                                PropertyType ptRSourceElGuid = PropertyType.getPropertyType("desite", "cpRevitSourceElementGuid", "xs:IDREF");
                                Property p_rSourceElGuid = new Property();
                                p_rSourceElGuid.objID = el.Id.IntegerValue;
                                p_rSourceElGuid.typeID = ptRSourceElGuid.id;
                                p_rSourceElGuid.propertyValue = srElement.UniqueId;
                                propertyList.Add(p_rSourceElGuid);

                            }
                        } 
                    }

                    // only FamilyInstances can be nested in Revit
                    FamilyInstance nestInstance = el as FamilyInstance;
                    if (nestInstance != null) 
                    {
                        // A nested family instance reports its enclosing instance here. Top-level
                        // instances have none and get no properties from this block.
                        Element superComponent = nestInstance.SuperComponent;
                        if (superComponent != null)
                        {
                            PropertyType ptRSuperComponentId = PropertyType.getPropertyType("desite", "cpRevitSuperComponent", "xs:IDREF");
                            Property p_rSuperComponent = new Property();
                            p_rSuperComponent.objID = el.Id.IntegerValue;
                            p_rSuperComponent.typeID = ptRSuperComponentId.id;
                            p_rSuperComponent.propertyValue = superComponent.Id.ToString();
                            propertyList.Add(p_rSuperComponent);

                            PropertyType ptRSuperComponentGuid = PropertyType.getPropertyType("desite", "cpRevitSuperComponentGuid", "xs:IDREF");
                            Property p_rSuperComponentGuid = new Property();
                            p_rSuperComponentGuid.objID = el.Id.IntegerValue;
                            p_rSuperComponentGuid.typeID = ptRSuperComponentGuid.id;
                            p_rSuperComponentGuid.propertyValue = superComponent.UniqueId;
                            propertyList.Add(p_rSuperComponentGuid);
                        }
                    }
                    
                    // Check whether the Revit Familiy Instance has a From-/ToRoom parameter and 
                    // write this to the Valnevo object as IdRefProp so that he can be linked to the Revit room object.
                    if (nestInstance != null) 
                    {
                        Autodesk.Revit.DB.Architecture.Room fromRoom = null;
                        Autodesk.Revit.DB.Architecture.Room toRoom = null;
                        // Rooms are searched phase by phase, and the first phase that yields a
                        // room fixes each side. A phase that throws is skipped, so the remaining
                        // phases are still tried. The loop runs through all phases even after both
                        // rooms are found.
                        foreach (Phase phase in doc.Phases)
                        {
                            try
                            {
                                if (fromRoom == null)
                                { 
                                    fromRoom = nestInstance.get_FromRoom(phase); 
                                }
                                if (toRoom == null)
                                { 
                                    toRoom = nestInstance.get_ToRoom(phase); 
                                }

                            }
                            catch
                            {

                            }

                        }

                        if (fromRoom != null)
                        {
                            PropertyType ptRFromRoomId = PropertyType.getPropertyType("desite", "cpRevitFromRoom", "xs:IDREF"); 
                            Property p_rFromRoom = new Property();
                            p_rFromRoom.objID = el.Id.IntegerValue;
                            p_rFromRoom.typeID = ptRFromRoomId.id;
                            p_rFromRoom.propertyValue = fromRoom.Id.ToString();
                            propertyList.Add(p_rFromRoom);

                            PropertyType ptRFromRoomGuid = PropertyType.getPropertyType("desite", "cpRevitFromRoomGuid", "xs:IDREF");
                            Property p_rFromRoomGuid = new Property();
                            p_rFromRoomGuid.objID = el.Id.IntegerValue;
                            p_rFromRoomGuid.typeID = ptRFromRoomGuid.id;
                            p_rFromRoomGuid.propertyValue = fromRoom.UniqueId;
                            propertyList.Add(p_rFromRoomGuid);
                        }

                        if (toRoom != null)
                        {
                            PropertyType ptRToRoomId = PropertyType.getPropertyType("desite", "cpRevitToRoom", "xs:IDREF");
                            Property p_rToRoom = new Property();
                            p_rToRoom.objID = el.Id.IntegerValue;
                            p_rToRoom.typeID = ptRToRoomId.id;
                            p_rToRoom.propertyValue = toRoom.Id.ToString();
                            propertyList.Add(p_rToRoom);

                            PropertyType ptRToRoomGuid = PropertyType.getPropertyType("desite", "cpRevitToRoomGuid", "xs:IDREF");
                            Property p_rToRoomGuid = new Property();
                            p_rToRoomGuid.objID = el.Id.IntegerValue;
                            p_rToRoomGuid.typeID = ptRToRoomGuid.id;
                            p_rToRoomGuid.propertyValue = toRoom.UniqueId;
                            propertyList.Add(p_rToRoomGuid);
                        }

                    }

                    // Include Workset name as additional element property
                    WorksetId wId = doc.GetWorksetId(el.Id);
                    if (wId != null)
                    {
                        Workset workset = WorksetId.InvalidWorksetId == wId ? null : doc.GetWorksetTable().GetWorkset(wId);
                        if (workset != null)
                        {
                            PropertyType ptWorksetName = PropertyType.getPropertyType("desite", "cpRevitWorksetName", "xs:string");
                            Property p_WorksetName = new Property();
                            p_WorksetName.objID = el.Id.IntegerValue;
                            p_WorksetName.typeID = ptWorksetName.id;
                            p_WorksetName.propertyValue = workset.Name.ToString();
                            propertyList.Add(p_WorksetName);
                        }
                    }
                    

                    // The set collects instance parameters only for family instances, then all
                    // type parameters, then the Yes/No parameters of the element itself. As a
                    // result, other instance parameters of elements that are not family instances
                    // are not exported.
                    ParameterSet pSet = new ParameterSet();

                    if (nestInstance != null && nestInstance.Parameters != null)
                    {
                        foreach (Parameter p in nestInstance.Parameters)
                        {
                            pSet.Insert(p);
                        }
                    }

                    ElementId typeId = el.GetTypeId();
                    Element e2 = doc.GetElement(typeId);
                    if (e2 != null && e2.Parameters != null)
                    {
                        foreach (Parameter p in e2.Parameters)
                        {
                            pSet.Insert(p);
                        }
                    }

                    foreach (Parameter p in el.Parameters)
                    {
                        if (p.Definition.ParameterType == ParameterType.YesNo)
                        {
                            pSet.Insert(p);
                        }
                    }

                    // material info will be passed and handled separately
                    ICollection<ElementId> matIds = el.GetMaterialIds(false);
                    string materials = "";
                    foreach (ElementId matId in matIds)
                    {
                        Element m = doc.GetElement(matId);
                        if (m != null)
                        {
                            if (!materialDict.ContainsKey(m.Id.IntegerValue))
                            {
                                materialDict.Add(m.Id.IntegerValue, m);
                            }

                            // Ids are joined with semicolons and the trailing one is stripped
                            // below: ids 12 and 34 give "12;34". An element with no resolvable
                            // material gets no cpRevitMaterials property.
                            materials += matId.ToString()+";";
                            foreach (Parameter p in m.Parameters)
                            {
                                Property p_Mat = parameterToProperty(p, m.Id.IntegerValue);

                                // List.Contains uses Property.Equals, so a record with the same
                                // object id, type id and value is not added twice.
                                if (p_Mat != null && !propertyList.Contains(p_Mat))
                                {
                                    propertyList.Add(p_Mat);
                                }
                            }
                        }
                    }

                    if(materials.EndsWith(";"))
                    {
                        materials = materials.Remove(materials.Length - 1);
                        PropertyType ptRMats = PropertyType.getPropertyType("desite", "cpRevitMaterials", "xs:IDREF");
                        Property p_rMats = new Property();
                        p_rMats.objID = el.Id.IntegerValue;
                        p_rMats.typeID = ptRMats.id;
                        p_rMats.propertyValue = materials;
                        propertyList.Add(p_rMats);
                    }


                    // revit element parameters
                    foreach (Parameter p in pSet)
                    {
                        Property p_Elem = parameterToProperty(p, el.Id.IntegerValue);
                        // A parameter reached both through the instance and through the type
                        // yields one record when the type id and value match.
                        if(p_Elem != null && !propertyList.Contains(p_Elem))
                        {
                            propertyList.Add(p_Elem);
                        }
                    }

                    // Every 100 handled elements the Windows Forms message queue is pumped. This
                    // lets the dialog repaint and register a cancel click, which the check at the
                    // top of the loop then sees.
                    if (countTotalElements % 100 == 0)
                    {
                        Application.DoEvents();
                    }
                }
            }

            ui.setProgressValue(0);
            ui.setProgressMessage("Writing PXML file ... ");

            // sort the list the have all props together
            propertyList.Sort((Property p1, Property p2) =>
                {
                    int objIdCompare = p1.objID.CompareTo(p2.objID);
                    if (objIdCompare == 0)
                    {
                        return p1.typeID.CompareTo(p2.typeID);
                    }
                    else
                    {
                        return objIdCompare;
                    }
                });


            
            // The writer receives the static PropertyType dictionary, the sorted records and the
            // collected materials. Any exception it throws reaches the caller instead of producing
            // false.
            WriteXML.createXmlFile(fileName, doc, PropertyType._key_propertyType_Dict, propertyList, materialDict);

            ui.setProgressMessage("File created successfully.");
            return true;

        }


        }

        


}
