/*
 * Static helpers for a Revit add-in, grouped around three jobs: turning element identifiers into
 * GUID and IFC GUID strings, translating XML Schema type names into display text and Revit
 * parameter types, and reading element data or geometry such as lengths in feet, a default 3D view
 * or a location point. No method keeps state between calls. The identifier chain runs
 * UniqueID_to_GUID first, and its result then feeds GUID_to_IFCGUID. Element info and debug values
 * are shown to the user in message boxes.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

namespace RevitValnevoPlugin
{
    public class Utility
    {
        public static string UniqueID_to_GUID(string uniqueID)
        {
            // converts a Revit UniqueId string to a GUID string
            var g = new Guid(uniqueID.Substring(0, 36));
            // A Revit UniqueId is a 36-character GUID, a dash, then 8 hex digits, so the tail from
            // index 37 is read as a hex number.
            int counter_primary = int.Parse(uniqueID.Substring(37), System.Globalization.NumberStyles.AllowHexSpecifier);
            // These are the last 8 hex digits of the GUID part, characters 28 to 35.
            int counter_secondary = int.Parse(uniqueID.Substring(28, 8), System.Globalization.NumberStyles.AllowHexSpecifier);
            // XOR folds the tail into the GUID, e.g. GUID ending 0000abcd with tail 00000001 gives
            // 0000abcc.
            int counter_final = counter_secondary ^ counter_primary;
            // The first 28 characters are kept and the XOR result is written back as 8 lowercase
            // hex digits, giving a plain 36-character GUID string.
            string guidStr = uniqueID.Substring(0, 28) + counter_final.ToString("x8");
            return guidStr;
        }

        public static string GUID_to_IFCGUID(string guidStr)
        {
            string ifcGuidStr;
            // Any parse or conversion failure, such as a malformed GUID string, yields an empty
            // string instead of an exception.
            try
            {
                Guid g = new Guid(guidStr);
                ifcGuidStr = IfcGuid.IfcGuid.ToIfcGuid(g);
            }
            catch
            {
                return "";
            }
            return ifcGuidStr;
        }

        public static void infoOnGuid(Document doc, string guid)
        {
            string message = "UniqueId: " + guid + "\n";

            // The string overload of GetElement looks the element up by its UniqueId.
            Element element = doc.GetElement(guid);

            // error catch incase element does not exist in current rvt file
            if (element == null)
            {
                message += "Not found!";

                MessageBox.Show(
                    message,
                    "Info On GUID",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk
                );
                return;
            }


            message += "Id: " + element.Id + "\n";
            message += "Name: " + element.Name + "\n";
            message += "Category: ";
            if (element.Category != null)
            {
                message += element.Category.Name;
            }
            message += "\n";

            message += "Family: ";
            // The family parameter may be missing on some elements, so "null" is written in its
            // place.
            Parameter parameter = element.get_Parameter(BuiltInParameter.ELEM_FAMILY_PARAM);
            if (parameter != null)
            {
                message += parameter.AsString();
            }
            else
            {
                message += "null";
           }
            message += "\n";

                MessageBox.Show(
                    message,
                    "Info On GUID",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk
               );
        }

        public static View3D getStandard3dView(Document doc)
        {
            // First choice = named view named {3D}
            // Second choice = Any non template view
            FilteredElementCollector col = new FilteredElementCollector(doc).OfClass(typeof(View3D));
            View3D view = null;
            // The first non-template 3D view is kept as a fallback. A view named "{3D}" replaces
            // it and ends the search. The method returns null when every 3D view is a template or
            // none exist.
            foreach(View3D v in col)
            {
                if (v == null)
                {
                    continue;
                }
                if (v.IsTemplate == false)
                {
                    if (v.Name == "{3D}")
                    {
                        view = v;
                        break;
                    } else if (view == null)
                    {
                        view = v;
                    }
                }
            }
            return view;
        }

        /// <summary>
        /// Maps an XML Schema type name to a short display label, and returns an empty string for
        /// any name not listed.
        /// </summary>
        public static string xsToText(string xs)
        {
            if (xs == "xs:boolean")
                return "bool";
            if (xs == "xs:date")
                return "string (date)";
            if (xs == "xs:dateTime")
                return "string (datetime)";
            if (xs == "xs:double")
                return "double";
            if (xs == "xs:long")
                return "int";
            if (xs == "xs:string")
                return "string";
            if (xs == "xs:anyURI")
                return "uri";
            if (xs == "xs:IDREF")
                return "string (idref)";
            if (xs == "xs:int")
                return "int";
            if (xs == "xs:ID")
                return "string (id)";

            return "";
        }
        /// <summary>
        /// Reverses xsToText only in part: "int" always maps back to xs:long, so xs:int does not
        /// round-trip. The id and idref labels have no entry, so they, and any other unknown label,
        /// give an empty string.
        /// </summary>
        public static string textToXs(string txt)
        {
            if (txt == "bool")
                return "xs:boolean";
            if (txt == "string (date)")
                return "xs:date";
            if (txt == "string (datetime)")
                return "xs:dateTime";
            if (txt == "double")
                return "xs:double";
            if (txt == "int")
                return "xs:long";
            if (txt == "string")
                return "xs:string";
            if (txt == "uri")
                return "xs:anyURI";

            return "";
        }
        /// <summary>
        /// Date, datetime and string types become Text, and both integer widths become Integer. Any
        /// unlisted name also falls back to Text.
        /// </summary>
        public static ParameterType xsToRevitType(string xs)
        {
            if (xs == "xs:boolean")
                return ParameterType.YesNo;
            if (xs == "xs:date")
                return ParameterType.Text;
            if (xs == "xs:dateTime")
                return ParameterType.Text;
            if (xs == "xs:double")
                return ParameterType.Number;
            if (xs == "xs:int")
                return ParameterType.Integer;
            if (xs == "xs:long")
                return ParameterType.Integer;
            if (xs == "xs:string")
                return ParameterType.Text;
            if (xs == "xs:anyURI")
                return ParameterType.URL;
            return ParameterType.Text;
        }

        /// <summary>
        /// Converts a length in the given unit to feet. Matching is case-sensitive, and an unknown
        /// unit returns the value unchanged as if it were already feet. For example, 1000 "mm"
        /// gives 3.28084 and 6 "in" gives 0.5.
        /// </summary>
        public static double toFeet(double value, string unit)
        {
            switch (unit)
            {
                case "mm":
                    return value * 0.00328084;
                case "dm":
                    return value * 0.328084;
                case "cm":
                    return value * 0.0328084;
                case "m":
                    return value * 3.28084;
                case "km":
                    return value * 3280.84;
                case "ft":
                    return value;
                case "yd":
                    return value * 3;
                case "in":
                    return value / 12;
                case "mi":
                    return value * 5280;
                default:
                    return value;
            }
        }

        public static bool almostEqual(double a, double b)
        {
            // The tolerance is absolute rather than relative, so it suits values of small
            // magnitude.
            return Math.Abs(a - b) < 1e-10;
        }

        public static void showValnevoHomepage()
        {
            Process.Start("http://www.vendor.example/");
        }



        /// <summary>
        /// Point-based elements give their point, and curve-based elements give the curve's start
        /// point. For anything else p stays at the origin and the method returns false.
        /// </summary>
        public static bool getElementLocation(out XYZ p, Element e)
        {
            p = XYZ.Zero;
            bool succeed = false;

            Location l = e.Location;

            if (l != null)
            {
                if ((l as LocationPoint) != null)
                {
                    p = (l as LocationPoint).Point;
                    succeed = true;
                }
                else if ((l as LocationCurve) != null)
                {
                    p = (l as LocationCurve).Curve.GetEndPoint(0);
                    succeed = true;
                }
            }

            return succeed;
        }

        private void projectLocation(Document document)
        {
            // Filters only elements whose category is the project base point
            ElementCategoryFilter filterCategory = new ElementCategoryFilter(BuiltInCategory.OST_ProjectBasePoint);

            // apply the filter to the elements in the active document
            FilteredElementCollector collector = new FilteredElementCollector(document);
            IList<Element> elements = collector.WherePasses(filterCategory).ToElements();
            foreach (Element e in elements)
            {
                // A null view asks for the model bounding box. Its minimum corner is taken as the
                // base point's position.
                XYZ p = e.get_BoundingBox(null).Min;


                using (Transaction tx = new Transaction(document))
                {
                    tx.Start("MoveProjectBasePoint");

                    // Moving by the negated position shifts the point to the model origin.
                    XYZ move = -1 * p;
                    ElementTransformUtils.MoveElement(document, e.Id, move);

                    Parameter paramEastWest = e.get_Parameter(BuiltInParameter.BASEPOINT_EASTWEST_PARAM);
                    Parameter paramNorthSouth = e.get_Parameter(BuiltInParameter.BASEPOINT_NORTHSOUTH_PARAM);
                    Parameter paramElevation = e.get_Parameter(BuiltInParameter.BASEPOINT_ELEVATION_PARAM);

                    // The parameters come back in feet, so dividing by 3.28084 shows the values in
                    // metres.
                    double EastWest = paramEastWest.AsDouble() / 3.28084;
                    double NorthSouth = paramNorthSouth.AsDouble() / 3.28084;
                    double Elevation = paramElevation.AsDouble() / 3.28084;

                    Output.box(EastWest.ToString() + " | " + NorthSouth.ToString() + " | " + Elevation.ToString(), "Output::box");

                    // Rolling back discards the move, so the document is left unchanged. The move
                    // only exists long enough to read the parameter values inside the transaction.
                    tx.RollBack();
                }
            }


        }

    }
}
