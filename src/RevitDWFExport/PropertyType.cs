/*
 * Builds and caches descriptors for exported property columns: each distinct combination of group,
 * name and XML Schema datatype is registered once in a shared static dictionary and gets the next
 * number from a static counter as its id. One factory takes plain strings; the other reads them
 * from a Revit Parameter, and also gets a readable group label and a unit code. Both factories
 * share the dictionary and the counter, so ids stay unique across both. Callers keep the returned
 * instance and use its id to link values to their type.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RevitDWFExport
{
    /// <summary>
    /// Class that holds information of a Revit Parameter or a Property (on this same class)
    /// You can add a Property of this Type to one or many Revit Objects
    /// </summary>
    public class PropertyType
    {
        /// <summary>
        /// Starts at 1 and only goes up, so a registered type never gets id 0.
        /// </summary>
        static int idCounter = 1;


        /// <summary>
        /// The placeholder values and id 0 set here mark an instance that is not in the dictionary,
        /// such as the shared dummy below.
        /// </summary>
        public PropertyType()
        {
            this.name = "dummy";
            this.dataType = null;
            this.id = 0;
            this.unitCode = null;
            this.group = "dummy";
            this.groupLabel = "dummy";
        }

        /// <summary>
        /// Group Label is the parameter "Group"
        /// </summary>
        public string group {
            get; set;
        }
        public string groupLabel
        {
            get; set;
        }
        public string name {
            get; set;
        }
        public string dataType {
            get; set;
        }
        public int id {
            get; set;
        }
        
        public string unitCode {
            get; set;
        }

        /// <summary>
        /// Maps a key of the form group::name##datatype to its type. For example,
        /// "Dimensions::Length##xs:double" and "Dimensions::Length##xs:long" are two entries with
        /// two different ids.
        /// </summary>
        public static Dictionary<string, PropertyType> _key_propertyType_Dict = new Dictionary<string, PropertyType>();
        /// <summary>
        /// Returned for parameters without a Definition, so those callers all get the same id-0
        /// instance and the dictionary and counter stay unchanged.
        /// </summary>
        private static PropertyType __dummy_propertyType = new PropertyType();

        /// <summary>
        /// The first call for a key creates and stores the type; later calls with the same three
        /// strings return that same instance. Here the label is the raw group string and unitCode
        /// stays null.
        /// </summary>
        public static PropertyType getPropertyType(string group, string name, string xsDatatype)
        {
            string key = group + "::" + name + "##" + xsDatatype;
            if ( _key_propertyType_Dict.ContainsKey(key) )
            {
                return _key_propertyType_Dict[key];
            }else
            {
                PropertyType p = new PropertyType();
                p.group = group;
                p.groupLabel = group;
                p.name = name;
                p.dataType = xsDatatype;
                p.id = PropertyType.idCounter++;
                _key_propertyType_Dict.Add(key, p);
                return p;
            }
        }
        /// <summary>
        /// The key is built from the group's enum name, so a string-overload call that passes that
        /// same enum name, parameter name and datatype returns the entry created here, and the
        /// reverse.
        /// </summary>
        public static PropertyType getPropertyType(Autodesk.Revit.DB.Parameter parameter )
        {
            if (parameter.Definition == null)
            {
                return __dummy_propertyType;
            }
            BuiltInParameterGroup parameterGroup = parameter.Definition.ParameterGroup;
            string groupString = parameterGroup.ToString();
            string xsDatatype = getXsByStorageTypeAndParameterType(parameter.StorageType, parameter.Definition.ParameterType);


            string key = groupString + "::" + parameter.Definition.Name + "##" + xsDatatype;

            if (_key_propertyType_Dict.ContainsKey(key))
            {
                // just reuse old property type class instance
                return _key_propertyType_Dict[key];
            }
            else
            {
                // create a new property type class instance
                PropertyType p = new PropertyType();
                p.group = groupString;
                // Only the label is localized; the key and group keep the enum name, so the same
                // group in another UI language still maps to the same entry.
                p.groupLabel = LabelUtils.GetLabelFor(parameterGroup);
                p.name = parameter.Definition.Name;
                p.dataType = xsDatatype;
                // The unit is set only when the type is first created; later parameters with the
                // same key reuse that first unit.
                p.unitCode = getUnitType(parameter);
                p.id = PropertyType.idCounter++;
                _key_propertyType_Dict.Add(key, p);
                return p;
            }
        }

        /// <summary>
        /// Returns the empty string when reading the parameter's display unit throws the API's
        /// InvalidOperationException, so callers get "" rather than an exception.
        /// </summary>
        private static string getUnitType(Parameter parameter)
        {
            string unit = "";
            try
            {
                Autodesk.Revit.DB.DisplayUnitType dut = parameter.DisplayUnitType;
                unit = getUnit(dut);
            }
            catch (Autodesk.Revit.Exceptions.InvalidOperationException)
            {

            }
            return unit;
        }

        /// <summary>
        /// Integer storage is split in two: Yes/No parameters become xs:boolean and every other
        /// integer becomes xs:long. None, and any value not listed, leaves "void".
        /// </summary>
        private static string getXsByStorageTypeAndParameterType(StorageType storageType, ParameterType parameterType)
        {
            string xsType = "void";
            switch (storageType)
            {
                case StorageType.Double:
                    xsType = "xs:double";
                    break;
                case StorageType.Integer:
                    if (parameterType == ParameterType.YesNo)
                    {
                        xsType = "xs:boolean";
                    }
                    else
                    {
                        xsType = "xs:long";
                    }
                    break;
                case StorageType.ElementId:
                    xsType = "xs:IDREF";
                    break;
                case StorageType.String:
                    xsType = "xs:string";
                    break;
                case StorageType.None:
                    break;
            }
            return xsType;
        }

        /// <summary>
        /// Maps common units to short symbols. Undefined and general units give "", and both meters
        /// and meters-centimeters give "m". Any other unit falls to the default and returns its
        /// enum member name, so the result is never null.
        /// </summary>
        private static string getUnit(Autodesk.Revit.DB.DisplayUnitType dut)
        {
            string ret = null;
            switch(dut){
                case DisplayUnitType.DUT_UNDEFINED: ret = ""; break;
                case DisplayUnitType.DUT_MILLIMETERS: ret = "mm"; break;
                case DisplayUnitType.DUT_CENTIMETERS: ret = "cm"; break;
                case DisplayUnitType.DUT_METERS: ret = "m"; break;
                case DisplayUnitType.DUT_METERS_CENTIMETERS: ret = "m"; break;
                case DisplayUnitType.DUT_ACRES: ret = "Acre"; break;
                case DisplayUnitType.DUT_HECTARES: ret = "ha"; break;
                case DisplayUnitType.DUT_SQUARE_METERS: ret = "m2"; break;
                case DisplayUnitType.DUT_SQUARE_MILLIMETERS: ret = "mm2"; break;
                case DisplayUnitType.DUT_SQUARE_CENTIMETERS: ret = "cm2"; break;
                case DisplayUnitType.DUT_SQUARE_INCHES: ret = "inch2"; break;
                case DisplayUnitType.DUT_SQUARE_FEET: ret = "ft2"; break;
                case DisplayUnitType.DUT_CUBIC_FEET: ret = "ft3"; break;
                case DisplayUnitType.DUT_CUBIC_CENTIMETERS: ret = "cm3"; break;
                case DisplayUnitType.DUT_CUBIC_INCHES: ret = "inch3"; break;
                case DisplayUnitType.DUT_CUBIC_METERS: ret = "m3"; break;
                case DisplayUnitType.DUT_CUBIC_MILLIMETERS: ret = "mm3"; break;
                case DisplayUnitType.DUT_CUBIC_YARDS: ret = "yard3"; break;
                case DisplayUnitType.DUT_GALLONS_US: ret = "Gallon"; break;
                case DisplayUnitType.DUT_LITERS: ret = "lt"; break;
                case DisplayUnitType.DUT_PERCENTAGE: ret = "%"; break;
                case DisplayUnitType.DUT_GENERAL: ret = ""; break;
                case DisplayUnitType.DUT_WATTS_PER_SQUARE_METER_KELVIN: ret = "Watt/(m2*K)"; break;
                case DisplayUnitType.DUT_SQUARE_METER_KELVIN_PER_WATT: ret = "m2*K/Watt"; break;
                case DisplayUnitType.DUT_BTUS_PER_HOUR_SQUARE_FOOT_DEGREE_FAHRENHEIT: ret = "BTU/(h*ft2*F)"; break;
                case DisplayUnitType.DUT_KILOJOULES_PER_KELVIN: ret = "kJ/K"; break;
                case DisplayUnitType.DUT_SQUARE_CENTIMETERS_PER_METER: ret = "cm2/m"; break;
                default: ret = dut.ToString(); break;
            }
            return ret;
        }
    }
}
