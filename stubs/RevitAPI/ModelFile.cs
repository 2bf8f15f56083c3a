// Stand-in for the Revit API (Revit is not to be had here): reads and writes a model in this stand-in's
// own plain XML form, since a Revit project file cannot be had. One <element> per element, with its
// class, category, relations and <param> children; <binding> for project parameters, <workset>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Autodesk.Revit.DB
{
    internal static class ModelFile
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        static readonly Dictionary<string, Type> Classes = new[]
        {
            typeof(Element), typeof(ElementType), typeof(Family), typeof(FamilySymbol), typeof(FamilyInstance),
            typeof(Level), typeof(Phase), typeof(Grid), typeof(AssemblyInstance), typeof(Part), typeof(View),
            typeof(View3D), typeof(Material), typeof(GroupType), typeof(Group), typeof(SiteLocation),
            typeof(ProjectLocation), typeof(DirectShape), typeof(Architecture.Room)
        }.ToDictionary(t => t.Name);

        static string Attr(XmlElement x, string name) { return x.HasAttribute(name) ? x.GetAttribute(name) : null; }
        static ElementId Id(string s) { return string.IsNullOrEmpty(s) ? ElementId.InvalidElementId : new ElementId(int.Parse(s, Inv)); }
        static double D(string s) { return string.IsNullOrEmpty(s) ? 0.0 : double.Parse(s, Inv); }
        static string S(double d) { return d.ToString("R", Inv); }
        static XYZ P(string[] v, int i) { return new XYZ(D(v[i]), D(v[i + 1]), D(v[i + 2])); }
        static string S(XYZ p) { return S(p.X) + " " + S(p.Y) + " " + S(p.Z); }
        static string[] Split(string s) { return s.Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries); }

        internal static Document Load(string path)
        {
            var xml = new XmlDocument();
            xml.Load(path);
            var doc = new Document { PathName = path };
            XmlElement root = xml.DocumentElement;

            foreach (XmlElement w in root.GetElementsByTagName("workset"))
                doc.Worksets.Worksets[int.Parse(w.GetAttribute("id"))] = new Workset(int.Parse(w.GetAttribute("id")), w.GetAttribute("name"));

            foreach (XmlElement b in root.GetElementsByTagName("binding"))
            {
                var cats = new CategorySet();
                // Each binding read back covers all categories that allow bound parameters,
                // because Save writes no category list; in Revit a binding keeps the category set
                // it was made with.
                foreach (Category c in doc.Settings.Categories) if (c.AllowsBoundParameters) cats.Insert(c);
                // Bound parameters come back with an ExternalDefinition here, while in Revit the
                // definitions of an opened project's bound parameters are InternalDefinition
                // objects.
                var def = Definition(doc, b.GetAttribute("name"), b.GetAttribute("type"), Attr(b, "group"), true);
                doc.ParameterBindings.Insert(def, b.GetAttribute("kind") == "type" ? (Binding)new TypeBinding(cats) : new InstanceBinding(cats), def.ParameterGroup);
            }

            var associations = new List<KeyValuePair<Parameter, string>>();
            foreach (XmlElement x in root.GetElementsByTagName("element"))
            {
                var e = (Element)Activator.CreateInstance(Classes[Attr(x, "class") ?? "Element"], true);
                e.Id = Id(x.GetAttribute("id"));
                e.UniqueId = Attr(x, "uniqueId");
                e.Name = Attr(x, "name") ?? "";
                if (Attr(x, "category") != null) e.Category = doc.GetCategory((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), x.GetAttribute("category")));
                e.TypeId = Id(Attr(x, "type"));
                e.LevelId = Id(Attr(x, "level"));
                e.GroupId = Id(Attr(x, "group"));
                e.AssemblyInstanceId = Id(Attr(x, "assembly"));
                e.WorksetIdValue = Attr(x, "workset") == null ? 0 : int.Parse(x.GetAttribute("workset"));
                if (Attr(x, "materials") != null) e.MaterialIds = Split(x.GetAttribute("materials")).Select(Id).ToList();
                // An element flagged with geometry gets only an empty list, and Save writes only
                // the flag, so its geometry is lost on a save; only DirectShape faces are kept, as
                // point lists with a material. Revit keeps element geometry in the file.
                if (Attr(x, "geometry") == "true") e.Geometry = new List<GeometryObject>();
                if (Attr(x, "point") != null) e.Location = new LocationPoint { Point = P(Split(x.GetAttribute("point")), 0) };
                if (Attr(x, "curve") != null)
                {
                    string[] v = Split(x.GetAttribute("curve"));
                    e.Location = new LocationCurve { Curve = Line.CreateBound(P(v, 0), P(v, 3)) };
                }
                if (Attr(x, "bbox") != null)
                {
                    string[] v = Split(x.GetAttribute("bbox"));
                    e.Box = new BoundingBoxXYZ { Min = P(v, 0), Max = P(v, 3) };
                }
                LoadKind(e, x);
                foreach (XmlElement px in x.GetElementsByTagName("param"))
                {
                    var p = new Parameter(e, Definition(doc, px.GetAttribute("name"), Attr(px, "type") ?? "Text", Attr(px, "group"), false));
                    if (Attr(px, "storage") != null) p.StorageType = (StorageType)Enum.Parse(typeof(StorageType), px.GetAttribute("storage"));
                    if (Attr(px, "builtin") != null) p.BuiltIn = (BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), px.GetAttribute("builtin"));
                    if (Attr(px, "unit") != null) p.Unit = (DisplayUnitType)Enum.Parse(typeof(DisplayUnitType), px.GetAttribute("unit"));
                    p.IsReadOnly = Attr(px, "readonly") == "true";
                    if (Attr(px, "unset") != "true")
                    {
                        string t = px.InnerText;
                        switch (p.StorageType)
                        {
                            case StorageType.Double: p.Value = D(t); break;
                            case StorageType.Integer: p.Value = int.Parse(t, Inv); break;
                            case StorageType.ElementId: p.Value = Id(t); break;
                            default: p.Value = t; break;
                        }
                        p.ValueSet = true;
                    }
                    if (Attr(px, "associated") != null) associations.Add(new KeyValuePair<Parameter, string>(p, px.GetAttribute("associated")));
                    e.OwnParameters.Add(p);
                }
                doc.Add(e);
            }

            foreach (var a in associations)
            {
                var top = (FamilyInstance)a.Key.Element;
                while (top.SuperComponent is FamilyInstance) top = (FamilyInstance)top.SuperComponent;
                a.Key.AssociatedWith = top.LookupParameter(a.Value) ?? top.Symbol.LookupParameter(a.Value);
            }
            doc.SiteLocation = doc.Elements.Values.OfType<SiteLocation>().FirstOrDefault();
            doc.ActiveView = doc.GetElement(Id(Attr(root, "activeView"))) as View;
            return doc;
        }

        static Definition Definition(Document doc, string name, string type, string group, bool external)
        {
            var pt = (ParameterType)Enum.Parse(typeof(ParameterType), type);
            // Definitions are shared per name and parameter type across the whole document, so
            // params with the same name and type on different elements get one Definition object;
            // Revit can hold distinct parameters that share a name.
            string key = name + "##" + pt;
            if (!doc.DefinitionTable.ContainsKey(key))
            {
                var g = group == null ? BuiltInParameterGroup.INVALID : (BuiltInParameterGroup)Enum.Parse(typeof(BuiltInParameterGroup), group);
                doc.DefinitionTable[key] = external ? (Definition)new ExternalDefinition(name, pt) { ParameterGroup = g } : new InternalDefinition(name, pt, g);
            }
            return doc.DefinitionTable[key];
        }

        static void LoadKind(Element e, XmlElement x)
        {
            if (e is FamilySymbol) ((FamilySymbol)e).FamilyId = Id(Attr(x, "family"));
            if (e is FamilyInstance)
            {
                var fi = (FamilyInstance)e;
                fi.SuperComponentId = Id(Attr(x, "superComponent"));
                fi.FromRoomId = Id(Attr(x, "fromRoom"));
                fi.ToRoomId = Id(Attr(x, "toRoom"));
            }
            if (e is Part && Attr(x, "sources") != null) ((Part)e).SourceIds = Split(x.GetAttribute("sources")).Select(Id).ToList();
            if (e is View) ((View)e).IsTemplate = Attr(x, "template") == "true";
            if (e is Material)
            {
                var m = (Material)e;
                string[] c = Split(Attr(x, "color") ?? "127 127 127");
                m.Color = new Color(byte.Parse(c[0]), byte.Parse(c[1]), byte.Parse(c[2]));
                m.Shininess = int.Parse(Attr(x, "shininess") ?? "0");
                m.Transparency = int.Parse(Attr(x, "transparency") ?? "0");
            }
            if (e is SiteLocation)
            {
                var s = (SiteLocation)e;
                s.Latitude = D(Attr(x, "latitude")); s.Longitude = D(Attr(x, "longitude")); s.Elevation = D(Attr(x, "elevation"));
            }
            if (e is ProjectLocation)
                ((ProjectLocation)e).Position = new ProjectPosition(D(Attr(x, "eastWest")), D(Attr(x, "northSouth")), D(Attr(x, "elevation")), D(Attr(x, "angle")));
            if (e is DirectShape)
            {
                var ds = (DirectShape)e;
                ds.ApplicationId = Attr(x, "applicationId");
                ds.ApplicationDataId = Attr(x, "applicationDataId");
                var faces = new List<Face>();
                foreach (XmlElement f in x.GetElementsByTagName("face"))
                {
                    string[] v = Split(f.GetAttribute("points"));
                    var pts = new List<XYZ>();
                    for (int i = 0; i + 2 < v.Length; i += 3) pts.Add(P(v, i));
                    faces.Add(new Face(pts, Id(Attr(f, "material"))));
                }
                if (faces.Count > 0) ds.Geometry = new List<GeometryObject> { new Solid(faces) };
            }
        }

        internal static void Save(Document doc, string path)
        {
            var settings = new XmlWriterSettings { Indent = true, CheckCharacters = false };
            using (XmlWriter w = XmlWriter.Create(path, settings))
            {
                w.WriteStartElement("model");
                if (doc.ActiveView != null) w.WriteAttributeString("activeView", doc.ActiveView.Id.ToString());
                foreach (Workset ws in doc.Worksets.Worksets.Values)
                {
                    w.WriteStartElement("workset");
                    w.WriteAttributeString("id", ws.Id.IntegerValue.ToString());
                    w.WriteAttributeString("name", ws.Name);
                    w.WriteEndElement();
                }
                foreach (BindingMap.Entry b in doc.ParameterBindings.Entries)
                {
                    w.WriteStartElement("binding");
                    w.WriteAttributeString("name", b.Definition.Name);
                    w.WriteAttributeString("type", b.Definition.ParameterType.ToString());
                    w.WriteAttributeString("group", b.Definition.ParameterGroup.ToString());
                    w.WriteAttributeString("kind", b.Binding is TypeBinding ? "type" : "instance");
                    w.WriteEndElement();
                }
                foreach (Element e in doc.Elements.Values.OrderBy(e => e.Id.IntegerValue))
                    SaveElement(w, e);
                w.WriteEndElement();
            }
        }

        static void Opt(XmlWriter w, string name, string value) { if (!string.IsNullOrEmpty(value)) w.WriteAttributeString(name, value); }
        static void Opt(XmlWriter w, string name, ElementId id) { if (id != null && id != ElementId.InvalidElementId) w.WriteAttributeString(name, id.ToString()); }

        static void SaveElement(XmlWriter w, Element e)
        {
            w.WriteStartElement("element");
            w.WriteAttributeString("id", e.Id.ToString());
            w.WriteAttributeString("class", e.GetType().Name);
            w.WriteAttributeString("uniqueId", e.UniqueId);
            Opt(w, "name", e is Group ? null : e.Name);
            if (e.Category != null) w.WriteAttributeString("category", e.Category.BuiltIn.ToString());
            Opt(w, "type", e.TypeId);
            Opt(w, "level", e.LevelId);
            Opt(w, "group", e.GroupId);
            Opt(w, "assembly", e.AssemblyInstanceId);
            if (e.WorksetIdValue > 0) w.WriteAttributeString("workset", e.WorksetIdValue.ToString());
            if (e.MaterialIds.Count > 0) w.WriteAttributeString("materials", string.Join(" ", e.MaterialIds));
            if (e.Geometry != null && !(e is DirectShape)) w.WriteAttributeString("geometry", "true");
            if (e.Location is LocationPoint) w.WriteAttributeString("point", S(((LocationPoint)e.Location).Point));
            if (e.Location is LocationCurve)
                w.WriteAttributeString("curve", S(((LocationCurve)e.Location).Curve.GetEndPoint(0)) + " " + S(((LocationCurve)e.Location).Curve.GetEndPoint(1)));
            if (e.Box != null) w.WriteAttributeString("bbox", S(e.Box.Min) + " " + S(e.Box.Max));
            if (e is FamilySymbol) Opt(w, "family", ((FamilySymbol)e).FamilyId);
            if (e is FamilyInstance)
            {
                Opt(w, "superComponent", ((FamilyInstance)e).SuperComponentId);
                Opt(w, "fromRoom", ((FamilyInstance)e).FromRoomId);
                Opt(w, "toRoom", ((FamilyInstance)e).ToRoomId);
            }
            if (e is Part && ((Part)e).SourceIds.Count > 0) w.WriteAttributeString("sources", string.Join(" ", ((Part)e).SourceIds));
            if (e is View && ((View)e).IsTemplate) w.WriteAttributeString("template", "true");
            if (e is Material)
            {
                var m = (Material)e;
                w.WriteAttributeString("color", m.Color.Red + " " + m.Color.Green + " " + m.Color.Blue);
                w.WriteAttributeString("shininess", m.Shininess.ToString());
                w.WriteAttributeString("transparency", m.Transparency.ToString());
            }
            if (e is SiteLocation)
            {
                var s = (SiteLocation)e;
                w.WriteAttributeString("latitude", S(s.Latitude)); w.WriteAttributeString("longitude", S(s.Longitude)); w.WriteAttributeString("elevation", S(s.Elevation));
            }
            if (e is ProjectLocation)
            {
                var p = ((ProjectLocation)e).Position;
                w.WriteAttributeString("eastWest", S(p.EastWest)); w.WriteAttributeString("northSouth", S(p.NorthSouth));
                w.WriteAttributeString("elevation", S(p.Elevation)); w.WriteAttributeString("angle", S(p.Angle));
            }
            if (e is DirectShape)
            {
                Opt(w, "applicationId", ((DirectShape)e).ApplicationId);
                Opt(w, "applicationDataId", ((DirectShape)e).ApplicationDataId);
            }
            foreach (Parameter p in e.AllParameters()) SaveParameter(w, p);
            if (e is DirectShape && e.Geometry != null)
                foreach (Face f in e.Geometry.OfType<Solid>().SelectMany(s => s.Faces))
                {
                    w.WriteStartElement("face");
                    Opt(w, "material", f.MaterialElementId);
                    w.WriteAttributeString("points", string.Join(" ", f.Vertices.Select(S)));
                    w.WriteEndElement();
                }
            w.WriteEndElement();
        }

        static void SaveParameter(XmlWriter w, Parameter p)
        {
            w.WriteStartElement("param");
            w.WriteAttributeString("name", p.Definition.Name);
            w.WriteAttributeString("type", p.Definition.ParameterType.ToString());
            if (p.StorageType != Parameter.StorageOf(p.Definition.ParameterType)) w.WriteAttributeString("storage", p.StorageType.ToString());
            if (p.Definition.ParameterGroup != BuiltInParameterGroup.INVALID) w.WriteAttributeString("group", p.Definition.ParameterGroup.ToString());
            if (p.Unit != null) w.WriteAttributeString("unit", p.Unit.Value.ToString());
            if (p.IsReadOnly) w.WriteAttributeString("readonly", "true");
            if (p.BuiltIn != BuiltInParameter.INVALID) w.WriteAttributeString("builtin", p.BuiltIn.ToString());
            if (p.AssociatedWith != null) w.WriteAttributeString("associated", p.AssociatedWith.Definition.Name);
            if (!p.ValueSet) w.WriteAttributeString("unset", "true");
            else if (p.Value is double) w.WriteString(S((double)p.Value));
            else if (p.Value != null) w.WriteString(p.Value.ToString());
            w.WriteEndElement();
        }
    }
}
