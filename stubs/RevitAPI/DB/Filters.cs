// Stand-in for Autodesk Revit's API (Revit cannot be had here): element filters and the collector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        public abstract bool PassesElement(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        readonly BuiltInCategory category;

        public ElementCategoryFilter(BuiltInCategory category) { this.category = category; }

        public override bool PassesElement(Element element) { return element.Category != null && element.Category.Id.IntegerValue == (int)category; }
    }

    public class ElementClassFilter : ElementFilter
    {
        readonly Type type;

        public ElementClassFilter(Type type) { this.type = type; }

        public override bool PassesElement(Element element) { return type.IsInstanceOfType(element); }
    }

    public class FamilySymbolFilter : ElementFilter
    {
        readonly ElementId familyId;

        public FamilySymbolFilter(ElementId familyId) { this.familyId = familyId; }

        public override bool PassesElement(Element element) { FamilySymbol s = element as FamilySymbol; return s != null && s.Family.Id == familyId; }
    }

    public class LogicalOrFilter : ElementFilter
    {
        readonly List<ElementFilter> filters;

        public LogicalOrFilter(IList<ElementFilter> filters) { this.filters = filters.ToList(); }

        public override bool PassesElement(Element element) { return filters.Any(f => f.PassesElement(element)); }
    }

    public class LogicalAndFilter : ElementFilter
    {
        readonly List<ElementFilter> filters;

        public LogicalAndFilter(ElementFilter a, ElementFilter b) { filters = new List<ElementFilter> { a, b }; }

        public override bool PassesElement(Element element) { return filters.All(f => f.PassesElement(element)); }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Document document;
        readonly List<ElementFilter> filters = new List<ElementFilter>();

        public FilteredElementCollector(Document document) { this.document = document; }

        public FilteredElementCollector WherePasses(ElementFilter filter) { filters.Add(filter); return this; }
        public FilteredElementCollector OfClass(Type type) { return WherePasses(new ElementClassFilter(type)); }
        public FilteredElementCollector OfCategory(BuiltInCategory category) { return WherePasses(new ElementCategoryFilter(category)); }

        public IList<Element> ToElements() { return this.ToList(); }

        public IEnumerator<Element> GetEnumerator()
        {
            // With no filter added, this stub enumerates every element, while Revit throws
            // InvalidOperationException when a collector without a filter is iterated.
            return document.Elements.Where(e => filters.All(f => f.PassesElement(e))).ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
