/*
 * Writes one indented XML export in a fixed order: a pXML root with time, user and assembly
 * version, then the site and project locations, then materials, then the property section. In the
 * property section every registered type is written before the values, and each value points to
 * its type by typeID. Lengths are converted from feet to meters and angles from radians to
 * degrees. Numbers are written with the invariant culture, so a period is always the decimal mark.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Reflection;
using System.Data.SQLite;
using System.Data.SqlClient;
using Autodesk.Revit;
using Autodesk.Revit.DB;

using System.Xml;

namespace RevitDWFExport
{
    public class WriteXML
    {
        public static void createXmlFile(string filename, Document document, Dictionary<string,PropertyType> propertyTypeDict, List<Property> propertyList, Dictionary<int, Element> materialDict)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // XmlWriter.Create opens the path for writing and replaces any existing file there;
            // disposal at the end of the using block closes it.
            using (XmlWriter writer = XmlWriter.Create(filename, settings))
            {
                writer.WriteStartDocument();

                writer.WriteStartElement("pXML");
                // Local time in the form year.month.day##hours:minutes:seconds, with a 24-hour
                // clock.
                writer.WriteAttributeString("written", DateTime.Now.ToString("yyyy.MM.dd##HH:mm:ss"));
                writer.WriteAttributeString("user", System.Environment.UserName);
                writer.WriteAttributeString("version", Assembly.GetExecutingAssembly().GetName().Version.ToString());

                writer.WriteStartElement("projectSection");
                writeXmlLocations(writer, document);
                writer.WriteEndElement();

                writer.WriteStartElement("elementSection");
                writeXmlMaterials(writer, materialDict);
                writer.WriteEndElement();

                writer.WriteStartElement("propertySection");

                writer.WriteStartElement("pTypeList");
                // Types are written in the dictionary's enumeration order, so their IDs do not
                // have to be in ascending order.
                foreach(KeyValuePair<string, PropertyType> entry in propertyTypeDict)
                {
                    writeXmlPropertyType(writer, document, entry.Value);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("pList");
                foreach (Property p in propertyList)
                {
                    writeXmlProperty(writer, document, p);
                }
                writer.WriteEndElement(); // </pList>

                writer.WriteEndElement(); // </propertySection>

                // Closes the pXML root that was opened before the three sections.
                writer.WriteEndElement();

                writer.WriteEndDocument();
                writer.Flush();
            }
        }

        private static void writeXmlPropertyType(XmlWriter writer , Document document, PropertyType propertyType) {
            writer.WriteStartElement("pType");


            // Removes the control characters that XML 1.0 forbids but keeps tab, line feed and
            // carriage return; the group label is written as it is.
            string unicodeFilteredName = System.Text.RegularExpressions.Regex.Replace(propertyType.name, @"[\u0000-\u0008\u000B\u000C\u000E-\u001F]", ""); // remove invalid unicodes
            writer.WriteAttributeString("group", propertyType.groupLabel);
            writer.WriteAttributeString("name", unicodeFilteredName);
            writer.WriteAttributeString("ID", propertyType.id.ToString());
            // Can be "void" for parameters with no storage type.
            writer.WriteAttributeString("dt", propertyType.dataType);
            // The attribute is left out when there is no unit, either null from the string-based
            // factory or "" for undefined or general units.
            if ( propertyType.unitCode != null && propertyType.unitCode.Length > 0 )
            {
                writer.WriteAttributeString("unit", propertyType.unitCode);
            }
            writer.WriteEndElement(); //closes pType
        }

        private static void writeXmlProperty(XmlWriter writer, Document document, Property property)
        {
            // Null or empty values produce no p element at all, so the type's ID will not appear
            // in pList for that object.
            if ( string.IsNullOrEmpty(property.propertyValue) )
            {
                return;
            }
            writer.WriteStartElement("p");
            writer.WriteAttributeString("objID", property.objID.ToString());
            writer.WriteAttributeString("typeID", property.typeID.ToString());
            // Control characters that XML 1.0 forbids are replaced by "###", as ParameterToString does.
            writer.WriteValue(System.Text.RegularExpressions.Regex.Replace(property.propertyValue, @"[\u0000-\u0008\u000B\u000C\u000E-\u001F]", "###"));
            writer.WriteEndElement(); //closes p
        }


        private static void writeXmlMaterials(XmlWriter writer, Dictionary<int, Element> materialDict)
        {
            writer.WriteStartElement("materialList");
            foreach ( Element element in materialDict.Values)
            {
                writer.WriteStartElement("material");
                writer.WriteAttributeString("ID", element.Id.ToString());
                writer.WriteAttributeString("GUID", RevitValnevoPlugin.Utility.UniqueID_to_GUID(element.UniqueId));
                // Uses the same control-character filter as pType names.
                writer.WriteAttributeString("name", System.Text.RegularExpressions.Regex.Replace(element.Name, @"[\u0000-\u0008\u000B\u000C\u000E-\u001F]", ""));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static void writeXmlLocations(XmlWriter writer, Document document)
        {
            // Without a site location the siteLocation element is left out, but
            // projectLocationList is still written, and it may be empty.
            SiteLocation siteLocation = document.SiteLocation;
            if ( siteLocation != null )
            {
                // Radians to degrees: for example, π/4 gives 45.
                double latitude = 180.0 * siteLocation.Latitude / System.Math.PI;
                double longitude = 180.0 * siteLocation.Longitude / System.Math.PI;
                // Feet to meters: for example, 328.084 feet gives 100.
                double elevation = siteLocation.Elevation / 3.28084;
                writer.WriteStartElement("siteLocation");
                writer.WriteAttributeString("ID", siteLocation.Id.ToString());
                writer.WriteAttributeString("latitude", latitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("longitude", longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("elevation", elevation.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteStartElement("projectLocationList");
            foreach (ProjectLocation pl in document.ProjectLocations)
            {
                // Gets this location's position at the model's internal origin.
                ProjectPosition pp = pl.GetProjectPosition(XYZ.Zero);
                double x = pp.EastWest / 3.28084;
                double y = pp.NorthSouth / 3.28084;
                double z = pp.Elevation / 3.28084;
                // The rotation in degrees: for example, π/2 radians gives 90.
                double angle = 180.0 * pp.Angle / System.Math.PI;
                writer.WriteStartElement("projectLocation");
                writer.WriteAttributeString("ID", pl.Id.ToString());
                writer.WriteAttributeString("name", pl.Name.ToString());
                writer.WriteAttributeString("x", x.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("y", y.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("z", z.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteAttributeString("angle", angle.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
