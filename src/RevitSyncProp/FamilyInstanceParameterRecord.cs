using Autodesk.Revit.DB;

namespace RevitSyncProp
{
    // this part of the helper class handles family instances, i.e. elements that already exist in a model and try to restore existing parameters
    public class FamilyInstanceParameterRecord
    {
        public Parameter param;
        public FamilyInstance fInst;
        public TypeRecord tr;
        /// <summary>
        /// Value matching ptype, kept so it can be written back to param.
        /// </summary>
        public object pvalue;
        public dtype ptype;
    };
}
