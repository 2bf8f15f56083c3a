// Stand-in for the Revit API (Revit is not to be had here): the enumerations the add-in names.
// Values are this stand-in's own; only the names matter to the add-in.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_GenericModel = -2000151, OST_Walls = -2000011, OST_Doors = -2000023, OST_Windows = -2000014,
        OST_Floors = -2000032, OST_Roofs = -2000035, OST_Furniture = -2000080, OST_Columns = -2000100,
        OST_Rooms = -2000160, OST_Levels = -2000240, OST_Materials = -2000700, OST_Views = -2000279,
        OST_IOSModelGroups = -2000095, OST_Parts = -2002000, OST_Assemblies = -2000267,
        OST_ProjectBasePoint = -2001271, OST_Constraints = -2000400
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_MANUFACTURER = -1002002, ELEM_FAMILY_PARAM = -1002052,
        BASEPOINT_EASTWEST_PARAM = -1001407, BASEPOINT_NORTHSOUTH_PARAM = -1001406, BASEPOINT_ELEVATION_PARAM = -1001405
    }

    public enum BuiltInParameterGroup
    {
        INVALID = -1, PG_IDENTITY_DATA, PG_DATA, PG_CONSTRAINTS, PG_DIMENSIONS, PG_MATERIALS, PG_PHASING,
        PG_TEXT, PG_GENERAL, PG_CONSTRUCTION, PG_GEOMETRY, PG_IFC
    }

    public enum ParameterType
    {
        Invalid = 0, Text, Integer, Number, Length, Area, Volume, Angle, URL, Material, YesNo,
        MultilineText, Currency, Slope
    }

    public enum StorageType { None = 0, Integer, Double, String, ElementId }

    public enum DisplayUnitType
    {
        DUT_UNDEFINED = -2, DUT_GENERAL = 0, DUT_METERS, DUT_CENTIMETERS, DUT_MILLIMETERS, DUT_DECIMAL_FEET,
        DUT_DECIMAL_INCHES, DUT_METERS_CENTIMETERS, DUT_ACRES, DUT_HECTARES, DUT_SQUARE_FEET,
        DUT_SQUARE_METERS, DUT_SQUARE_MILLIMETERS, DUT_SQUARE_CENTIMETERS, DUT_SQUARE_INCHES,
        DUT_CUBIC_FEET, DUT_CUBIC_CENTIMETERS, DUT_CUBIC_INCHES, DUT_CUBIC_METERS, DUT_CUBIC_MILLIMETERS,
        DUT_CUBIC_YARDS, DUT_GALLONS_US, DUT_LITERS, DUT_PERCENTAGE, DUT_DECIMAL_DEGREES,
        DUT_WATTS_PER_SQUARE_METER_KELVIN, DUT_SQUARE_METER_KELVIN_PER_WATT,
        DUT_BTUS_PER_HOUR_SQUARE_FOOT_DEGREE_FAHRENHEIT, DUT_KILOJOULES_PER_KELVIN,
        DUT_SQUARE_CENTIMETERS_PER_METER, DUT_KILOGRAMS_MASS
    }

    public enum DWFImageFormat { Lossless, Lossy }
    public enum DWFImageQuality { Low, Medium, High, Default }
    public enum BRepType { OpenShell, Solid, Void }
    public enum TessellatedShapeBuilderTarget { AnyGeometry, Solid, Mesh }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }
    public enum RegenerationOption { Manual }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class TransactionAttribute : System.Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; private set; }
    }

    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class RegenerationAttribute : System.Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; private set; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    /// <summary>
    /// Here both exceptions derive from their System namesakes, so a catch for
    /// System.InvalidOperationException or System.ArgumentException also takes them; in Revit they
    /// derive from Autodesk.Revit.Exceptions.ApplicationException, and such a catch misses them.
    /// </summary>
    public class InvalidOperationException : System.InvalidOperationException
    {
        public InvalidOperationException(string message) : base(message) { }
    }

    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message) : base(message) { }
    }
}
