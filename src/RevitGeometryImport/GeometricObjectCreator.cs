using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;



using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Winforms = System.Windows.Forms;
using RevitValnevoPlugin;
using System.Xml;

namespace RevitGeometryImport
{
    public class GeometricObjectCreator
    {
        private List<XYZ> _verticesList;
        private Dictionary<string, BRepBuilderGeometryId> _edgesDict;

        private LogWriter _logWriter;
        private ImportStatistics _stats;

        public GeometricObjectCreator(LogWriter logWriter)
        {
            this._logWriter = logWriter;
            this._verticesList = new List<XYZ>();
            this._edgesDict = new Dictionary<string, BRepBuilderGeometryId>();
            this._stats = new ImportStatistics();
        }

        /// <summary>
        /// creates an object inside a Revit model from an xml-node
        /// </summary>
        /// <param name="doc"> The Revit file that is to be edited </param>
        /// <param name="xmlDoc"> The xml-object containing the xml-node below </param>
        /// <param name="data3d"> The geometric object that is to be imported,
        /// not yet to be read as xml. Has to be either 'face' or 'solid' </param>
        /// <param name="id"> The ID of the object in an external application,
        /// e.g. an CAD application </param>
        /// <param name="name"> The name of the newly imported object </param>
        /// <param name="materialId"> The elemendId of the material that this object should be assigned to </param> 
        public ElementId createObjectFromCpixmlNode(Document doc, XmlDocument xmlDoc, XmlNode data3d, string id, string name, ElementId materialId)
        {

            // Quick text check for at least one triangle element; nodes with none are counted as
            // skipped and produce no element.
            if (!data3d.InnerXml.Contains("<t "))
            {
                _stats.skipped.noTriangles++;
                return null;
            }
            // creates the list in which the information of the vertices is saved
            _verticesList.Clear();
            ElementId dsId = null;

            CultureInfo culture = CultureInfo.InvariantCulture;
            XmlNodeList list = data3d.ChildNodes;
            // make list off all points
            foreach (XmlNode node in list)
            {
                //checking if the current node is a point or a triangle
                if (node.Name == "p")
                {
                    double x = Double.Parse(node.Attributes["x"].Value, culture);
                    // The coordinates in the file are in meters and are converted to Revit's
                    // internal feet.
                    x = RevitValnevoPlugin.Utility.toFeet(x, "m");
                    double y = Double.Parse(node.Attributes["y"].Value, culture);
                    y = RevitValnevoPlugin.Utility.toFeet(y, "m");
                    double z = Double.Parse(node.Attributes["z"].Value, culture);
                    z = RevitValnevoPlugin.Utility.toFeet(z, "m");

                    XYZ point = new XYZ(x, y, z);
                    _verticesList.Add(point);
                }
            }

            bool solidFound = false;
            bool shouldSkipOpenings = false;
            XmlNode startNode = data3d;
            // With exactly one solid child, building starts from that solid. With more than one,
            // nothing is built, null is returned, and nothing is counted as skipped.
            foreach (XmlNode node in list)
            {
                if (node.Name == "solid")
                {
                    if (solidFound)
                    {
                        shouldSkipOpenings = true;
                    }
                    else
                    {
                        solidFound = true;
                        startNode = node;
                    }
                }
            }
            if (shouldSkipOpenings)
            {
                solidFound = false;
                startNode = data3d;
            }
            else
            {
                // draw triangles
                try
                {
                    // Always builds an open shell: solid is passed as false.
                    dsId = createBrepShape(doc, startNode, id, name, false, materialId);
                    if(dsId == null)
                    {
                        // A null result means the triangle limit was exceeded or BRepBuilder had
                        // no result, so the tessellated builder is tried instead.
                        dsId = createObjectAsTesselatedShapeFallback(doc, startNode, id, name, false, materialId);
                    }

                }
                catch (Exception e)
                {
                    _logWriter.WriteLine(e.ToString());
                    dsId = createObjectAsTesselatedShapeFallback(doc, startNode, id, name, false, materialId);
                }
            }
            return dsId;
        }

        /// <summary>
        /// Logs a warning and then tries the tessellated builder; if that throws too, the object is
        /// counted as an error and null is returned.
        /// </summary>
        private ElementId createObjectAsTesselatedShapeFallback(Document doc, XmlNode startNode, string id, string name, bool solid, ElementId materialId)
        {
            ElementId dsId = null;
            _logWriter.WriteLine("WARNING: Failed to create the object with BRepBuilder, falling back to TesselatedShape");
            try
            {
                dsId = createTessellatedShape(doc, startNode, id, name, false, materialId);
            }
            catch (Exception e)
            {
                _logWriter.WriteLine("ERROR: TessellatedShapeBuilder cannot create this object, giving up and skipping object! " + e.ToString());
                _stats.skipped.error++;
            }
            return dsId;
        }

        #region createShapes

        /// <summary>
        /// creates a 'DirectShape' with the BRepBuilder function
        /// </summary>
        /// <param name="doc"> The revit model in which the shape should be created </param>
        /// <param name="objectNode"> An XmlNode that of the face/solid which should be created </param>
        /// <param name="id"> the id that the shape will have inside the revit project </param>
        /// <param name="name"> the name that the shape will have inside the revit project </param>
        private ElementId createBrepShape(Document doc, XmlNode objectNode, string id, string name, bool solid, ElementId materialId)
        {

            // Edges are shared only within one object; ids from an earlier builder must not be
            // reused.
            _edgesDict.Clear();
            BRepBuilder brepBuilder;
            if (solid)
            {
                brepBuilder = new BRepBuilder(BRepType.Solid);
            }
            else
            {
                brepBuilder = new BRepBuilder(BRepType.OpenShell);
            }
            if (!handleTrianglesRecursively(objectNode, brepBuilder, materialId, solid))
            {
                return null; // fallback to tesselated shape if triangles are invalid
            }
            // Finish must run before IsResultAvailable can report whether a valid shape was made.
            brepBuilder.Finish();
            if (!brepBuilder.IsResultAvailable())
            {
                return null;
            }
            // Every imported object becomes a DirectShape in the Generic Model category, tagged
            // with the external id so it can be traced back.
            DirectShape ds = DirectShape.CreateElement(doc, new ElementId(BuiltInCategory.OST_GenericModel));
            try
            {
                ds.SetShape(brepBuilder);
            }
            catch
            {
                // the empty element goes, so the fallback's element is the only one for this object
                doc.Delete(ds.Id);
                throw;
            }
            ds.ApplicationId = "valnevo Revit Plugin";
            ds.ApplicationDataId = id;
            ds.Name = assertValidRevitObjectName(name);
            if (solid)
            {
                _stats.solidBrep++;
            }
            else
            {
                _stats.openBrep++;
            }
            return ds.Id;
        }

        private bool handleTrianglesRecursively(XmlNode currentNode, BRepBuilder brepBuilder, ElementId matId, bool solid, bool insidePlanarFace = false)
        {
            // For open shells the edge cache is cleared on each recursion level, so only triangles
            // that are siblings share edges.
            if (!solid)
            {
                _edgesDict.Clear();
            }
            List<XmlNode> valueNodes = new List<XmlNode>();
            List<XmlNode> otherNodes = new List<XmlNode>();
            XmlNodeList children = currentNode.ChildNodes;
            //Separate the nodes, child nodes should be either 'point' or 'triangle',
            //all the other nodes may be processed in turn
            foreach (XmlNode child in children)
            {
                if (child.Name != "p")
                {
                    if (child.Name == "t")
                    {
                        valueNodes.Add(child);
                    }
                    else
                    {
                        otherNodes.Add(child);
                    }
                }
            }

            // More than 10000 triangles directly under one node makes the whole object fall back
            // to the tessellated builder.
            if (valueNodes.Count > 10000)
            {
                // too many triangles, will cause errors during finish()
                return false;
            }

            foreach (XmlNode child in valueNodes)
            {
                handleTriangle(child, brepBuilder, matId);
            }


            foreach (XmlNode child in otherNodes)
            {
                bool insideThisFace = false;
                // insideThisFace is computed and passed down, but the recursion does not read it.
                if (child.Name == "face" && child.Attributes["shape"] != null && child.Attributes["shape"].Value == "Planar")
                {
                    insideThisFace = true;
                }
                if (!handleTrianglesRecursively(child, brepBuilder, matId, solid, insideThisFace))
                {
                    return false;
                }
            }
            return true;
        }

        private void handleTriangle(XmlNode t, BRepBuilder brepBuilder, ElementId matId)
        {
            // Indices are zero-based positions in the vertex list; an index out of range throws,
            // and the caller then falls back.
            int p1 = int.Parse(t.Attributes["p1"].Value);
            int p2 = int.Parse(t.Attributes["p2"].Value);
            int p3 = int.Parse(t.Attributes["p3"].Value);

            //creates a face on the items to make them 'solid'
            Plane trianglePlane = getPlaneOfTriangle(_verticesList[p1], _verticesList[p2], _verticesList[p3]);
            BRepBuilderGeometryId faceId = brepBuilder.AddFace(BRepBuilderSurfaceGeometry.Create(trianglePlane, null), false);
            BRepBuilderGeometryId loopId = brepBuilder.AddLoop(faceId);

            //adding all three edges will finish the surface so that it is not open
            handleEdge(p1, p2, brepBuilder, loopId);
            handleEdge(p2, p3, brepBuilder, loopId);
            handleEdge(p3, p1, brepBuilder, loopId);

            brepBuilder.FinishLoop(loopId);

            brepBuilder.FinishFace(faceId);
            if( matId != null)
            {
                brepBuilder.SetFaceMaterialId(faceId, matId);
            }

        }

        /// <summary>
        /// Handles a polygon by calculating its plane and checking if points are coplanar above as well
        /// </summary>
        /// <param name="poly">points given as space separated list of indices pointing a list of data3d-node named 'vertices'</param>
        /// <param name="brepBuilder"></param>
        private void handlePolygon(XmlNode poly, BRepBuilder brepBuilder, ElementId matId)
        {
            string[] split = poly.Attributes["points"].Value.Split(' ');
            int p1 = int.Parse(poly.FirstChild.FirstChild.Attributes["p1"].Value);
            int p2 = int.Parse(poly.FirstChild.FirstChild.Attributes["p2"].Value);
            int p3 = int.Parse(poly.FirstChild.FirstChild.Attributes["p3"].Value);
            _logWriter.WriteLine("First three points: " + p1.ToString() + " " + p2.ToString() + " " + p3.ToString());
            //creates a face on the polygon
            Plane polygonPlane = getPlaneOfTriangle(_verticesList[p1], _verticesList[p2], _verticesList[p3]);
            BRepBuilderGeometryId faceId = brepBuilder.AddFace(BRepBuilderSurfaceGeometry.Create(polygonPlane, null), false);
            BRepBuilderGeometryId loopId = brepBuilder.AddLoop(faceId);
            for (int i = 1; i < split.Length; i++)
            {
                int p_start = int.Parse(split[i - 1]);
                int p_end = int.Parse(split[i]);
                handleEdge(p_start, p_end, brepBuilder, loopId);
            }
            brepBuilder.FinishLoop(loopId);
            brepBuilder.FinishFace(faceId);
            if (matId != null)
            {
                brepBuilder.SetFaceMaterialId(faceId, matId);
            }
        }

        /// <summary>
        /// The key does not depend on direction: edges 3-1 and 1-3 both give "1|3". The first use
        /// creates the edge going forward, and later uses add it reversed.
        /// </summary>
        private void handleEdge(int p1, int p2, BRepBuilder brepBuilder, BRepBuilderGeometryId loopId)
        {
            string edgeKey;
            if (p1 < p2)
            {
                edgeKey = p1 + "|" + p2;
            }
            else
            {
                edgeKey = p2 + "|" + p1;
            }
            if (_edgesDict.ContainsKey(edgeKey))
            {
                brepBuilder.AddCoEdge(loopId, _edgesDict[edgeKey], true);
                return;
            }
            BRepBuilderGeometryId edgeId = brepBuilder.AddEdge(BRepBuilderEdgeGeometry.Create(_verticesList[p1], _verticesList[p2]));
            _edgesDict.Add(edgeKey, edgeId);
            brepBuilder.AddCoEdge(loopId, edgeId, false);
        }

        /// <summary>
        /// Normal is (p2-p1)x(p3-p1), so counterclockwise vertex order faces the viewer. Collinear
        /// points give a zero-length normal, and dividing by it yields NaN.
        /// </summary>
        private static Plane getPlaneOfTriangle(XYZ p1, XYZ p2, XYZ p3)
        {
            XYZ u = p2 - p1;
            XYZ v = p3 - p1;
            XYZ nVector = u.CrossProduct(v);
            nVector = nVector / (nVector.GetLength()); //normalized nVector;
            return Plane.CreateByNormalAndOrigin(nVector, p1);
        }


        /// <summary>
        /// Creates a TessellatedShape as an alternative.
        /// The TessellatedShape is equivalent to an open or closed BRepBuilder shape.
        /// </summary>
        /// <param name="doc"> The revit model in which the shape should be created </param>
        /// <param name="objectNode"> An XmlNode that of the face/solid which should be created </param>
        /// <param name="id"> the id that the shape will have inside the revit project </param>
        /// <param name="name"> the name that the shape will have inside the revit project </param>
        private ElementId createTessellatedShape(Document doc, XmlNode objectNode, string id, string name, bool solid, ElementId materialId)
        {

            TessellatedShapeBuilder tsBuilder = new TessellatedShapeBuilder();
            tsBuilder.OpenConnectedFaceSet(solid);


            // Collects every triangle at any depth below the node; there is no count limit here,
            // unlike the BRepBuilder path.
            handleTrianglesRecursively(objectNode, tsBuilder, materialId);


            tsBuilder.CloseConnectedFaceSet();

            // Without an explicit target, the builder uses its default target and fallback.
            if (solid)
            {
                tsBuilder.Target = TessellatedShapeBuilderTarget.Solid;
            }
            tsBuilder.Build();
            TessellatedShapeBuilderResult tsBuilderResult = tsBuilder.GetBuildResult();
            DirectShape ds = DirectShape.CreateElement(doc, new ElementId(BuiltInCategory.OST_GenericModel));
            ds.ApplicationId = "valnevo Revit Plugin";
            ds.ApplicationDataId = id;
            ds.Name = assertValidRevitObjectName(name);
            try
            {
                ds.SetShape(tsBuilderResult.GetGeometricalObjects());
            }
            catch
            {
                // the empty element goes, as the object is counted as skipped
                doc.Delete(ds.Id);
                throw;
            }
            if (solid)
            {
                _stats.solidTess++;
            }
            else
            {
                _stats.openTess++;
            }
            return ds.Id;
        }

        /// <summary>
        /// Handles a triangle by adding it to the TessellatedShapeBuilder
        /// Recusively calls all child nodes until a triangle is found
        /// </summary>
        /// <param name="possiblyT">Current node, maybe a triangle or only a wrapping node</param>
        /// <param name="tsBuilder">TesselatedShapeBuilder that handles the building</param>
        private void handleTrianglesRecursively(XmlNode possiblyT, TessellatedShapeBuilder tsBuilder, ElementId matId)
        {
            if (possiblyT.Name == "t")
            {
                List<XYZ> pts = new List<XYZ>(3);
                //reading indexes of points and retrieving the corresponding XYZ coordinates
                pts.Add(_verticesList[int.Parse(possiblyT.Attributes["p1"].Value)]);
                pts.Add(_verticesList[int.Parse(possiblyT.Attributes["p2"].Value)]);
                pts.Add(_verticesList[int.Parse(possiblyT.Attributes["p3"].Value)]);
                tsBuilder.AddFace(new TessellatedFace(pts, matId));
            }
            else
            {
                XmlNodeList children = possiblyT.ChildNodes;

                foreach (XmlNode child in children)
                {
                    handleTrianglesRecursively(child, tsBuilder, matId);
                }
            }
        }


        #endregion createShapes

        private string assertValidRevitObjectName(string name)
        {
            // First tries removing colons; if the name is still invalid, a new random GUID string
            // replaces it.
            if (!Autodesk.Revit.DB.NamingUtils.IsValidName(name)) //words like 'line' cannot be used as names
            {
                string oldName = name;
                name = name.Replace(":", "");
                if (!Autodesk.Revit.DB.NamingUtils.IsValidName(name))
                {
                    Guid g = Guid.NewGuid();
                    name = g.ToString();
                }
                _logWriter.WriteLine("   WARNING: '" + oldName + "' is not a valid Revit Object name, replacing by '" + name + "'");
                _stats.nameChanged++;
            }
            return name;
        }

        /// <summary>
        /// gets the statistics of the objects that where just importet
        /// </summary>
        /// <returns>the statistics of how many objects of which kind where inmported</returns>
        public ImportStatistics getImportStatistics()
        {
            return _stats;
        }
    }
}
