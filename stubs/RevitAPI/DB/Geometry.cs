// Stand-in for Autodesk Revit's API (Revit cannot be had here): geometry in feet and radians.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public static readonly XYZ Zero = new XYZ(0, 0, 0);
        public static readonly XYZ BasisX = new XYZ(1, 0, 0);
        public static readonly XYZ BasisY = new XYZ(0, 1, 0);
        public static readonly XYZ BasisZ = new XYZ(0, 0, 1);

        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static XYZ operator -(XYZ a, XYZ b) { return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static XYZ operator -(XYZ a) { return new XYZ(-a.X, -a.Y, -a.Z); }
        public static XYZ operator *(XYZ a, double d) { return a.Multiply(d); }

        public XYZ Multiply(double d) { return new XYZ(X * d, Y * d, Z * d); }
        public double DotProduct(XYZ o) { return X * o.X + Y * o.Y + Z * o.Z; }
        public XYZ CrossProduct(XYZ o) { return new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X); }
        public double GetLength() { return Math.Sqrt(DotProduct(this)); }
        public double DistanceTo(XYZ o) { return (this - o).GetLength(); }

        public XYZ Normalize()
        {
            double l = GetLength();
            return l < 1e-12 ? new XYZ(0, 0, 0) : Multiply(1 / l);
        }

        public bool IsAlmostEqualTo(XYZ o) { return DistanceTo(o) < 1e-9; }

        public double AngleTo(XYZ o)
        {
            double c = Normalize().DotProduct(o.Normalize());
            return Math.Acos(Math.Max(-1, Math.Min(1, c)));
        }

        /// <summary>the angle from this to right, both projected on the plane, counter-clockwise about normal, in [0, 2pi)</summary>
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            XYZ n = normal.Normalize();
            XYZ a = this - n.Multiply(DotProduct(n));
            XYZ b = right - n.Multiply(right.DotProduct(n));
            double ang = Math.Atan2(a.CrossProduct(b).DotProduct(n), a.DotProduct(b));
            return ang < 0 ? ang + 2 * Math.PI : ang;
        }

        public override string ToString() { return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.######}, {1:0.######}, {2:0.######})", X, Y, Z); }
    }

    public class Transform
    {
        public static Transform Identity { get { return new Transform(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisZ); } }

        internal Transform(XYZ origin, XYZ bx, XYZ by, XYZ bz) { Origin = origin; BasisX = bx; BasisY = by; BasisZ = bz; }

        public XYZ Origin { get; internal set; }
        public XYZ BasisX { get; internal set; }
        public XYZ BasisY { get; internal set; }
        public XYZ BasisZ { get; internal set; }

        public XYZ OfVector(XYZ v) { return BasisX.Multiply(v.X) + BasisY.Multiply(v.Y) + BasisZ.Multiply(v.Z); }
        public XYZ OfPoint(XYZ p) { return Origin + OfVector(p); }

        /// <summary>the inverse of a rigid transform (orthonormal basis)</summary>
        public Transform Inverse
        {
            get
            {
                // This stub transposes the basis, which inverts only rotations, while Revit's
                // Inverse also inverts transforms that scale.
                XYZ ix = new XYZ(BasisX.X, BasisY.X, BasisZ.X);
                XYZ iy = new XYZ(BasisX.Y, BasisY.Y, BasisZ.Y);
                XYZ iz = new XYZ(BasisX.Z, BasisY.Z, BasisZ.Z);
                Transform t = new Transform(XYZ.Zero, ix, iy, iz);
                t.Origin = -t.OfVector(Origin);
                return t;
            }
        }

        /// <summary>rotation by angle (radians, right hand) about the axis through point</summary>
        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ point)
        {
            XYZ k = axis.Normalize();
            Func<XYZ, XYZ> rot = v => v.Multiply(Math.Cos(angle)) + k.CrossProduct(v).Multiply(Math.Sin(angle)) + k.Multiply(k.DotProduct(v) * (1 - Math.Cos(angle)));
            Transform t = new Transform(XYZ.Zero, rot(XYZ.BasisX), rot(XYZ.BasisY), rot(XYZ.BasisZ));
            t.Origin = point - t.OfVector(point);
            return t;
        }
    }

    public abstract class GeometryObject
    {
    }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public abstract double Length { get; }
        /// <summary>normalized: 0..1 over the curve; raw: the curve's own parameter</summary>
        public abstract XYZ Evaluate(double parameter, bool normalized);
        internal abstract Curve CreateTransformed(Transform t);
    }

    public class Line : Curve
    {
        readonly XYZ p0, p1;

        Line(XYZ a, XYZ b) { p0 = a; p1 = b; }

        public static Line CreateBound(XYZ a, XYZ b)
        {
            // Revit rejects lines shorter than its short-curve tolerance, which is far longer than
            // the 1e-9 ft used here, so short lines that Revit refuses still pass in this stub.
            if (a.DistanceTo(b) < 1e-9)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentsInconsistentException("Curve length is too small for Revit's tolerance.");
            }
            return new Line(a, b);
        }

        public XYZ Direction { get { return (p1 - p0).Normalize(); } }
        public override double Length { get { return p0.DistanceTo(p1); } }
        /// <summary>
        /// In this stub any index other than 0 gives the end point, here and in Arc, while Revit
        /// throws for an index other than 0 or 1.
        /// </summary>
        public override XYZ GetEndPoint(int index) { return index == 0 ? p0 : p1; }

        /// <summary>the raw parameter of a bound line is the distance from its start</summary>
        public override XYZ Evaluate(double parameter, bool normalized)
        {
            return p0 + Direction.Multiply(normalized ? parameter * Length : parameter);
        }

        internal override Curve CreateTransformed(Transform t) { return new Line(t.OfPoint(p0), t.OfPoint(p1)); }
    }

    public class Arc : Curve
    {
        readonly double radius, start, end;
        readonly XYZ xAxis, yAxis;

        Arc(XYZ center, double radius, double start, double end, XYZ xAxis, XYZ yAxis)
        {
            Center = center; this.radius = radius; this.start = start; this.end = end; this.xAxis = xAxis.Normalize(); this.yAxis = yAxis.Normalize();
        }

        /// <summary>angles in radians from xAxis towards yAxis</summary>
        public static Arc Create(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
        {
            return new Arc(center, radius, startAngle, endAngle, xAxis, yAxis);
        }

        public XYZ Center { get; }
        public XYZ Normal { get { return xAxis.CrossProduct(yAxis).Normalize(); } }
        public override double Length { get { return radius * Math.Abs(end - start); } }

        XYZ At(double angle) { return Center + xAxis.Multiply(radius * Math.Cos(angle)) + yAxis.Multiply(radius * Math.Sin(angle)); }

        public override XYZ GetEndPoint(int index) { return At(index == 0 ? start : end); }

        /// <summary>the raw parameter of an arc is its angle</summary>
        public override XYZ Evaluate(double parameter, bool normalized)
        {
            return At(normalized ? start + parameter * (end - start) : parameter);
        }

        internal override Curve CreateTransformed(Transform t)
        {
            return new Arc(t.OfPoint(Center), radius, start, end, t.OfVector(xAxis), t.OfVector(yAxis));
        }
    }

    public class Plane
    {
        /// <summary>
        /// This stub drops both arguments, while a Revit plane keeps them as its Normal and Origin.
        /// </summary>
        public Plane(XYZ normal, XYZ origin) { }
    }

    /// <summary>
    /// This stub has no settings, while Revit's Options carry settings such as the detail level and
    /// whether references are computed.
    /// </summary>
    public class Options
    {
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        readonly List<GeometryObject> objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects) { this.objects = new List<GeometryObject>(objects); }

        public IEnumerator<GeometryObject> GetEnumerator() { return objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>an instance's geometry: its symbol's geometry, in the symbol's coordinates</summary>
    public class GeometryInstance : GeometryObject
    {
        internal GeometryInstance(GeometryElement symbolGeometry) { SymbolGeometry = symbolGeometry; }

        public GeometryElement SymbolGeometry { get; }
    }

    public abstract class Location
    {
        public abstract bool Move(XYZ translation);
        internal abstract void Rotate(Transform rotation);
    }

    public class LocationPoint : Location
    {
        internal LocationPoint(XYZ point) { Point = point; Orientation = Transform.Identity; }

        public XYZ Point { get; internal set; }

        /// <summary>the turn of the element about its point (origin zero)</summary>
        internal Transform Orientation { get; set; }

        public override bool Move(XYZ translation)
        {
            Point = Point + translation;
            return true;
        }

        internal override void Rotate(Transform rotation)
        {
            Point = rotation.OfPoint(Point);
            Orientation = new Transform(XYZ.Zero, rotation.OfVector(Orientation.BasisX), rotation.OfVector(Orientation.BasisY), rotation.OfVector(Orientation.BasisZ));
        }
    }

    public class LocationCurve : Location
    {
        internal LocationCurve(Curve curve) { Curve = curve; }

        public Curve Curve { get; set; }

        public override bool Move(XYZ translation)
        {
            Transform t = Transform.Identity;
            t.Origin = translation;
            Curve = Curve.CreateTransformed(t);
            return true;
        }

        internal override void Rotate(Transform rotation) { Curve = Curve.CreateTransformed(rotation); }
    }

    public static class ElementTransformUtils
    {
        /// <summary>turns the element's location (and an instance's transform) about the axis line by angle radians</summary>
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
        {
            Element e = document.GetElement(elementId);
            e.Location.Rotate(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.GetEndPoint(0)));
        }
    }

    public class SketchPlane : Element
    {
        internal SketchPlane(Document doc, Plane plane) : base(doc) { }

        public static SketchPlane Create(Document document, Plane plane)
        {
            return document.Add(new SketchPlane(document, plane));
        }
    }

    public class ModelCurve : Element
    {
        internal ModelCurve(Document doc, Curve curve, SketchPlane plane) : base(doc)
        {
            Location = new LocationCurve(curve);
        }
    }

    public class ModelLine : ModelCurve
    {
        internal ModelLine(Document doc, Line line, SketchPlane plane) : base(doc, line, plane) { }
    }
}
