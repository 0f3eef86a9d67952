using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI.Selection;

namespace AirFlow
{
    /// <summary>
    /// lets the user pick ducts and duct bends only (Command7)
    /// </summary>
    public class SelectionFilter1 : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            if (elem is Duct)
            {
                return true;
            }
            FamilyInstance fi = elem as FamilyInstance;
            if (null != fi && null != elem.Category && elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctFitting)
            {
                Parameter p = fi.Symbol.LookupParameter("Fitting Type");
                if (null != p && p.AsString() == "Elbow")
                {
                    return true;
                }
            }
            return false;
        }

        public bool AllowReference(Reference refer, XYZ pos)
        {
            return true;
        }
    }
}
