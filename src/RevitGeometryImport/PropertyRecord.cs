using Autodesk.Revit.DB;
using RevitSyncProp;
using System;
using System.Linq;
using System.Xml;

namespace RevitGeometryImport {
    // This small "struct" stores the values of a property that the cpixml carries with each element
    // Usage: create record with PropertyRecord(propNode); then access tr for TypeRecord object and value for property value
    // current cpixml storage syntax: <property name="someName" datatype="someXmlType"> someValue </property> 
    public class PropertyRecord {
        public TypeRecord tr = new TypeRecord();
        public Object value;
        public PropertyRecord(XmlNode propNode) {
            tr.nameDesite = propNode.Attributes["name"].Value;
            // Revit name equals the exchange-file name; MaterialCreator relies on the "cpID" name
            // matching this scheme.
            tr.nameRevit = tr.nameDesite; // if this is changed, needs to be implemented in matcre as well
            tr.typeDesite = propNode.Attributes["datatype"].Value;
            tr.typeRevit = RevitValnevoPlugin.Utility.xsToRevitType(tr.typeDesite);
            // desite type could be unreadable to RevitType here, but that is not our problem here, it might just not produce a visible parameter field in Revit
            value = propNode.InnerText;
        }
        // access cpID of mat
        public PropertyRecord(string cpID) {
            // Kept as plain "cpID" so the key matches a record built from an XML property node of
            // the same name.
            tr.nameDesite = "cpID"; // dont " as IDREF", becuase there is a clash with the other instace method initting from an xml node
            tr.nameRevit = "cpID";
            tr.typeDesite = "xs:ID";
            // Fixed to Text because a cpID is stored as a string.
            tr.typeRevit = ParameterType.Text;
            value = cpID;
        }

    };
}
