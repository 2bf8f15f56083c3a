using System;
using System.Linq;
using System.Data.SQLite;

namespace RevitSyncProp
{
	//convenience class
	public class ParameterRecord
	{
		// has to diverge from the DB setup (where there is only an 'int'), because there, ints hold bool as well

		public int typeId;
		/// <summary>
		/// Holds the boxed value that matches type.
		/// </summary>
		public Object value;
		public dtype type;
		public DateTime updated;

		//changes type according to xsd:name
        //return true iff match is found
		public bool setTypeFromString(string typeName)
		{
			if (typeName == "xs:boolean") { type = RevitSyncProp.dtype.isBool; return true; }
			if (typeName == "xs:string") { type = RevitSyncProp.dtype.isString; return true; }
			if (typeName == "xs:double") { type = RevitSyncProp.dtype.isDouble; return true; }
			if (typeName == "xs:long") { type = RevitSyncProp.dtype.isInt; return true; }
			if (typeName == "xs:anyURI") { type = RevitSyncProp.dtype.isURI; return true; }
			if (typeName == "xs:IDREF") { type = RevitSyncProp.dtype.isString; return true; }
			if (typeName == "xs:dateTime") { type = RevitSyncProp.dtype.isString; return true; }
			if (typeName == "xs:int") { type = RevitSyncProp.dtype.isInt; return true; }
			if (typeName == "xs:ID") { type = RevitSyncProp.dtype.isString; return true; }

            // Unknown names fall back to string, and false tells the caller that no match was
            // found.
            type = RevitSyncProp.dtype.isString;
            return false;
		}
	}
}
