namespace RevitGeometryImport
{
    /// <summary>
    /// Counts what an import made of the object3D tags: shapes by kind, renamed objects and skipped ones.
    /// </summary>
    public class ImportStatistics
    {
        public class Skipped
        {
            public int noTriangles;
            public int error;
        }

        public int solidBrep;
        public int openBrep;
        public int solidTess;
        public int openTess;
        public int nameChanged;
        public Skipped skipped = new Skipped();

        /// <summary>
        /// The number of objects created, as BRep or tessellated shape.
        /// </summary>
        public int totalObjects()
        {
            return solidBrep + openBrep + solidTess + openTess;
        }
    }
}
