// Stand-in for the Revit API (Revit is not to be had here): the in-memory document, its collectors,
// transactions and the DWF/DWFx export, which writes a plain-text file in place of Revit's renderer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        internal Dictionary<int, Element> Elements = new Dictionary<int, Element>();
        internal Dictionary<BuiltInCategory, Category> CategoryTable = new Dictionary<BuiltInCategory, Category>();
        internal Dictionary<string, Definition> DefinitionTable = new Dictionary<string, Definition>();
        internal WorksetTable Worksets = new WorksetTable();
        /// <summary>Parameter values set since the document was opened, oldest first, so transactions can roll back.</summary>
        internal List<KeyValuePair<Parameter, object>> Journal = new List<KeyValuePair<Parameter, object>>();
        internal int NextId = 100000;
        internal FamilyManager FamilyManagerOfFamily;

        public Document()
        {
            ParameterBindings = new BindingMap(this);
            Settings = new Settings(this);
            Create = new Creation.Document(this);
        }

        public string PathName { get; internal set; } = "";
        public View ActiveView { get; set; }
        public SiteLocation SiteLocation { get; internal set; }
        public BindingMap ParameterBindings { get; private set; }
        public Settings Settings { get; private set; }
        public Creation.Document Create { get; private set; }
        public FamilyManager FamilyManager { get { return FamilyManagerOfFamily; } }

        public ProjectLocationSet ProjectLocations
        {
            get { var s = new ProjectLocationSet(); s.List.AddRange(Elements.Values.OfType<ProjectLocation>()); return s; }
        }

        public PhaseArray Phases
        {
            get { var s = new PhaseArray(); s.List.AddRange(Elements.Values.OfType<Phase>()); return s; }
        }

        internal Category GetCategory(BuiltInCategory cat)
        {
            if (cat == BuiltInCategory.INVALID) return null;
            if (!CategoryTable.ContainsKey(cat)) CategoryTable[cat] = new Category(cat);
            return CategoryTable[cat];
        }

        /// <summary>Gives the element an id (unless it has one) and a UniqueId: a GUID, '-', and the id as 8 hex digits.</summary>
        internal Element Add(Element e)
        {
            if (e.Id == null) e.Id = new ElementId(NextId++);
            else NextId = Math.Max(NextId, e.Id.IntegerValue + 1);
            if (e.UniqueId == null) e.UniqueId = Guid.NewGuid().ToString() + "-" + e.Id.IntegerValue.ToString("x8");
            e.Document = this;
            Elements[e.Id.IntegerValue] = e;
            return e;
        }

        public Element GetElement(ElementId id)
        {
            Element e;
            return id != null && Elements.TryGetValue(id.IntegerValue, out e) ? e : null;
        }

        public Element GetElement(string uniqueId)
        {
            return Elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);
        }

        /// <summary>Deletes the element, and the members of a group, or the groups of a group type, with it.</summary>
        public ICollection<ElementId> Delete(ElementId id)
        {
            var deleted = new List<ElementId>();
            Element e = GetElement(id);
            if (e == null) throw new Exceptions.ArgumentException("The element " + id + " does not exist.");
            if (e is GroupType)
                foreach (Group g in ((GroupType)e).Groups) deleted.AddRange(Delete(g.Id));
            if (e is Group)
                foreach (ElementId m in ((Group)e).GetMemberIds()) deleted.AddRange(Delete(m));
            Elements.Remove(id.IntegerValue);
            e.Deleted = true;
            deleted.Add(id);
            return deleted;
        }

        public WorksetId GetWorksetId(ElementId id)
        {
            Element e = GetElement(id);
            return e == null || e.WorksetIdValue <= 0 ? WorksetId.InvalidWorksetId : new WorksetId(e.WorksetIdValue);
        }

        public WorksetTable GetWorksetTable() { return Worksets; }

        /// <summary>Opens the family of a loaded family for editing: its family parameters are those of the
        /// host instances' (or their types') parameters that nested instances' parameters are associated with. As in Revit, the
        /// associated parameters belong to the family document's own nested instances (copies of the project's,
        /// with their symbols), placed in the family's coordinates: relative to the host instance's point.</summary>
        public Document EditFamily(Family family)
        {
            // In this stub the family document holds only the parameters and nested instance
            // copies gathered below, with no geometry or other family content. In Revit,
            // EditFamily opens the whole family document.
            var famDoc = new Document();
            famDoc.FamilyManagerOfFamily = new FamilyManager();
            var byHost = new Dictionary<Definition, FamilyParameter>();
            var copies = new Dictionary<Element, Element>();
            foreach (Element e in Elements.Values)
                foreach (Parameter p in e.OwnParameters.Where(p => p.AssociatedWith != null))
                {
                    var host = (FamilyInstance)e;
                    while (host.SuperComponent is FamilyInstance) host = (FamilyInstance)host.SuperComponent;
                    if (host == null || host.Symbol == null || host.Symbol.FamilyId != family.Id) continue;
                    Definition d = p.AssociatedWith.Definition;
                    if (!byHost.ContainsKey(d))
                    {
                        byHost[d] = new FamilyParameter(d);
                        famDoc.FamilyManagerOfFamily.Parameters.List.Add(byHost[d]);
                    }
                    var nested = (FamilyInstance)e;
                    FamilySymbol symbol = nested.Symbol;
                    if (symbol != null && !copies.ContainsKey(symbol))
                        copies[symbol] = famDoc.Add(new FamilySymbol { Name = symbol.Name, Category = symbol.Category, FamilyId = symbol.FamilyId, Box = symbol.Box });
                    if (!copies.ContainsKey(e))
                    {
                        var point = e.Location as LocationPoint;
                        var origin = host.Location as LocationPoint;
                        copies[e] = famDoc.Add(new FamilyInstance
                        {
                            Name = e.Name, Category = e.Category, TypeId = symbol == null ? ElementId.InvalidElementId : copies[symbol].Id,
                            Location = point == null ? null : new LocationPoint { Point = origin == null ? point.Point : point.Point - origin.Point }
                        });
                    }
                    var inFamily = new Parameter(copies[e], p.Definition) { IsReadOnly = p.IsReadOnly, Value = p.Value, ValueSet = p.ValueSet };
                    copies[e].OwnParameters.Add(inFamily);
                    byHost[d].AssociatedParameters.Insert(inFamily);
                }
            return famDoc;
        }

        public bool Export(string folder, string name, ViewSet views, DWFExportOptions options)
        {
            return WriteExport(Path.Combine(folder, name + ".dwf"), "DWF", views, options);
        }

        public bool Export(string folder, string name, ViewSet views, DWFXExportOptions options)
        {
            return WriteExport(Path.Combine(folder, name + ".dwfx"), "DWFx", views, options);
        }

        bool WriteExport(string file, string format, ViewSet views, DWFExportOptions o)
        {
            using (var w = new StreamWriter(file))
            {
                w.WriteLine(format + " export (Revit API stand-in: no drawing is rendered)");
                w.WriteLine("model: " + PathName);
                foreach (View v in views) w.WriteLine("view: " + v.Id + " " + v.Name);
                w.WriteLine("ExportObjectData=" + o.ExportObjectData + " ExportingAreas=" + o.ExportingAreas
                    + " MergedViews=" + o.MergedViews + " ImageFormat=" + o.ImageFormat + " ImageQuality=" + o.ImageQuality
                    + " ExportTexture=" + o.ExportTexture);
            }
            return true;
        }

        public void Save() { ModelFile.Save(this, PathName); }
        /// <summary>
        /// In this stub Close ignores saveModified and does nothing but return true. Revit closes
        /// the document, saving it first when saveModified is true.
        /// </summary>
        public bool Close(bool saveModified) { return true; }
    }

    public class ProjectLocationSet : IEnumerable<ProjectLocation>
    {
        internal List<ProjectLocation> List = new List<ProjectLocation>();
        public IEnumerator<ProjectLocation> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PhaseArray : IEnumerable<Phase>
    {
        internal List<Phase> List = new List<Phase>();
        public IEnumerator<Phase> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ViewSet : IEnumerable<View>
    {
        List<View> _list = new List<View>();
        public bool Insert(View v) { if (_list.Contains(v)) return false; _list.Add(v); return true; }
        public IEnumerator<View> GetEnumerator() { return _list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ElementSet { }

    public class DWFExportOptions
    {
        public bool ExportObjectData { get; set; }
        public bool ExportingAreas { get; set; }
        public bool MergedViews { get; set; }
        public DWFImageFormat ImageFormat { get; set; }
        public DWFImageQuality ImageQuality { get; set; }
        public bool ExportTexture { get; set; }
    }

    public class DWFXExportOptions : DWFExportOptions { }

    public abstract class ElementFilter
    {
        internal abstract bool Passes(Element e);
    }

    public class ElementClassFilter : ElementFilter
    {
        Type _type;
        public ElementClassFilter(Type type) { _type = type; }
        internal override bool Passes(Element e) { return _type.IsInstanceOfType(e); }
    }

    public class ElementCategoryFilter : ElementFilter
    {
        BuiltInCategory _cat;
        public ElementCategoryFilter(BuiltInCategory cat) { _cat = cat; }
        internal override bool Passes(Element e) { return e.Category != null && e.Category.BuiltIn == _cat; }
    }

    /// <summary>Filters the document's elements; each Where/Of call narrows this same collector.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        Document _doc;
        List<Func<Element, bool>> _filters = new List<Func<Element, bool>>();
        public FilteredElementCollector(Document document) { _doc = document; }

        public FilteredElementCollector WherePasses(ElementFilter filter) { _filters.Add(filter.Passes); return this; }
        public FilteredElementCollector OfClass(Type type) { return WherePasses(new ElementClassFilter(type)); }
        public FilteredElementCollector OfCategory(BuiltInCategory cat) { return WherePasses(new ElementCategoryFilter(cat)); }
        public FilteredElementCollector WhereElementIsElementType() { _filters.Add(e => e is ElementType); return this; }
        public FilteredElementCollector WhereElementIsNotElementType() { _filters.Add(e => !(e is ElementType)); return this; }
        public IList<Element> ToElements() { return this.ToList(); }

        public IEnumerator<Element> GetEnumerator()
        {
            // In this stub a collector with no filter added yields every element in the document.
            // Revit throws when a collector without any filter is iterated.
            return _doc.Elements.Values.Where(e => _filters.All(f => f(e))).ToList().GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public enum TransactionStatus { Uninitialized, Started, Committed, RolledBack }

    /// <summary>Committing keeps the parameter values set and the elements added or deleted since Start;
    /// RollBack restores them.</summary>
    public class Transaction : IDisposable
    {
        protected Document _doc;
        protected string _name;
        int _mark = -1;
        Dictionary<int, Element> _elements;
        TransactionStatus _status = TransactionStatus.Uninitialized;
        public Transaction(Document document) { _doc = document; }
        public Transaction(Document document, string name) { _doc = document; _name = name; }
        public TransactionStatus Start() { _mark = _doc.Journal.Count; _elements = new Dictionary<int, Element>(_doc.Elements); return _status = TransactionStatus.Started; }
        public TransactionStatus Start(string name) { _name = name; return Start(); }
        public TransactionStatus GetStatus() { return _status; }
        /// <summary>
        /// In this stub Commit only sets the status, even when Start was never called. Revit throws
        /// when committing a transaction that has not been started.
        /// </summary>
        public TransactionStatus Commit() { return _status = TransactionStatus.Committed; }
        public TransactionStatus RollBack()
        {
            for (int i = _doc.Journal.Count - 1; i >= _mark; i--)
                _doc.Journal[i].Key.Restore(_doc.Journal[i].Value);
            _doc.Journal.RemoveRange(_mark, _doc.Journal.Count - _mark);
            foreach (Element e in _elements.Values) e.Deleted = false;
            _doc.Elements = _elements;
            return _status = TransactionStatus.RolledBack;
        }
        public void Dispose() { if (_status == TransactionStatus.Started) RollBack(); }
    }

    public class TransactionGroup : Transaction
    {
        public TransactionGroup(Document document) : base(document) { }
        public TransactionGroup(Document document, string name) : base(document, name) { }
        public TransactionStatus Assimilate() { return Commit(); }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;

    public class Document
    {
        DB.Document _doc;
        internal Document(DB.Document doc) { _doc = doc; }

        /// <summary>Groups the elements under a new group type named "Group N".</summary>
        public Group NewGroup(ICollection<ElementId> elementIds)
        {
            int n = 1;
            while (_doc.Elements.Values.OfType<GroupType>().Any(t => t.Name == "Group " + n)) n++;
            var type = new GroupType();
            type.Name = "Group " + n;
            type.Category = _doc.GetCategory(BuiltInCategory.OST_IOSModelGroups);
            _doc.Add(type);
            var group = new Group();
            group.Category = type.Category;
            group.TypeId = type.Id;
            _doc.Add(group);
            foreach (ElementId id in elementIds) _doc.GetElement(id).GroupId = group.Id;
            return group;
        }
    }

    public class Application
    {
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) { return new InstanceBinding(categorySet); }
        public TypeBinding NewTypeBinding(CategorySet categorySet) { return new TypeBinding(categorySet); }
        public Options NewGeometryOptions() { return new Options(); }
    }
}
