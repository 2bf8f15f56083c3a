namespace RevitSyncProp
{
    // This struct is just a collection of Errors I encountered
    // See explanations on the RevitParamHandler.SetRevitParameter()
    // for more detail
    public class ErrorFlags
    {
        /// <summary>
        /// All flags start false and are set by parameter writes passed by ref, so one instance
        /// collects errors across calls.
        /// </summary>
        public bool multipleValues;
        public bool group;
        public bool nestedGroup;
        public bool missingParameter;
        public bool typeCast;
        public bool typeCastFail;
        public bool readOnly;

        public ErrorFlags()
        {
            multipleValues = false;
            group = false;
            nestedGroup = false;
            missingParameter = false;
            typeCast = false;
            typeCastFail = false;
            readOnly = false;
        }
    }
}
