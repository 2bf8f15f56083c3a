/*
 * Plain data holders: the Revit application, document, collector and file name going into an
 * export, and the properties, materials and file name coming out.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitDWFExport
{
    public class ExportWorkerParameters
    {
        public UIApplication revitApplication;
        public Document revitDocument;
        public FilteredElementCollector revitElementCollector;
        public string pxmlFileName;
    }
    public class ExportWorkerResult
    {
        public List<Property> propertyList;
        public Dictionary<int, Element> materialDict;
        public string pxmlFileName;
    }
}
