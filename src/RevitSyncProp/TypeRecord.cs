/*
 * Holds one DESITE property type's synchronization settings: its id, DESITE and Revit names and
 * types, whether to synchronize it, and when it was last synchronized. Helper methods sort the
 * Revit parameter type into double, integer, string or element-id kinds.
 */
using System;

namespace RevitSyncProp
{
    public class TypeRecord
    {
        public int typeId;
        public bool synchronize;
        public string nameDesite;
        public string typeDesite;
        public string nameRevit;
        public Autodesk.Revit.DB.ParameterType typeRevit;
        public DateTime lastSyncDate;

        /// <summary>
        /// Joins the name and the datatype, leaving out typeId, so a type keeps its record when its
        /// id changes between files. Example: "Width" and "string" give "Width##string".
        /// </summary>
        public string getKey()
        {
            return this.nameDesite + "##" + this.typeDesite;
        }


        public bool typeRevitIsDouble()
        {
            return this.typeRevit == Autodesk.Revit.DB.ParameterType.Number ||
                   this.typeRevit == Autodesk.Revit.DB.ParameterType.Length ||
                   this.typeRevit == Autodesk.Revit.DB.ParameterType.Area ||
                   this.typeRevit == Autodesk.Revit.DB.ParameterType.Volume ||
                   this.typeRevit == Autodesk.Revit.DB.ParameterType.Angle ||
                   this.typeRevit == Autodesk.Revit.DB.ParameterType.Slope ||
                   this.typeRevit == Autodesk.Revit.DB.ParameterType.Currency;
        }

        public bool typeRevitIsInteger()
        {
            // YesNo counts as an integer kind here.
            return this.typeRevit == Autodesk.Revit.DB.ParameterType.Integer || this.typeRevit == Autodesk.Revit.DB.ParameterType.YesNo;
        }

        public bool typeRevitIsString()
        {
            return this.typeRevit == Autodesk.Revit.DB.ParameterType.Text || this.typeRevit == Autodesk.Revit.DB.ParameterType.URL;
        }

        public bool typeRevitIsElementId()
        {
            return this.typeRevit == Autodesk.Revit.DB.ParameterType.Material;
        }
    }
}
