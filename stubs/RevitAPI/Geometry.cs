// Stand-in for the Revit API (Revit is not to be had here): points, locations, and the BRep and
// tessellated shape builders, which collect the faces they are given for a DirectShape.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static XYZ operator -(XYZ a, XYZ b) { return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static XYZ operator -(XYZ a) { return new XYZ(-a.X, -a.Y, -a.Z); }
        public static XYZ operator *(double d, XYZ a) { return new XYZ(d * a.X, d * a.Y, d * a.Z); }
        public static XYZ operator *(XYZ a, double d) { return d * a; }
        public static XYZ operator /(XYZ a, double d) { return new XYZ(a.X / d, a.Y / d, a.Z / d); }
        public XYZ Subtract(XYZ other) { return this - other; }
        public XYZ CrossProduct(XYZ v) { return new XYZ(Y * v.Z - Z * v.Y, Z * v.X - X * v.Z, X * v.Y - Y * v.X); }
        public double DotProduct(XYZ v) { return X * v.X + Y * v.Y + Z * v.Z; }
        public double GetLength() { return Math.Sqrt(DotProduct(this)); }
        public bool IsAlmostEqualTo(XYZ other) { return (this - other).GetLength() < 1e-9; }
        public override string ToString() { return "(" + X + ", " + Y + ", " + Z + ")"; }
    }

    public class BoundingBoxXYZ
    {
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
    }

    public class BoundingBoxUV { }

    public abstract class GeometryObject { }

    public class Options { }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        List<GeometryObject> _objects;
        internal GeometryElement(List<GeometryObject> objects) { _objects = objects; }
        public IEnumerator<GeometryObject> GetEnumerator() { return _objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A planar face given by its outer loop's vertices.</summary>
    public class Face : GeometryObject
    {
        internal Face(IList<XYZ> vertices, ElementId material) { Vertices = vertices.ToList(); MaterialElementId = material ?? ElementId.InvalidElementId; }
        internal List<XYZ> Vertices;
        public ElementId MaterialElementId { get; internal set; }
    }

    public class Solid : GeometryObject
    {
        internal Solid(List<Face> faces) { Faces = faces; }
        public List<Face> Faces { get; private set; }
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
    }

    public class Line : Curve
    {
        XYZ _p0, _p1;
        /// <summary>
        /// CreateBound takes any two points here, even the same point twice; Revit throws when the
        /// end points are closer than its short-curve tolerance.
        /// </summary>
        public static Line CreateBound(XYZ p0, XYZ p1) { return new Line { _p0 = p0, _p1 = p1 }; }
        public override XYZ GetEndPoint(int index) { return index == 0 ? _p0 : _p1; }
    }

    public abstract class Surface { }

    public class Plane : Surface
    {
        public XYZ Normal { get; private set; }
        public XYZ Origin { get; private set; }
        /// <summary>The normal must be a unit vector: a zero or NaN normal (a degenerate triangle) is refused.</summary>
        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            if (double.IsNaN(normal.GetLength()) || Math.Abs(normal.GetLength() - 1.0) > 1e-6)
                throw new Exceptions.ArgumentException("The normal is not a unit vector.");
            return new Plane { Normal = normal, Origin = origin };
        }
    }

    public abstract class Location { }

    public class LocationPoint : Location
    {
        public XYZ Point { get; internal set; }
    }

    public class LocationCurve : Location
    {
        public Curve Curve { get; internal set; }
    }

    public class BRepBuilderGeometryId
    {
        internal BRepBuilderGeometryId(int id) { Id = id; }
        internal int Id;
    }

    public class BRepBuilderSurfaceGeometry
    {
        internal Surface Surface;
        public static BRepBuilderSurfaceGeometry Create(Surface surface, BoundingBoxUV bounds) { return new BRepBuilderSurfaceGeometry { Surface = surface }; }
    }

    public class BRepBuilderEdgeGeometry
    {
        internal XYZ Start, End;
        public static BRepBuilderEdgeGeometry Create(XYZ start, XYZ end)
        {
            if (start.IsAlmostEqualTo(end)) throw new Exceptions.ArgumentException("The edge has no length.");
            return new BRepBuilderEdgeGeometry { Start = start, End = end };
        }
    }

    /// <summary>Collects faces made of loops of co-edges. Finish checks the shape: every loop is closed
    /// (each co-edge starts where the previous one ends) and, as a shell must, no edge has more than two
    /// co-edges; IsResultAvailable then tells whether the shape can be used.</summary>
    public class BRepBuilder
    {
        class CoEdge { public int Edge; public bool Reversed; }
        class FaceData { public ElementId Material = ElementId.InvalidElementId; public List<int> Loops = new List<int>(); public bool Finished; }

        BRepType _type;
        int _next = 1;
        Dictionary<int, FaceData> _faces = new Dictionary<int, FaceData>();
        Dictionary<int, List<CoEdge>> _loops = new Dictionary<int, List<CoEdge>>();
        Dictionary<int, BRepBuilderEdgeGeometry> _edges = new Dictionary<int, BRepBuilderEdgeGeometry>();
        bool _finished, _valid;

        public BRepBuilder(BRepType type) { _type = type; }

        /// <summary>
        /// The surface and the reversed flag are ignored, so a face's shape comes only from the
        /// points of its first loop; Revit builds the face on the given surface and turns it over
        /// when the flag is true.
        /// </summary>
        public BRepBuilderGeometryId AddFace(BRepBuilderSurfaceGeometry surface, bool bFaceIsReversed)
        {
            _faces[_next] = new FaceData();
            return new BRepBuilderGeometryId(_next++);
        }

        public BRepBuilderGeometryId AddLoop(BRepBuilderGeometryId faceId)
        {
            _faces[faceId.Id].Loops.Add(_next);
            _loops[_next] = new List<CoEdge>();
            return new BRepBuilderGeometryId(_next++);
        }

        public BRepBuilderGeometryId AddEdge(BRepBuilderEdgeGeometry edge)
        {
            _edges[_next] = edge;
            return new BRepBuilderGeometryId(_next++);
        }

        public BRepBuilderGeometryId AddCoEdge(BRepBuilderGeometryId loopId, BRepBuilderGeometryId edgeId, bool bCoEdgeIsReversed)
        {
            _loops[loopId.Id].Add(new CoEdge { Edge = edgeId.Id, Reversed = bCoEdgeIsReversed });
            return new BRepBuilderGeometryId(_next++);
        }

        public void FinishLoop(BRepBuilderGeometryId loopId) { }
        public void FinishFace(BRepBuilderGeometryId faceId) { _faces[faceId.Id].Finished = true; }
        public void SetFaceMaterialId(BRepBuilderGeometryId faceId, ElementId materialId) { _faces[faceId.Id].Material = materialId; }

        XYZ From(CoEdge c) { return c.Reversed ? _edges[c.Edge].End : _edges[c.Edge].Start; }
        XYZ To(CoEdge c) { return c.Reversed ? _edges[c.Edge].Start : _edges[c.Edge].End; }

        /// <summary>
        /// The BRepType given to the constructor is never checked, so a Solid passes with edges
        /// used by only one co-edge; Revit requires a Solid to be a closed shell in which every
        /// edge is used twice.
        /// </summary>
        public void Finish()
        {
            _finished = true;
            _valid = _faces.Count > 0 && _faces.Values.All(f => f.Finished && f.Loops.Count > 0);
            foreach (List<CoEdge> loop in _loops.Values)
                for (int i = 0; i < loop.Count && _valid; i++)
                    _valid = loop.Count >= 3 && To(loop[i]).IsAlmostEqualTo(From(loop[(i + 1) % loop.Count]));
            if (_valid)
                _valid = _loops.Values.SelectMany(l => l).GroupBy(c => c.Edge).All(g => g.Count() <= 2);
        }

        public bool IsResultAvailable() { return _finished && _valid; }

        internal List<Face> GetFaces()
        {
            if (!IsResultAvailable()) throw new Exceptions.InvalidOperationException("The BRepBuilder has no result.");
            return _faces.Values.Select(f => new Face(_loops[f.Loops[0]].Select(From).ToList(), f.Material)).ToList();
        }
    }

    public class TessellatedFace
    {
        public TessellatedFace(IList<XYZ> outerLoopVertices, ElementId materialId)
        {
            Vertices = outerLoopVertices.ToList();
            MaterialId = materialId;
        }
        internal List<XYZ> Vertices;
        internal ElementId MaterialId;
    }

    /// <summary>Collects faces between OpenConnectedFaceSet and CloseConnectedFaceSet; Build makes one
    /// Solid of them, leaving out faces with fewer than three distinct vertices.</summary>
    public class TessellatedShapeBuilder
    {
        List<TessellatedFace> _faces = new List<TessellatedFace>();
        bool _open;
        TessellatedShapeBuilderResult _result;

        public TessellatedShapeBuilderTarget Target { get; set; }

        /// <summary>
        /// isSolid is ignored, and Target is never read: Build puts every face into one Solid
        /// whatever was asked, whereas Revit uses both to choose and check a solid or mesh result.
        /// </summary>
        public void OpenConnectedFaceSet(bool isSolid) { _open = true; }
        public void AddFace(TessellatedFace face)
        {
            if (!_open) throw new Exceptions.InvalidOperationException("No face set is open.");
            _faces.Add(face);
        }
        public void CloseConnectedFaceSet() { _open = false; }

        public void Build()
        {
            var faces = new List<Face>();
            foreach (TessellatedFace f in _faces)
            {
                var distinct = new List<XYZ>();
                foreach (XYZ p in f.Vertices) if (!distinct.Any(q => q.IsAlmostEqualTo(p))) distinct.Add(p);
                if (distinct.Count >= 3) faces.Add(new Face(f.Vertices, f.MaterialId));
            }
            _result = new TessellatedShapeBuilderResult(new List<GeometryObject> { new Solid(faces) });
        }

        public TessellatedShapeBuilderResult GetBuildResult()
        {
            if (_result == null) throw new Exceptions.InvalidOperationException("Build has not been called.");
            return _result;
        }
    }

    public class TessellatedShapeBuilderResult
    {
        IList<GeometryObject> _objects;
        internal TessellatedShapeBuilderResult(IList<GeometryObject> objects) { _objects = objects; }
        public IList<GeometryObject> GetGeometricalObjects() { return _objects; }
    }
}
