// Stand-in for the Revit API (Revit is not to be had here): parameters, their definitions, shared
// parameter files, project parameter bindings and family parameters, on the in-memory model.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Parameter
    {
        internal object Value;
        internal bool ValueSet;
        internal BuiltInParameter BuiltIn = BuiltInParameter.INVALID;
        internal DisplayUnitType? Unit;
        /// <summary>The host family instance's parameter that drives this (read-only) nested parameter.</summary>
        internal Parameter AssociatedWith;

        internal Parameter(Element element, Definition definition)
        {
            Element = element;
            Definition = definition;
            StorageType = StorageOf(definition.ParameterType);
        }

        internal static StorageType StorageOf(ParameterType type)
        {
            switch (type)
            {
                case ParameterType.Text: case ParameterType.URL: case ParameterType.MultilineText: return StorageType.String;
                case ParameterType.Integer: case ParameterType.YesNo: return StorageType.Integer;
                case ParameterType.Material: return StorageType.ElementId;
                case ParameterType.Invalid: return StorageType.None;
                default: return StorageType.Double;
            }
        }

        public Element Element { get; private set; }
        public Definition Definition { get; private set; }
        public StorageType StorageType { get; internal set; }
        public bool IsReadOnly { get; internal set; }
        public bool HasValue { get { return ValueSet; } }
        public ElementId Id { get { return BuiltIn != BuiltInParameter.INVALID ? new ElementId(BuiltIn) : Definition.Id; } }

        public DisplayUnitType DisplayUnitType
        {
            get
            {
                if (Unit == null) throw new Exceptions.InvalidOperationException("The parameter '" + Definition.Name + "' has no display unit.");
                return Unit.Value;
            }
        }

        public double AsDouble() { return StorageType == StorageType.Double && Value != null ? (double)Value : 0.0; }
        public int AsInteger() { return StorageType == StorageType.Integer && Value != null ? (int)Value : 0; }
        public string AsString() { return StorageType == StorageType.String ? Value as string : null; }
        public ElementId AsElementId() { return StorageType == StorageType.ElementId && Value != null ? (ElementId)Value : ElementId.InvalidElementId; }

        public bool Set(double value) { return Store(StorageType.Double, value); }
        public bool Set(int value) { return Store(StorageType.Integer, value); }
        public bool Set(string value) { return Store(StorageType.String, value); }
        public bool Set(ElementId value) { return Store(StorageType.ElementId, value); }

        /// <summary>Stores a value of this parameter's storage type, and hands it on to the nested
        /// parameters associated with this one; a read-only parameter or another type answers false.</summary>
        bool Store(StorageType type, object value)
        {
            if (IsReadOnly || type != StorageType) return false;
            SetValue(value);
            if (Element != null && Element.Document != null)
                foreach (Element e in Element.Document.Elements.Values)
                    foreach (Parameter p in e.OwnParameters.Where(p => p.AssociatedWith == this))
                        p.SetValue(value);
            return true;
        }

        void SetValue(object value)
        {
            if (Element != null && Element.Document != null)
                Element.Document.Journal.Add(new KeyValuePair<Parameter, object>(this, ValueSet ? Value : Unset));
            Value = value;
            ValueSet = true;
        }

        static readonly object Unset = new object();

        internal void Restore(object old)
        {
            ValueSet = old != Unset;
            Value = ValueSet ? old : null;
        }
    }

    public class ParameterSet : IEnumerable<Parameter>
    {
        List<Parameter> _list = new List<Parameter>();
        public bool Insert(Parameter p) { if (_list.Contains(p)) return false; _list.Add(p); return true; }
        public IEnumerator<Parameter> GetEnumerator() { return _list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class Definition
    {
        static int _nextId = 900000;
        internal Definition(string name, ParameterType type, BuiltInParameterGroup group)
        {
            Name = name; ParameterType = type; ParameterGroup = group; Id = new ElementId(_nextId++);
        }
        internal ElementId Id;
        public string Name { get; private set; }
        public ParameterType ParameterType { get; private set; }
        public BuiltInParameterGroup ParameterGroup { get; internal set; }
        /// <summary>
        /// Always true in this stub; in Revit it is false once the object no longer stands for a
        /// valid Revit entity.
        /// </summary>
        public bool IsValidObject { get { return true; } }
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ParameterType type, BuiltInParameterGroup group) : base(name, type, group) { }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ParameterType type) : base(name, type, BuiltInParameterGroup.INVALID) { GUID = Guid.NewGuid(); }
        public Guid GUID { get; private set; }
        public bool Visible { get; internal set; }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type) { Name = name; Type = type; Visible = true; }
        public string Name { get; set; }
        public ParameterType Type { get; set; }
        public bool Visible { get; set; }
    }

    /// <summary>A shared parameter file: each definition created is also written to the file as a line.</summary>
    public class DefinitionFile
    {
        internal DefinitionFile(string filename) { Filename = filename; Groups = new DefinitionGroups(this); }
        public string Filename { get; private set; }
        public DefinitionGroups Groups { get; private set; }
    }

    public class DefinitionGroups
    {
        DefinitionFile _file;
        internal DefinitionGroups(DefinitionFile file) { _file = file; }
        public DefinitionGroup Create(string name)
        {
            // Writes one bare tab-separated line per group. Revit writes its shared parameter file
            // with header rows and numbered groups.
            File.AppendAllText(_file.Filename, "GROUP\t" + name + Environment.NewLine);
            return new DefinitionGroup(_file, name);
        }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name) { Name = name; Definitions = new Definitions(file, this); }
        public string Name { get; private set; }
        public Definitions Definitions { get; private set; }
    }

    public class Definitions
    {
        DefinitionFile _file;
        DefinitionGroup _group;
        internal Definitions(DefinitionFile file, DefinitionGroup group) { _file = file; _group = group; }
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            var d = new ExternalDefinition(options.Name, options.Type) { Visible = options.Visible };
            // The PARAM line names its group by name and leaves out Visible. Revit's PARAM lines
            // refer to the group by number and carry more fields, visibility among them.
            File.AppendAllText(_file.Filename, "PARAM\t" + d.GUID + "\t" + d.Name + "\t" + d.ParameterType + "\t" + _group.Name + Environment.NewLine);
            return d;
        }
    }

    public class CategorySet : IEnumerable<Category>
    {
        List<Category> _list = new List<Category>();
        public bool Insert(Category c) { if (_list.Contains(c)) return false; _list.Add(c); return true; }
        public bool Contains(Category c) { return _list.Contains(c); }
        public IEnumerator<Category> GetEnumerator() { return _list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public abstract class Binding
    {
        internal Binding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : Binding { public InstanceBinding(CategorySet categories) : base(categories) { } }
    public class TypeBinding : Binding { public TypeBinding(CategorySet categories) : base(categories) { } }

    /// <summary>The document's project parameters: each inserted definition is given to every element
    /// (instance binding) or element type (type binding) whose category is in the binding.</summary>
    public class BindingMap
    {
        internal class Entry { public Definition Definition; public Binding Binding; }
        internal List<Entry> Entries = new List<Entry>();
        Document _doc;
        internal BindingMap(Document doc) { _doc = doc; }

        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            if (Entries.Any(e => e.Definition == key)) return false;
            key.ParameterGroup = parameterGroup;
            Entries.Add(new Entry { Definition = key, Binding = item });
            _doc.DefinitionTable[key.Name + "##" + key.ParameterType] = key;
            return true;
        }

        public DefinitionBindingMapIterator ForwardIterator() { return new DefinitionBindingMapIterator(Entries); }
    }

    public class DefinitionBindingMapIterator
    {
        List<BindingMap.Entry> _entries;
        int _pos = -1;
        internal DefinitionBindingMapIterator(List<BindingMap.Entry> entries) { _entries = entries.ToList(); }
        public void Reset() { _pos = -1; }
        public bool MoveNext() { return ++_pos < _entries.Count; }
        public Definition Key { get { return _entries[_pos].Definition; } }
    }

    public class FamilyManager
    {
        internal FamilyParameterSet _parameters = new FamilyParameterSet();
        public FamilyParameterSet Parameters { get { return _parameters; } }
    }

    public class FamilyParameterSet : IEnumerable<FamilyParameter>
    {
        internal List<FamilyParameter> List = new List<FamilyParameter>();
        public IEnumerator<FamilyParameter> GetEnumerator() { return List.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class FamilyParameter
    {
        internal FamilyParameter(Definition definition) { Definition = definition; AssociatedParameters = new ParameterSet(); }
        public Definition Definition { get; private set; }
        public ElementId Id { get { return Definition.Id; } }
        public ParameterSet AssociatedParameters { get; private set; }
    }

    public static class LabelUtils
    {
        public static string GetLabelFor(BuiltInParameterGroup group)
        {
            switch (group)
            {
                case BuiltInParameterGroup.INVALID: return "Other";
                case BuiltInParameterGroup.PG_IDENTITY_DATA: return "Identity Data";
                case BuiltInParameterGroup.PG_DATA: return "Data";
                case BuiltInParameterGroup.PG_CONSTRAINTS: return "Constraints";
                case BuiltInParameterGroup.PG_DIMENSIONS: return "Dimensions";
                case BuiltInParameterGroup.PG_MATERIALS: return "Materials and Finishes";
                case BuiltInParameterGroup.PG_PHASING: return "Phasing";
                case BuiltInParameterGroup.PG_TEXT: return "Text";
                case BuiltInParameterGroup.PG_GENERAL: return "General";
                case BuiltInParameterGroup.PG_CONSTRUCTION: return "Construction";
                case BuiltInParameterGroup.PG_GEOMETRY: return "Geometry";
                // Any group not listed above gives "IFC Parameters"; Revit returns each group's
                // own label.
                default: return "IFC Parameters";
            }
        }
    }

    public static class UnitUtils
    {
        /// <summary>Converts from Revit's internal units (feet, radians); units without a factor here are refused.</summary>
        public static double ConvertFromInternalUnits(double value, DisplayUnitType unit)
        {
            switch (unit)
            {
                case DisplayUnitType.DUT_GENERAL: case DisplayUnitType.DUT_PERCENTAGE: return value;
                case DisplayUnitType.DUT_DECIMAL_DEGREES: return value * 180.0 / Math.PI;
                case DisplayUnitType.DUT_KILOGRAMS_MASS: return value;
                case DisplayUnitType.DUT_METERS: return value * 0.3048;
                case DisplayUnitType.DUT_BTUS_PER_HOUR_SQUARE_FOOT_DEGREE_FAHRENHEIT: return value / 5.678263;
                default: throw new Exceptions.ArgumentException("No conversion for " + unit);
            }
        }
    }
}
