/*
 * Selection filter for Revit picking that accepts only elements whose category name exactly
 * matches FilterCategory and rejects elements with no category, while every reference is allowed.
 */
#region NameSpaces

using Autodesk.Revit;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB;

#endregion
namespace FamilyManager2014v2
{
    public class SelectionFilter : ISelectionFilter
    {
        string _FilterCategory;
        public string FilterCategory
        {
            get { return _FilterCategory; }
            set { _FilterCategory = value; }
        }

        public bool AllowElement(Element element)
        {
            // Category is checked for null first because some elements have none.
            bool OkToSelect = (null != element.Category && element.Category.Name == FilterCategory);

            return OkToSelect;
        }
        
        public bool AllowReference(Reference refer, XYZ point)
        {
            bool Select = true;

            return Select;
        }

        void GetValues()
        {
        }
    }
}
