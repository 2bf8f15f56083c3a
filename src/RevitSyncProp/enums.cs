/*
 * Declares integer-valued enumerations for sync file kinds, value data types and column positions
 * in a SQL read result; DataType and dtype use the same order and numbering.
 */
namespace RevitSyncProp
{
    internal enum SyncFileType
    {
        Unknown = 0,
        Database = 1,
        Xml = 2,
        Json = 3
    }

    internal enum DataType
    {
        Bool = 0,
        Double = 1,
        Int = 2,
        String = 3,
        URI = 4
    }

    internal enum SqlReadResult
    {
        ObjIndex = 0,
        TypeID = 1,
        Value = 2,
        Created = 3,
        Updated = 4,
        DType = 5,
        Count = 6
    }

    public enum dtype
    {
        isBool = 0,
        isDouble = 1,
        isInt = 2,
        isString = 3,
        isURI = 4
    }

}
