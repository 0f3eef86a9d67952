// Stand-in for Autodesk Revit's API (Revit cannot be had here): MEP elements, connectors and systems.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
    public class MEPCurve : Element
    {
        internal MEPCurve(Document doc) : base(doc) { }
    }

    public class MEPModel
    {
        public ConnectorManager ConnectorManager { get; } = new ConnectorManager();
    }

    public class ConnectorManager
    {
        public ConnectorSet Connectors { get; } = new ConnectorSet();
    }

    public class ConnectorSet : IEnumerable
    {
        readonly List<Connector> connectors = new List<Connector>();

        public int Size { get { return connectors.Count; } }

        public bool Insert(Connector connector)
        {
            // Every call adds the connector, even one already held, and returns true; Revit's sets
            // return false for an item they already contain.
            connectors.Add(connector);
            return true;
        }

        public IEnumerator GetEnumerator() { return connectors.GetEnumerator(); }
    }

    public class Connector
    {
        internal Connector(MEPSystem system) { MEPSystem = system; }

        public MEPSystem MEPSystem { get; }
    }

    public class MEPSystem : Element
    {
        internal MEPSystem(Document doc) : base(doc) { }

        public ElementSet Elements { get; } = new ElementSet();
    }

    public class InsulationLiningBase : Element
    {
        internal InsulationLiningBase(Document doc) : base(doc) { }

        public ElementId HostElementId { get; internal set; }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Duct : MEPCurve
    {
        internal Duct(Document doc) : base(doc) { }
    }

    public class FlexDuct : MEPCurve
    {
        internal FlexDuct(Document doc) : base(doc) { }
    }

    public class DuctInsulationType : ElementType
    {
        internal DuctInsulationType(Document doc) : base(doc) { }
    }

    public class DuctInsulation : InsulationLiningBase
    {
        internal DuctInsulation(Document doc) : base(doc) { }

        /// <summary>adds insulation of the type to the host duct, fitting or flexible duct</summary>
        public static DuctInsulation Create(Document document, ElementId ductOrContentElementId, ElementId ductInsulationTypeId, double thickness)
        {
            return Create(document, ductOrContentElementId, ductInsulationTypeId, thickness, 0);
        }

        internal static DuctInsulation Create(Document document, ElementId hostId, ElementId typeId, double thickness, int id)
        {
            // No transaction, host or thickness is checked here; Revit requires an open
            // transaction and throws an ArgumentException for an invalid host, insulation type or
            // thickness.
            Element type = document.GetElement(typeId);
            DuctInsulation ins = new DuctInsulation(document)
            {
                Name = type.Name,
                Category = new Category(BuiltInCategory.OST_DuctInsulations),
                HostElementId = hostId,
                TypeId = typeId,
            };
            ins.Parameters.Add(new Parameter("Insulation Thickness", StorageType.Double, "mm", true) { Value = thickness });
            return document.Add(ins, id);
        }
    }

    public class MechanicalSystem : MEPSystem
    {
        internal MechanicalSystem(Document doc) : base(doc) { }

        public ElementSet DuctNetwork { get; } = new ElementSet();
    }

    public class Space : Element
    {
        internal Space(Document doc) : base(doc) { }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class Pipe : MEPCurve
    {
        internal Pipe(Document doc) : base(doc) { }
    }

    public class PipeInsulationType : ElementType
    {
        internal PipeInsulationType(Document doc) : base(doc) { }
    }

    public class PipeInsulation : InsulationLiningBase
    {
        internal PipeInsulation(Document doc) : base(doc) { }
    }

    public class PipingSystem : MEPSystem
    {
        internal PipingSystem(Document doc) : base(doc) { }
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class Wire : MEPCurve
    {
        internal Wire(Document doc) : base(doc) { }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural = 0,
    }
}

namespace Autodesk.Revit.DB.Analysis
{
    // the namespace holds nothing that the add-ins call; Family Manager names it in a using directive
    internal class AnalysisNamespace
    {
    }
}
