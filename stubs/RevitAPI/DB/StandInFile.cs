// Stand-in for Autodesk Revit's API (Revit cannot be had here): reads the stand-in's own model and family files.
//
// A family file (.rfa here) is XML:
//   <family category="OST_DuctAccessory">                   (a BuiltInCategory name; the family's name is the file's)
//     <type name="TypeName"> <param .../> </type>            (one or more types, with their type parameters)
//     <param name="EndOffset" storage="Double" unit="mm" value="0"/>   (instance parameters)
//     <arc cx="0" cy="0" cz="0" radius="1" start="0" end="90"/>       (symbol geometry, XY plane, degrees)
//   </family>
// A parameter: storage String, Double, Integer or ElementId; unit "mm" or "°" for Double (the value is written
// in that unit); readonly="true"; no value attribute means no value.
//
// A model file (.rvt here) is XML with coordinates in feet:
//   <model>
//     <binding name="AirflowSpec"/>                            (a project parameter binding)
//     <projectinfo> <param .../> </projectinfo>
//     <view id="1" name="Level 1" active="true"/>  <view id="2" name="AirFlow Schedule" schedule="true"/>
//     <family name="..." category="..."> ... </family>         (families loaded in the model, as in a family file)
//     <insulationtype id="5" name="Airflow Insulation Wrap"/>
//     <instance id="100" family="F" type="T" x="0" y="0" z="0" angle="0" systems="50"> <param .../> </instance>
//     <duct id="200" type="DuctType" size="75ø" x1=".." y1=".." z1=".." x2=".." y2=".." z2=".."> <param .../> </duct>
//     <flexduct .../>                                           (as a duct)
//     <insulation id="300" type="5" host="200" thickness="25"/> (thickness in mm)
//     <system id="50" name="Supply Air" members="200,201"/>     (a mechanical system and its duct network;
//                                                                  piping="true" makes it a piping system)
//   </model>
// Every element may carry uid="..." (its UniqueId) and <param> children (its instance parameters).
// A family file opened as a model is a family document.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    internal static class StandInFile
    {
        static string Attr(XElement x, string name, string dflt = null)
        {
            XAttribute a = x.Attribute(name);
            return a == null ? dflt : a.Value;
        }

        static double Num(XElement x, string name)
        {
            return double.Parse(Attr(x, name, "0"), CultureInfo.InvariantCulture);
        }

        static int Id(XElement x)
        {
            return int.Parse(Attr(x, "id", "0"), CultureInfo.InvariantCulture);
        }

        static XYZ Point(XElement x, string suffix)
        {
            return new XYZ(Num(x, "x" + suffix), Num(x, "y" + suffix), Num(x, "z" + suffix));
        }

        static Parameter Param(XElement x)
        {
            StorageType storage = (StorageType)Enum.Parse(typeof(StorageType), Attr(x, "storage", "String"));
            Parameter p = new Parameter(Attr(x, "name"), storage, Attr(x, "unit"), Attr(x, "readonly") == "true");
            p.Load(Attr(x, "value"));
            return p;
        }

        /// <summary>adds the element's param children, replacing values of parameters it already has</summary>
        static void Params(Element e, XElement x)
        {
            foreach (XElement px in x.Elements("param"))
            {
                Parameter p = Param(px);
                int i = e.Parameters.FindIndex(q => q.Definition.Name == p.Definition.Name);
                if (i < 0)
                {
                    e.Parameters.Add(p);
                }
                else
                {
                    e.Parameters[i] = p;
                }
            }
            string uid = Attr(x, "uid");
            if (uid != null)
            {
                e.UniqueId = uid;
            }
        }

        internal static Family LoadFamily(Document doc, XElement x, string name)
        {
            Family family = new Family(doc) { Name = name };
            family.FamilyCategoryId = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), Attr(x, "category", "OST_GenericModel"));
            doc.Add(family);
            foreach (XElement tx in x.Elements("type"))
            {
                FamilySymbol s = new FamilySymbol(doc, family) { Name = Attr(tx, "name"), Category = family.FamilyCategory };
                Params(s, tx);
                family.Symbols.Add(doc.Add(s));
            }
            family.InstanceParameters.AddRange(x.Elements("param").Select(Param));
            foreach (XElement ax in x.Elements("arc"))
            {
                family.Geometry.Add(Arc.Create(new XYZ(Num(ax, "cx"), Num(ax, "cy"), Num(ax, "cz")), Num(ax, "radius"),
                    Num(ax, "start") * Math.PI / 180, Num(ax, "end") * Math.PI / 180, XYZ.BasisX, XYZ.BasisY));
            }
            return family;
        }

        static void Size(Element e, XElement x)
        {
            string size = Attr(x, "size");
            if (size != null)
            {
                Parameter p = new Parameter("Size", StorageType.String, null, true);
                p.Load(size);
                e.BuiltInParameters[BuiltInParameter.RBS_CALCULATED_SIZE] = p;
            }
        }

        static T Curve<T>(Document doc, T e, XElement x, BuiltInCategory bic) where T : MEPCurve
        {
            e.Name = Attr(x, "type");
            e.Category = new Category(bic);
            e.Location = new LocationCurve(Line.CreateBound(Point(x, "1"), Point(x, "2")));
            LocationCurve lc = (LocationCurve)e.Location;
            e.Parameters.Add(new Parameter("Length", StorageType.Double, "mm", true) { Computed = () => lc.Curve.Length });
            Size(e, x);
            Params(e, x);
            return doc.Add(e, Id(x));
        }

        internal static Document LoadModel(Autodesk.Revit.ApplicationServices.Application app, string path)
        {
            Document doc = new Document(app, path);
            XElement root = XElement.Load(path);
            // elements without an id in the file are numbered after those with one
            doc.nextId = root.Elements().Select(Id).DefaultIfEmpty(0).Max() + 1;
            // a family file opened on its own is a family document
            doc.IsFamilyDocument = root.Name.LocalName == "family";
            doc.ProjectInformation = doc.Add(new ProjectInfo(doc) { Name = "Project Information" });
            foreach (XElement x in root.Elements())
            {
                switch (x.Name.LocalName)
                {
                    case "binding":
                        doc.ParameterBindings.Items.Add(new KeyValuePair<Definition, Binding>(new Definition(Attr(x, "name")), new InstanceBinding()));
                        break;
                    case "projectinfo":
                        Params(doc.ProjectInformation, x);
                        break;
                    case "view":
                        View v = Attr(x, "schedule") == "true" ? new ViewSchedule(doc) : new View(doc);
                        v.Name = Attr(x, "name");
                        v.IsTemplate = Attr(x, "template") == "true";
                        doc.Add(v, Id(x));
                        if (Attr(x, "active") == "true")
                        {
                            doc.ActiveView = v;
                        }
                        break;
                    case "family":
                        LoadFamily(doc, x, Attr(x, "name"));
                        break;
                    case "insulationtype":
                        doc.Add(new DuctInsulationType(doc) { Name = Attr(x, "name") }, Id(x));
                        break;
                    case "instance":
                        Family f = doc.Elements.OfType<Family>().First(q => q.Name == Attr(x, "family"));
                        FamilySymbol s = f.Symbols.First(q => q.Name == Attr(x, "type", f.Symbols[0].Name));
                        FamilyInstance fi = new FamilyInstance(doc, s, Point(x, ""));
                        double angle = Num(x, "angle") * Math.PI / 180;
                        fi.Location.Rotate(Transform.CreateRotationAtPoint(XYZ.BasisZ, angle, Point(x, "")));
                        Size(fi, x);
                        Params(fi, x);
                        doc.Add(fi, Id(x));
                        break;
                    case "duct":
                        Curve(doc, new Duct(doc), x, BuiltInCategory.OST_DuctCurves);
                        break;
                    case "flexduct":
                        Curve(doc, new FlexDuct(doc), x, BuiltInCategory.OST_FlexDuctCurves);
                        break;
                    case "insulation":
                        DuctInsulation.Create(doc, new ElementId(int.Parse(Attr(x, "host"))), new ElementId(int.Parse(Attr(x, "type"))), Num(x, "thickness") / 304.8, Id(x));
                        break;
                    case "system":
                        MEPSystem ms = Attr(x, "piping") == "true" ? new PipingSystem(doc) : (MEPSystem)new MechanicalSystem(doc);
                        ms.Name = Attr(x, "name");
                        doc.Add(ms, Id(x));
                        foreach (string m in Attr(x, "members", "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            (ms as MechanicalSystem)?.DuctNetwork.Insert(doc.GetElement(new ElementId(int.Parse(m))));
                            ms.Elements.Insert(doc.GetElement(new ElementId(int.Parse(m))));
                        }
                        break;
                }
            }
            // connectors: an instance's systems attribute names the systems its connectors lead to
            foreach (XElement x in root.Elements("instance").Where(q => Attr(q, "systems") != null))
            {
                FamilyInstance fi = (FamilyInstance)doc.GetElement(new ElementId(Id(x)));
                fi.MEPModel = new MEPModel();
                foreach (string sid in Attr(x, "systems").Split(','))
                {
                    fi.MEPModel.ConnectorManager.Connectors.Insert(new Connector((MEPSystem)doc.GetElement(new ElementId(int.Parse(sid)))));
                }
            }
            if (doc.ActiveView == null)
            {
                doc.ActiveView = doc.Elements.OfType<View>().FirstOrDefault();
            }
            return doc;
        }
    }
}
