/*
 * A PXML record: an object id, a property-type id and a string value, with value equality used to
 * drop duplicates. ParameterToString turns a Revit parameter into that string according to its
 * storage type and masks control characters. For doubles it calls ConvertValue, which scales the
 * value from Revit's internal feet-based units into the parameter's display unit.
 */
using System;
using Autodesk.Revit.DB;
using System.Text.RegularExpressions;

namespace RevitDWFExport
{
    public class Property : IEquatable<Property>

    {
        private const double METERS_IN_FEET = 0.3048;

        public Property()
        {
            typeID = 0;
            objID = 0;
            propertyValue = null;
        }

        public int typeID { get; set; }
        public string propertyValue { get; set; }
        public int objID { get; set; }


        

        /// <summary>
        /// Returns "" for a null parameter, a missing definition or StorageType.None, and null when
        /// a string parameter has no value. Numbers are formatted with the current culture's
        /// ToString.
        /// </summary>
        public static string ParameterToString(Parameter parameter)
        {
            string parameterString = "";

            if (parameter == null || parameter.Definition == null)
                return "";

            switch (parameter.StorageType)
            {
                case StorageType.Double:
                    parameterString = ConvertValue(parameter).ToString();
                    break;

                case StorageType.Integer:

                    int intValue = parameter.AsInteger();
                    parameterString = intValue.ToString();
                    break;
                case StorageType.String:
                    string strValue = parameter.AsString();
                    parameterString = strValue;
                    break;
                case StorageType.ElementId:
                    ElementId elIdValue = parameter.AsElementId();
                    // An ElementId value is written as the plain integer id, for example -1 for an
                    // empty reference.
                    parameterString = elIdValue.IntegerValue.ToString();
                    break;
                case StorageType.None:
                    break;
                default:
                    parameterString = parameter.AsString();
                    break;
            } 

            // remove control characters: U+0000–U+0008; U+000B = <VT>; U+000C = <FF>; U+000E–U+001F
            if (parameterString != null)
            {
                // Control characters other than tab, line feed and carriage return are each
                // replaced by "###". For example, a, U+0007, b becomes "a###b".
                parameterString = Regex.Replace(parameterString, "[\\u0000-\\u0008\\u000B\\u000C\\u000E-\\u001F]", "###");
            }

            return parameterString;
        }

        /// <summary>
        /// Multiplies the internal value by the factor listed for its display unit: 2.0 feet shown
        /// in millimeters gives 2.0 × 0.3048 × 1000 = 609.6. Unlisted units go to
        /// UnitUtils.ConvertFromInternalUnits. If reading the display unit or converting throws,
        /// the unconverted value is returned.
        /// </summary>
        private static double ConvertValue(Parameter parameter)
        {
            double value = parameter.AsDouble();
            try
            {
                switch (parameter.DisplayUnitType)
                {
                    case DisplayUnitType.DUT_METERS: //lenght
                        return value * METERS_IN_FEET;
                    case DisplayUnitType.DUT_CENTIMETERS:
                        return value * METERS_IN_FEET * 100;
                    case DisplayUnitType.DUT_DECIMAL_FEET:
                        return value;
                    case DisplayUnitType.DUT_DECIMAL_INCHES:
                        return value * 12;
                    case DisplayUnitType.DUT_METERS_CENTIMETERS:
                        return value * METERS_IN_FEET;
                    case DisplayUnitType.DUT_MILLIMETERS:
                        return value * METERS_IN_FEET * 1000;
                    case DisplayUnitType.DUT_SQUARE_FEET:
                        return value;

                    case DisplayUnitType.DUT_ACRES: // area
                        return value * 1/43560.039;
                    case DisplayUnitType.DUT_HECTARES:
                        return value * 1/107639.104;
                    case DisplayUnitType.DUT_SQUARE_CENTIMETERS:
                        return value * Math.Pow(30.48, 2);
                    case DisplayUnitType.DUT_SQUARE_INCHES:
                        return value * Math.Pow(12, 2);
                    case DisplayUnitType.DUT_SQUARE_METERS:
                        return value * Math.Pow(METERS_IN_FEET, 2);
                    case DisplayUnitType.DUT_SQUARE_MILLIMETERS:
                        return value * Math.Pow(304.8, 2);
                    case DisplayUnitType.DUT_CUBIC_FEET:
                        return value;

                    case DisplayUnitType.DUT_CUBIC_CENTIMETERS: // volume
                        return value * Math.Pow(30.48, 3);
                    case DisplayUnitType.DUT_CUBIC_INCHES:
                        return value * Math.Pow(12, 3);
                    case DisplayUnitType.DUT_CUBIC_METERS:
                        return value * Math.Pow(METERS_IN_FEET, 3);
                    case DisplayUnitType.DUT_CUBIC_MILLIMETERS:
                        return value * Math.Pow(304.8, 3);
                    case DisplayUnitType.DUT_CUBIC_YARDS:
                        return value * 1 / Math.Pow(3, 3);

                    case DisplayUnitType.DUT_GALLONS_US: // liters
                        return value * 7.5;
                    case DisplayUnitType.DUT_LITERS:
                        return value * 28.31684;

                    case (DisplayUnitType)188:
                        return value * 9.29116704e-05;
                    case (DisplayUnitType)155:
                        return value * 9.29116704e-05 / Math.Pow(METERS_IN_FEET, 2);
                    default:
                        return UnitUtils.ConvertFromInternalUnits(value, parameter.DisplayUnitType);
                }
            }
            catch (Exception)
            {
            }
            return value;
        }

        /// <summary>
        /// Equality over all three fields, with strings compared by value. Two records built
        /// separately for the same object, type and text are therefore equal.
        /// </summary>
        public bool Equals(Property other)
        {
            //Check whether the compared object is null. 
            if (Object.ReferenceEquals(other, null)) return false;

            //Check whether the compared object references the same data. 
            if (Object.ReferenceEquals(this, other)) return true;

            //Check whether the properties are equal.
            return typeID == other.typeID && objID == other.objID && propertyValue == other.propertyValue;
        }

        // If Equals() returns true for a pair of objects 
        // then GetHashCode() must return the same value for these objects.
        public override int GetHashCode()
        {
            //Get hash code for the props
            int hashProperty = typeID.GetHashCode();
            // XOR of the field hashes keeps GetHashCode consistent with Equals, and a null value
            // contributes 0.
            int hashObj = objID.GetHashCode();
            int hashCode = propertyValue == null ? 0 : propertyValue.GetHashCode();

            //Calculate the hash code for the object.
            return hashProperty ^ hashObj ^ hashCode;
        }
    }
}
