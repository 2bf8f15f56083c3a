/*
 * Plain data classes whose property names match the keys of a property JSON export, for use with
 * JavaScriptSerializer.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web.Script.Serialization;


#region Json Import/Export

namespace RevitSyncProp
{
    class PropertyType
    {
        public string name { get; set; }
        public string type { get; set; }
    }

    class Domains
    {
        /// <summary>
        /// Each geometry entry is a free-form map of keys to values.
        /// </summary>
        public List<Dictionary<string, object>> geometry { get; set; }
    }

    class DesitePropertyJsonExport
    {
        public Dictionary<string, PropertyType> proptypes { get; set; }
        public Domains domains { get; set; }
    }
}

#endregion
