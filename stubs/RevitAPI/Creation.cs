// Stand-in for Autodesk Revit's API (Revit cannot be had here): element creation.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class ItemFactoryBase
    {
        internal readonly Autodesk.Revit.DB.Document doc;

        internal ItemFactoryBase(Autodesk.Revit.DB.Document doc) { this.doc = doc; }

        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
        {
            Line line = geometryCurve as Line;
            return doc.Add(line != null ? new ModelLine(doc, line, sketchPlane) : new ModelCurve(doc, geometryCurve, sketchPlane));
        }
    }

    public class Document : ItemFactoryBase
    {
        internal Document(Autodesk.Revit.DB.Document doc) : base(doc) { }

        /// <summary>an instance of the symbol at the point, of its family's category, with its family's instance parameters</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, View specView, StructuralType structuralType)
        {
            return doc.Add(new FamilyInstance(doc, symbol, location));
        }
    }

    public class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(Autodesk.Revit.DB.Document doc) : base(doc) { }
    }
}
