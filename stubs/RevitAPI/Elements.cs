// Stand-in for the Revit API (Revit is not to be had here): ids, elements and their kinds, kept in an
// in-memory Document. Only the members the add-in calls, doing their plain work on that model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);
        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory cat) { IntegerValue = (int)cat; }
        public ElementId(BuiltInParameter p) { IntegerValue = (int)p; }
        public int IntegerValue { get; private set; }
        public bool Equals(ElementId other) { return !ReferenceEquals(other, null) && other.IntegerValue == IntegerValue; }
        public override bool Equals(object obj) { return Equals(obj as ElementId); }
        public override int GetHashCode() { return IntegerValue; }
        public override string ToString() { return IntegerValue.ToString(); }
        public static bool operator ==(ElementId a, ElementId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
    }

    public class LinkElementId
    {
        public LinkElementId(ElementId hostId) { HostElementId = hostId; }
        public ElementId HostElementId { get; private set; }
    }

    public class Category
    {
        internal Category(BuiltInCategory cat) { BuiltIn = cat; Id = new ElementId(cat); }
        internal BuiltInCategory BuiltIn;
        public ElementId Id { get; private set; }
        public string Name { get { return Names.ContainsKey(BuiltIn) ? Names[BuiltIn] : BuiltIn.ToString(); } }
        /// <summary>Model categories take project parameters; the annotation-like ones do not.</summary>
        public bool AllowsBoundParameters
        {
            get { return BuiltIn != BuiltInCategory.OST_Views && BuiltIn != BuiltInCategory.OST_Constraints && BuiltIn != BuiltInCategory.OST_ProjectBasePoint; }
        }
        internal static readonly Dictionary<BuiltInCategory, string> Names = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_GenericModel, "Generic Models" }, { BuiltInCategory.OST_Walls, "Walls" },
            { BuiltInCategory.OST_Doors, "Doors" }, { BuiltInCategory.OST_Windows, "Windows" },
            { BuiltInCategory.OST_Floors, "Floors" }, { BuiltInCategory.OST_Roofs, "Roofs" },
            { BuiltInCategory.OST_Furniture, "Furniture" }, { BuiltInCategory.OST_Columns, "Columns" },
            { BuiltInCategory.OST_Rooms, "Rooms" }, { BuiltInCategory.OST_Levels, "Levels" },
            { BuiltInCategory.OST_Materials, "Materials" }, { BuiltInCategory.OST_Views, "Views" },
            { BuiltInCategory.OST_IOSModelGroups, "Model Groups" }, { BuiltInCategory.OST_Parts, "Parts" },
            { BuiltInCategory.OST_Assemblies, "Assemblies" }, { BuiltInCategory.OST_ProjectBasePoint, "Project Base Point" },
            { BuiltInCategory.OST_Constraints, "Constraints" }
        };
    }

    public class Categories : IEnumerable<Category>
    {
        internal List<Category> List = new List<Category>();
        public IEnumerator<Category> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Settings
    {
        internal Settings(Document doc) { _doc = doc; }
        Document _doc;
        public Categories Categories
        {
            get
            {
                var c = new Categories();
                foreach (BuiltInCategory b in Category.Names.Keys) c.List.Add(_doc.GetCategory(b));
                return c;
            }
        }
    }

    public class Element
    {
        internal List<Parameter> OwnParameters = new List<Parameter>();
        internal List<GeometryObject> Geometry;
        internal List<ElementId> MaterialIds = new List<ElementId>();
        internal ElementId TypeId = ElementId.InvalidElementId;
        internal BoundingBoxXYZ Box;
        internal int WorksetIdValue;
        internal bool Deleted;
        string _name = "";

        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; }
        public string UniqueId { get; internal set; }
        public virtual string Name { get { return _name; } set { _name = value; } }
        public Category Category { get; internal set; }
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId GroupId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId AssemblyInstanceId { get; internal set; } = ElementId.InvalidElementId;
        public Location Location { get; internal set; }
        public bool IsValidObject { get { return !Deleted; } }

        /// <summary>The element's own parameters, then those its category gets from project parameter bindings.</summary>
        public ParameterSet Parameters
        {
            get
            {
                var set = new ParameterSet();
                foreach (Parameter p in AllParameters()) set.Insert(p);
                return set;
            }
        }

        internal List<Parameter> AllParameters()
        {
            if (Document != null && Category != null)
            {
                foreach (var entry in Document.ParameterBindings.Entries)
                {
                    bool typeBinding = entry.Binding is TypeBinding;
                    if (typeBinding != (this is ElementType)) continue;
                    if (!entry.Binding.Categories.Contains(Category)) continue;
                    if (OwnParameters.Any(p => p.Definition == entry.Definition)) continue;
                    OwnParameters.Add(new Parameter(this, entry.Definition));
                }
            }
            return OwnParameters;
        }

        public IList<Parameter> GetParameters(string name) { return AllParameters().Where(p => p.Definition.Name == name).ToList(); }
        public IList<Parameter> GetOrderedParameters() { return AllParameters().ToList(); }
        public Parameter LookupParameter(string name) { return AllParameters().FirstOrDefault(p => p.Definition.Name == name); }
        public Parameter get_Parameter(BuiltInParameter id) { return AllParameters().FirstOrDefault(p => p.BuiltIn == id && id != BuiltInParameter.INVALID); }

        public GeometryElement get_Geometry(Options options)
        {
            // In this stub the options are ignored and the stored geometry list is returned as it
            // is. In Revit the options choose the detail level, the view and whether references
            // are computed.
            return Geometry == null ? null : new GeometryElement(Geometry);
        }

        public virtual ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials)
        {
            // In this stub returnPaintMaterials is ignored, so every stored id is returned either
            // way. In Revit, true returns only paint materials and false only the others.
            return MaterialIds.ToList();
        }

        public ElementId GetTypeId() { return TypeId; }

        /// <summary>
        /// In this stub the view is ignored and the same stored box comes back for any view. In
        /// Revit, passing a view gives the box as seen in that view.
        /// </summary>
        public BoundingBoxXYZ get_BoundingBox(View view) { return Box; }
    }

    public class ElementType : Element { }

    public class Family : Element { }

    public class FamilySymbol : ElementType
    {
        internal ElementId FamilyId = ElementId.InvalidElementId;
        public Family Family { get { return Document.GetElement(FamilyId) as Family; } }
    }

    public class FamilyInstance : Element
    {
        internal ElementId SuperComponentId = ElementId.InvalidElementId;
        internal ElementId FromRoomId = ElementId.InvalidElementId;
        internal ElementId ToRoomId = ElementId.InvalidElementId;
        public FamilySymbol Symbol { get { return Document.GetElement(TypeId) as FamilySymbol; } }
        public Element SuperComponent { get { return Document.GetElement(SuperComponentId); } }
        /// <summary>
        /// In this stub the phase is ignored for both the from-room and the to-room. Revit picks
        /// the room according to the given phase.
        /// </summary>
        public Architecture.Room get_FromRoom(Phase phase) { return Document.GetElement(FromRoomId) as Architecture.Room; }
        public Architecture.Room get_ToRoom(Phase phase) { return Document.GetElement(ToRoomId) as Architecture.Room; }
    }

    public class Level : Element { }
    public class Phase : Element { }
    public class Grid : Element { }
    public class AssemblyInstance : Element { }

    public class Part : Element
    {
        internal List<ElementId> SourceIds = new List<ElementId>();
        public ICollection<LinkElementId> GetSourceElementIds() { return SourceIds.Select(i => new LinkElementId(i)).ToList(); }
    }

    public class View : Element
    {
        public bool IsTemplate { get; internal set; }
    }

    public class View3D : View { }

    public class Color
    {
        public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; }
        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }
    }

    public class Material : Element
    {
        public Color Color { get; set; }
        public int Shininess { get; set; }
        public int Transparency { get; set; }

        /// <summary>Adds a material; a name already used by another material is refused.</summary>
        public static ElementId Create(Document document, string name)
        {
            if (document.Elements.Values.OfType<Material>().Any(m => m.Name == name))
                throw new Exceptions.ArgumentException("The name '" + name + "' is already in use.");
            var m2 = new Material { Color = new Color(127, 127, 127) };
            m2.Name = name;
            m2.Category = document.GetCategory(BuiltInCategory.OST_Materials);
            return document.Add(m2).Id;
        }
    }

    public class GroupType : ElementType
    {
        public GroupSet Groups
        {
            get
            {
                var set = new GroupSet();
                set.List.AddRange(Document.Elements.Values.OfType<Group>().Where(g => g.GroupType == this));
                return set;
            }
        }
    }

    public class GroupSet : IEnumerable<Group>
    {
        internal List<Group> List = new List<Group>();
        public int Size { get { return List.Count; } }
        public IEnumerator<Group> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Group : Element
    {
        public override string Name { get { return GroupType != null ? GroupType.Name : base.Name; } set { base.Name = value; } }
        public GroupType GroupType
        {
            get { return Document.GetElement(TypeId) as GroupType; }
            set { TypeId = value.Id; }
        }
        public ICollection<ElementId> GetMemberIds()
        {
            return Document.Elements.Values.Where(e => e.GroupId == Id).Select(e => e.Id).ToList();
        }
        /// <summary>Frees the members and deletes this group; the members' ids are returned.</summary>
        public ICollection<ElementId> UngroupMembers()
        {
            var ids = GetMemberIds();
            foreach (ElementId id in ids) Document.GetElement(id).GroupId = ElementId.InvalidElementId;
            Document.Delete(Id);
            return ids;
        }
    }

    public class SiteLocation : Element
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Elevation { get; set; }
    }

    public class ProjectPosition
    {
        public ProjectPosition(double eastWest, double northSouth, double elevation, double angle)
        {
            EastWest = eastWest; NorthSouth = northSouth; Elevation = elevation; Angle = angle;
        }
        public double EastWest { get; set; }
        public double NorthSouth { get; set; }
        public double Elevation { get; set; }
        public double Angle { get; set; }
    }

    public class ProjectLocation : Element
    {
        internal ProjectPosition Position = new ProjectPosition(0, 0, 0, 0);
        /// <summary>The position of the given point in this location's shared coordinates.</summary>
        public ProjectPosition GetProjectPosition(XYZ point)
        {
            // In this stub the offsets are added without turning the point by Angle. For example,
            // a position of (10, 20, 0) and a point of (1, 2, 3) give (11, 22, 3) whatever the
            // angle. Revit applies the project location's rotation.
            return new ProjectPosition(Position.EastWest + point.X, Position.NorthSouth + point.Y, Position.Elevation + point.Z, Position.Angle);
        }
    }

    public class DirectShape : Element
    {
        public string ApplicationId { get; set; }
        public string ApplicationDataId { get; set; }

        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            var ds = new DirectShape();
            ds.Category = document.GetCategory((BuiltInCategory)categoryId.IntegerValue);
            document.Add(ds);
            return ds;
        }

        public void SetShape(BRepBuilder builder) { SetFaces(builder.GetFaces()); }

        public void SetShape(IList<GeometryObject> shape)
        {
            var faces = new List<Face>();
            // In this stub only faces and solids are kept, and meshes or other geometry objects in
            // the list are dropped. Revit's SetShape keeps them.
            foreach (GeometryObject g in shape)
            {
                if (g is Face) faces.Add((Face)g);
                if (g is Solid) faces.AddRange(((Solid)g).Faces);
            }
            SetFaces(faces);
        }

        void SetFaces(List<Face> faces)
        {
            Geometry = new List<GeometryObject> { new Solid(faces) };
        }

        public override ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials)
        {
            if (Geometry == null) return base.GetMaterialIds(returnPaintMaterials);
            return Geometry.OfType<Solid>().SelectMany(s => s.Faces).Select(f => f.MaterialElementId)
                .Where(id => id != null && id != ElementId.InvalidElementId).Distinct().ToList();
        }
    }

    public class Workset
    {
        internal Workset(int id, string name) { Id = new WorksetId(id); Name = name; }
        public WorksetId Id { get; private set; }
        public string Name { get; private set; }
    }

    public class WorksetId
    {
        public static readonly WorksetId InvalidWorksetId = new WorksetId(-1);
        public WorksetId(int id) { IntegerValue = id; }
        public int IntegerValue { get; private set; }
        public override bool Equals(object obj) { return obj is WorksetId && ((WorksetId)obj).IntegerValue == IntegerValue; }
        public override int GetHashCode() { return IntegerValue; }
        public static bool operator ==(WorksetId a, WorksetId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(WorksetId a, WorksetId b) { return !(a == b); }
    }

    public class WorksetTable
    {
        internal Dictionary<int, Workset> Worksets = new Dictionary<int, Workset>();
        public Workset GetWorkset(WorksetId id) { return Worksets.ContainsKey(id.IntegerValue) ? Worksets[id.IntegerValue] : null; }
    }

    public static class NamingUtils
    {
        /// <summary>Names must not be empty or hold any of the characters \ : { } [ ] | ; &lt; &gt; ? ` ~.</summary>
        public static bool IsValidName(string name)
        {
            return !string.IsNullOrEmpty(name) && name.IndexOfAny("\\:{}[]|;<>?`~".ToCharArray()) < 0;
        }
    }

    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementId, XYZ translation)
        {
            Element e = document.GetElement(elementId);
            // In this stub only point locations and stored boxes are shifted, and elements with
            // other kinds of location keep them. Revit moves the whole element.
            if (e.Location is LocationPoint) ((LocationPoint)e.Location).Point = ((LocationPoint)e.Location).Point + translation;
            if (e.Box != null) e.Box = new BoundingBoxXYZ { Min = e.Box.Min + translation, Max = e.Box.Max + translation };
        }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element { }
}
