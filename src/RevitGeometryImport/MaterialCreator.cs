using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using System.Xml;
using RevitSyncProp;

namespace RevitGeometryImport {
    // This class eithe creates new materials, or gives existing ones by the cpID
    public class MaterialCreator {
        /// <summary>
        /// Maps cpID to material element; seeded from materials in the document that carry a cpID
        /// parameter, then grown as materials are created.
        /// </summary>
        Dictionary<string, ElementId> _materialsDict;
        /// <summary>
        /// Keyed by the mapped id from idMappingDict, not the raw XML ID, so lookups use the same
        /// cpID as _materialsDict.
        /// </summary>
        Dictionary<string, XmlNode> _materialNodesDict;
        HashSet<string> _usedNames; // to keep track which materials names we can still assign

        private RevitSyncProp.dtype _dt = RevitSyncProp.dtype.isString;
        private RevitSyncProp.ErrorFlags _ef = new ErrorFlags();

        int _createdCounter;

        // constructor: read docs materials to possibly avoid writing to the same material twice
        // and read the cpixml materials
        public MaterialCreator(Document doc, XmlDocument xmlDoc, Dictionary<string,string> idMappingDict) {

            _materialNodesDict = new Dictionary<string, XmlNode>();
            XmlNodeList xlMaterial = xmlDoc.GetElementsByTagName("material");
            foreach (XmlNode matNode in xlMaterial) {
                // Throws if a material ID is missing from idMappingDict or if two nodes map to the
                // same cpID.
                _materialNodesDict.Add(idMappingDict[matNode.Attributes["ID"].Value], matNode);
            }
            _materialsDict = new Dictionary<string, ElementId>();
            // Seeding before any creation means a cpID already present in the document is reused,
            // not created again.
            initMaterialsDict(doc);
            _usedNames = new HashSet<string>();
            // initing material name set with all existing material names
            foreach (Autodesk.Revit.DB.Element e in new FilteredElementCollector(doc)
                .WherePasses(new ElementClassFilter(typeof(Material))))
                {
                // Names of all existing materials are reserved so new materials never take a name
                // already in the document.
                _usedNames.Add(e.Name);
            }

        }

        // interface function, return existing or new material
        public ElementId getOrCreateMaterialByCpID(Document doc, string cpId, RevitParamHandler paramHandler)
        {
            if (_materialsDict.ContainsKey(cpId))
            {
                return _materialsDict[cpId];
            }
            else
            {
                // A cpID with neither an existing material nor a material node throws
                // KeyNotFoundException here.
                ElementId newId = createMaterialFromCpixmlNode(doc, _materialNodesDict[cpId], paramHandler, cpId);
                // Caching the new id makes later calls with the same cpID return it without
                // creating another material.
                _materialsDict.Add(cpId, newId);
                return newId;
            }
        }

        // actual creator
        private ElementId createMaterialFromCpixmlNode(Document doc, XmlNode materialNode, RevitParamHandler paramHandler, string cpId) 
        {

            // valnevo assumes that revit allows duplicate material names, i believe this is wrong, lets make them unique, otherwise they all 
            // reference the last one created (not nice)
            string matName = materialNode.Attributes["name"].Value;
            if (_usedNames.Contains(matName)) {
                int counter = 1;
                string tryname = matName;
                // Suffixes start at 1, so with "Steel" and "Steel_1" taken the new name becomes
                // "Steel_2".
                while (_usedNames.Contains(tryname)) {
                    tryname = matName + "_" + counter;
                    counter++;
                }
                matName = tryname;
            }

            ElementId newId = Material.Create(doc, matName);
            _createdCounter++;

            Material revitMaterial = doc.GetElement(newId) as Material;
            // The name is only reserved once the material is known to exist; on null the cpID
            // still gets cached with a null id.
            if (revitMaterial == null) return null;
            _usedNames.Add(matName);

            foreach (XmlNode colNode in materialNode) {
                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;
                if (colNode.Name == "diff") {
                    // diffuse - 255 255 128, rgb values are 0 - 255 (values are probably "out of range" and maybe not all of these atributes always exist)
                    int r = 255;
                    int g = 255;
                    int b = 255;
                    int parsed;
                    // A missing or unparsable channel keeps the 255 default.
                    if (int.TryParse(colNode.Attributes["r"]?.Value, out parsed)) r = parsed;
                    if (int.TryParse(colNode.Attributes["g"]?.Value, out parsed)) g = parsed;
                    if (int.TryParse(colNode.Attributes["b"]?.Value, out parsed)) b = parsed;
                    // Out-of-range values are clamped, e.g. 300 becomes 255 and -1 becomes 0.
                    Color c = new Color((byte)Math.Max(0, Math.Min(255, r)), (byte)Math.Max(0, Math.Min(255, g)), (byte)Math.Max(0, Math.Min(255, b)));
                    revitMaterial.Color = c;
                }

                else if (colNode.Name == "shin") {
                    // shin value="0.25" shininess: "between 0.0 and 128.0"
                    double d = double.Parse(colNode.Attributes["v"].Value, ci);
                    // Input is a 0..1 fraction; 0.25 gives 32 on the 0..128 scale.
                    d = d * 128;
                    revitMaterial.Shininess = (int)(d);
                }

                else if (colNode.Name == "trans") {
                    // tran v="0.0" - transparency must be an integer value between 0 and 100
                    double d = double.Parse(colNode.Attributes["v"].Value, ci);
                    // Input is a 0..1 fraction; 0.5 gives transparency 50. The int cast truncates.
                    d = d * 100;
                    revitMaterial.Transparency = (int)(d);
                }

            }

            PropertyRecord pr = new PropertyRecord(cpId);
            // Writes the cpID onto the new material so initMaterialsDict finds it on the next run.
            paramHandler.setRevitParameter(doc, revitMaterial, pr.tr, pr.value, _dt, true, ref _ef);

            return newId;

        }

        // basically just init the self._material dict
        private void initMaterialsDict(Document doc) {
            FilteredElementCollector col = new FilteredElementCollector(doc);
            col.WherePasses(new ElementClassFilter(typeof(Material)));
            foreach (Autodesk.Revit.DB.Element e in col) {
                Parameter cpIDParameter = e.LookupParameter("cpID");
                if (cpIDParameter != null && cpIDParameter.HasValue) {
                    // Of two materials with the same cpID, the later one is reused.
                    _materialsDict[cpIDParameter.AsString()] = e.Id;
                }
            }
        }

        // debug function, to test that we actually created only as many materials as we needed

        public int countCreatedMaterials() {
            // Counts only materials created by this instance, not reused ones.
            return _createdCounter;
        }
    }
}
