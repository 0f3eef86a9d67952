// Stand-in for Autodesk Revit's API (Revit cannot be had here): elements, parameters and families.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id) { IntegerValue = id; }
        public ElementId(BuiltInCategory id) { IntegerValue = (int)id; }

        public int IntegerValue { get; }

        public bool Equals(ElementId other) { return !ReferenceEquals(other, null) && other.IntegerValue == IntegerValue; }
        public override bool Equals(object obj) { return Equals(obj as ElementId); }
        public override int GetHashCode() { return IntegerValue; }
        public override string ToString() { return IntegerValue.ToString(CultureInfo.InvariantCulture); }

        public static bool operator ==(ElementId a, ElementId b) { return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b); }
        public static bool operator !=(ElementId a, ElementId b) { return !(a == b); }
    }

    public enum BuiltInCategory
    {
        OST_GenericModel = -2000151,
        OST_ElectricalFixtures = -2001060,
        OST_MechanicalEquipment = -2001140,
        OST_MEPSpaces = -2003600,
        OST_DuctCurves = -2008000,
        OST_DuctFitting = -2008010,
        OST_DuctTerminal = -2008013,
        OST_DuctAccessory = -2008016,
        OST_FlexDuctCurves = -2008020,
        OST_DuctInsulations = -2008123,
    }

    public enum BuiltInParameter
    {
        RBS_CALCULATED_SIZE = -1114245,
    }

    public class Category
    {
        static readonly Dictionary<BuiltInCategory, string> names = new Dictionary<BuiltInCategory, string>
        {
            { BuiltInCategory.OST_GenericModel, "Generic Models" },
            { BuiltInCategory.OST_ElectricalFixtures, "Electrical Fixtures" },
            { BuiltInCategory.OST_MechanicalEquipment, "Mechanical Equipment" },
            { BuiltInCategory.OST_MEPSpaces, "Spaces" },
            { BuiltInCategory.OST_DuctCurves, "Ducts" },
            { BuiltInCategory.OST_DuctFitting, "Duct Fittings" },
            { BuiltInCategory.OST_DuctTerminal, "Air Terminals" },
            { BuiltInCategory.OST_DuctAccessory, "Duct Accessories" },
            { BuiltInCategory.OST_FlexDuctCurves, "Flex Ducts" },
            { BuiltInCategory.OST_DuctInsulations, "Duct Insulations" },
        };

        /// <summary>
        /// Names come from this fixed English table, and other categories fall back to the enum
        /// member's name, while Revit gives each built-in category its own name in the user's
        /// language.
        /// </summary>
        internal Category(BuiltInCategory bic) { Id = new ElementId(bic); Name = names.ContainsKey(bic) ? names[bic] : bic.ToString(); }

        public ElementId Id { get; }
        public string Name { get; }
    }

    public enum StorageType
    {
        Integer = 1,
        Double = 2,
        String = 3,
        ElementId = 4,
    }

    public class Definition
    {
        internal Definition(string name) { Name = name; }

        public string Name { get; }
    }

    /// <summary>
    /// a value with a storage type; numbers are kept in Revit's internal units (feet, radians) and
    /// shown in the parameter's unit ("mm", "°" or none)
    /// </summary>
    public class Parameter
    {
        object value;

        internal Parameter(string name, StorageType storage, string unit, bool readOnly)
        {
            Definition = new Definition(name);
            StorageType = storage;
            Unit = unit ?? "";
            IsReadOnly = readOnly;
        }

        internal Func<object> Computed { get; set; }
        internal string Unit { get; }

        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; internal set; }
        public bool HasValue { get { return Value != null; } }

        internal object Value { get { return Computed != null ? Computed() : value; } set { this.value = value; } }

        internal Parameter Copy()
        {
            return new Parameter(Definition.Name, StorageType, Unit, IsReadOnly) { value = value, Computed = Computed };
        }

        public string AsString() { return StorageType == StorageType.String ? (string)Value : null; }
        public double AsDouble() { return StorageType == StorageType.Double && HasValue ? (double)Value : 0.0; }
        public int AsInteger() { return StorageType == StorageType.Integer && HasValue ? (int)Value : 0; }
        public ElementId AsElementId() { return StorageType == StorageType.ElementId && HasValue ? (ElementId)Value : ElementId.InvalidElementId; }

        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.Double:
                    // This stub formats with at most two decimals and the parameter's fixed unit,
                    // while Revit formats by the document's unit settings. A 0.5 ft length with
                    // unit "mm" shows as "152.4 mm".
                    return FromInternal(AsDouble()).ToString("0.##", CultureInfo.InvariantCulture) + (Unit == "" ? "" : Unit == "°" ? "°" : " " + Unit);
                case StorageType.Integer:
                    return AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    return AsElementId().ToString();
                default:
                    return AsString();
            }
        }

        double FromInternal(double v) { return Unit == "mm" ? v * 304.8 : Unit == "°" ? v * 180 / Math.PI : v; }
        double ToInternal(double v) { return Unit == "mm" ? v / 304.8 : Unit == "°" ? v * Math.PI / 180 : v; }

        bool Store(StorageType type, object v)
        {
            if (IsReadOnly || StorageType != type)
            {
                return false;
            }
            Value = v;
            return true;
        }

        public bool Set(string v) { return Store(StorageType.String, v); }
        public bool Set(double v) { return Store(StorageType.Double, v); }
        public bool Set(int v) { return Store(StorageType.Integer, v); }
        public bool Set(ElementId v) { return Store(StorageType.ElementId, v); }

        /// <summary>sets a value written as the user types it, such as "25 mm" or "90°"</summary>
        public bool SetValueString(string text)
        {
            // Only a trailing "mm" or "°" and invariant-culture numbers are understood here, while
            // Revit parses by the document's units. "25 mm" on a mm parameter stores 25 / 304.8 ≈
            // 0.082 ft, and an integer parameter rounds, so "2.6" stores 3.
            string t = text.Trim();
            foreach (string u in new[] { "mm", "°" })
            {
                if (t.EndsWith(u))
                {
                    t = t.Substring(0, t.Length - u.Length).Trim();
                }
            }
            double d;
            if (!double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
            {
                return false;
            }
            if (StorageType == StorageType.Integer)
            {
                return Set((int)Math.Round(d));
            }
            return Set(ToInternal(d));
        }

        /// <summary>reads a value as the stand-in's files write it: numbers in the parameter's unit</summary>
        internal void Load(string text)
        {
            if (text == null)
            {
                return;
            }
            switch (StorageType)
            {
                case StorageType.String: value = text; break;
                case StorageType.Integer: value = int.Parse(text, CultureInfo.InvariantCulture); break;
                case StorageType.Double: value = ToInternal(double.Parse(text, CultureInfo.InvariantCulture)); break;
                case StorageType.ElementId: value = new ElementId(int.Parse(text, CultureInfo.InvariantCulture)); break;
            }
        }
    }

    public class Element
    {
        internal readonly List<Parameter> Parameters = new List<Parameter>();
        internal readonly Dictionary<BuiltInParameter, Parameter> BuiltInParameters = new Dictionary<BuiltInParameter, Parameter>();
        string name;

        internal Element(Document doc) { Document = doc; }

        public Document Document { get; }
        public ElementId Id { get; internal set; }
        public string UniqueId { get; internal set; }
        public Category Category { get; internal set; }
        public Location Location { get; internal set; }
        public bool IsValidObject { get; internal set; } = true;
        internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        public virtual string Name { get { return name; } set { name = value; } }

        public ElementId GetTypeId() { return TypeId; }

        public IList<Parameter> GetOrderedParameters() { return Parameters.ToList(); }

        public Parameter LookupParameter(string name) { return Parameters.FirstOrDefault(p => p.Definition.Name == name); }

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            Parameter p;
            return BuiltInParameters.TryGetValue(parameterId, out p) ? p : null;
        }

        public virtual GeometryElement get_Geometry(Options options) { return new GeometryElement(new GeometryObject[0]); }

        public static ChangeType GetChangeTypeElementAddition() { return ChangeType.Addition; }
        public static ChangeType GetChangeTypeElementDeletion() { return ChangeType.Deletion; }
        public static ChangeType GetChangeTypeGeometry() { return ChangeType.Geometry; }
        public static ChangeType GetChangeTypeAny() { return ChangeType.Any; }
    }

    public class ElementType : Element
    {
        internal ElementType(Document doc) : base(doc) { }
    }

    public class Family : Element
    {
        internal readonly List<FamilySymbol> Symbols = new List<FamilySymbol>();
        /// <summary>the instance parameters each new instance gets</summary>
        internal readonly List<Parameter> InstanceParameters = new List<Parameter>();
        /// <summary>the symbol geometry, in the family's own coordinates</summary>
        internal readonly List<GeometryObject> Geometry = new List<GeometryObject>();
        internal BuiltInCategory FamilyCategoryId { get; set; }

        internal Family(Document doc) : base(doc) { }

        public Category FamilyCategory { get { return new Category(FamilyCategoryId); } }

        public ISet<ElementId> GetFamilySymbolIds() { return new HashSet<ElementId>(Symbols.Select(s => s.Id)); }
    }

    public class FamilySymbol : ElementType
    {
        internal FamilySymbol(Document doc, Family family) : base(doc) { Family = family; }

        public Family Family { get; }
        public bool IsActive { get; private set; }

        /// <summary>
        /// This stub only sets the flag, while in Revit activating a symbol changes the document
        /// and needs an open transaction.
        /// </summary>
        public void Activate() { IsActive = true; }
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(Document doc, FamilySymbol symbol, XYZ point) : base(doc)
        {
            Symbol = symbol;
            TypeId = symbol.Id;
            Category = symbol.Family.FamilyCategory;
            Location = new LocationPoint(point);
            foreach (Parameter p in symbol.Family.InstanceParameters)
            {
                Parameters.Add(p.Copy());
            }
        }

        public FamilySymbol Symbol { get; }
        public MEPModel MEPModel { get; internal set; }

        public override string Name { get { return Symbol.Name; } set { } }

        public Transform GetTransform()
        {
            LocationPoint lp = (LocationPoint)Location;
            Transform o = lp.Orientation;
            return new Transform(lp.Point, o.BasisX, o.BasisY, o.BasisZ);
        }

        public override GeometryElement get_Geometry(Options options)
        {
            return new GeometryElement(new GeometryObject[] { new GeometryInstance(new GeometryElement(Symbol.Family.Geometry)) });
        }
    }

    public class View : Element
    {
        internal View(Document doc) : base(doc) { }

        public bool IsTemplate { get; internal set; }
    }

    public class ViewSchedule : View
    {
        internal ViewSchedule(Document doc) : base(doc) { }
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document doc) : base(doc) { }
    }

    public class Material : Element
    {
        internal Material(Document doc) : base(doc) { }
    }

    public class ElementSet : IEnumerable
    {
        readonly List<Element> elements = new List<Element>();

        public int Size { get { return elements.Count; } }

        public bool Insert(Element element)
        {
            if (elements.Contains(element))
            {
                return false;
            }
            elements.Add(element);
            return true;
        }

        public IEnumerator GetEnumerator() { return elements.GetEnumerator(); }
    }

    public enum ElementReferenceType
    {
        REFERENCE_TYPE_NONE = 0,
        REFERENCE_TYPE_INSTANCE = 5,
    }

    public class Reference
    {
        public Reference(Element element)
        {
            ElementId = element == null ? ElementId.InvalidElementId : element.Id;
            ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_NONE;
        }

        public ElementId ElementId { get; }
        /// <summary>
        /// This stub lets the setter be called, as RevitHost does for each pick, while in Revit
        /// GlobalPoint is read-only and is filled by the selection.
        /// </summary>
        public XYZ GlobalPoint { get; set; }
        public ElementReferenceType ElementReferenceType { get; }
    }
}
