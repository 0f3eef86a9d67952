using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace AirFlow
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    [Journaling(JournalingMode.NoCommandData)]
    /// <summary>
    /// This command places clips on duct segments and bends
    /// </summary>
    public class Command7 : IExternalCommand
    {
        #region -Public Methods-

        //----------------------------------------------------------------------------
        public virtual Result Execute(ExternalCommandData commandData, ref String 
            message, ElementSet elements)
        {

            try
            {
                UIDocument uiDoc = commandData.Application.ActiveUIDocument;
                UIApplication uiApp = commandData.Application;


                Document doc = commandData.Application.ActiveUIDocument.Document;

                Application app = doc.Application;

                BindingMap bm = doc.ParameterBindings;

                // The AirflowSpec parameter binding is taken as the marker that the AirFlow
                // project standards are present.
                if (null == GetBinding(bm, "AirflowSpec"))
                {
                    ExtApp.ErrorMsg("Current Project does not contain AirFlow defaults." +
                        System.Environment.NewLine + "Please run Transfer Project Standards.");
                    return Result.Failed;
                }

                //check uiDocument
                if (null == uiDoc)
                {
                    ExtApp.ErrorMsg("There's no active document in Revit.");
                    return Result.Failed;
                }
                //check is this document family or project file
                if (true == doc.IsFamilyDocument)
                {
                    ExtApp.ErrorMsg("This command can only be used in a project, not in a family file.");
                    return Result.Failed;
                }

                // Dependants are loaded and committed before any pick, so they stay even if the
                // user cancels at the first prompt.
                Transaction t = new Transaction(doc, "AirFlow Load Dependants");
                t.Start();

                ExtApp.CheckDependants(doc);

                doc.Regenerate();

                t.Commit();
                t.Dispose();

                bool ok = true;
                // PlaceClips only ever returns false, on Esc, an unmatched element or an error, so
                // this loop ends at the first such return and the command still reports success.
                while (ok)
                {
                    if (!PlaceClips(doc, uiApp))
                    {
                        ok = false;
                    }
                }


                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return Result.Failed;
            }

        }
        #endregion



        public bool PlaceClips(Autodesk.Revit.DB.Document doc, UIApplication mUiApplication)
        {
            try
            {
                // Each pick places one clip in its own committed transaction, so clips placed
                // before Esc or an error stay in the model.
                while (true)
                {
                    try
                    {
                        var ids = new List<ElementId>();
                        Reference pick = null;

                        //pick from graphic
                        if (null == ids || ids.Count == 0)
                        {
                            var uiSel = mUiApplication.ActiveUIDocument.Selection;
                            SelectionFilter1 selFilter = new SelectionFilter1();// create selection filter object for selecting the Part
                            try
                            {
                                // Esc raises OperationCanceledException, which ends the command
                                // quietly rather than as an error.
                                pick = uiSel.PickObject(ObjectType.Element, selFilter, "Select Duct Segment to add Clips.  ESC to cancel.");
                            }
                            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                            {
                                return false;
                            }
                        }
                        if (pick == null)
                        {
                            ExtApp.ErrorMsg("No valid selection.");
                            return false;
                        }

                        var elm = doc.GetElement(pick);
                        var po = pick.GlobalPoint;


                        // Names must match exactly, case included; any other name stops the
                        // command with a message.
                        string typeName = elm.Name;
                        string clipFamilyName = "";

                        // pick the clip family that matches the selected duct family
                        if (typeName == "CADS_AIRFLOWdev_AirflexPro_Oval_SemiRigidBend")
                        {
                            clipFamilyName = "CADS_AIRFLOWdev_Airflex_OvalDuctClip";//Insulated Oval Duct Hangers
                        }
                        else if (typeName == "CADS_AIRFLOWdev_AirflexPro_Round_SemiRigidBend")
                        {
                            clipFamilyName = "CADS_AIRFLOWdev_Airflex_RoundDuctClip";//Insulated Round Duct Hangers
                        }
                        else if (typeName == "CADS_AIRFLOWdev_AirflexPro_Round_SemiRigid")
                        {
                            clipFamilyName = "CADS_AIRFLOWdev_Airflex_RoundDuctClip";//Insulated Round Duct Hangers
                        }
                        else if (typeName == "CADS_AIRFLOWdev_AirflexPro_Oval_SemiRigid")
                        {
                            clipFamilyName = "CADS_AIRFLOWdev_Airflex_OvalDuctClip";//Insulated Oval Duct Hangers
                        }
                        else if (typeName == "CADS_AIRFLOWdev_Airflat_Rigid")
                        {
                            clipFamilyName = "CADS_AIRFLOWdev_Airflat_FlatChannelClip";//Insulated rectangular Duct Hangers
                        }
                        else
                        {
                            ExtApp.ErrorMsg("Undefine element type for clip placement.");
                            return false;
                        }


                        Family hangerF = FindElementByName(doc, typeof(Family), clipFamilyName) as Family;
                        FamilySymbol clipSymbol = null;

                        if (null != hangerF)
                        {
                            // Every symbol of hangerF belongs to a family of that name, so the
                            // first type of the family is the one used.
                            foreach (ElementId symbolId in hangerF.GetFamilySymbolIds())
                            {
                                FamilySymbol f = doc.GetElement(symbolId) as FamilySymbol;
                                if (f.Family.Name == clipFamilyName)
                                {
                                    clipSymbol = f;
                                    break;
                                }
                            }
                        }
                        if (null == clipSymbol)
                        {
                            ExtApp.ErrorMsg("Cannot find " + elm.Name + " Family.");
                            return false;
                        }


                        //////////////////////////////////////////////////////////////////////////
                        // activate symbol
                        if (!clipSymbol.IsActive)
                        {
                            // A type must be active before it can be placed; activation gets its
                            // own transaction so it stays even if placement later fails.
                            Transaction tra = new Transaction(doc, "AirFlow Activate Clips");
                            tra.Start();

                            clipSymbol.Activate();

                            doc.Regenerate();

                            tra.Commit();
                            tra.Dispose();
                        }
                        /////////////////////////////////////////
                        if (elm is Duct)
                        {
                            var line = (elm.Location as LocationCurve);
                            double length = line.Curve.Length;

                            var inStPt = line.Curve.GetEndPoint(0);
                            var inEndPt = line.Curve.GetEndPoint(1);

                            XYZ startPt = null;
                            XYZ ep = null;
                            var ends = EndUp(inStPt, inEndPt);
                            //the first point returned by EndUp is the lower end
                            var lowPt = ends[0];
                            // EndUp returns its own input objects, so an exact zero distance tells
                            // which end it chose as the lower one.
                            if (lowPt.DistanceTo(inStPt) == 0)
                            {
                                startPt = inStPt;
                                ep = inEndPt;
                            }
                            else
                            {
                                startPt = inEndPt;
                                ep = inStPt;
                            }

                            var ln = Line.CreateBound(startPt, ep);
                            var lndir = ln.Direction.Normalize();
                            // This is the straight distance from the lower end to the picked
                            // point, not a projection onto the axis, so a pick off the centerline
                            // lands slightly further along. Example: a pick 3 ft from the lower
                            // end of a 10 ft duct puts the clip 3 ft along the duct line from that
                            // end.
                            var endOffset = startPt.DistanceTo(po);
                            var placePt = ln.Evaluate(endOffset, false);

                            var zDir = XYZ.BasisZ;


                            // Because the lower end comes first, a vertical duct always points
                            // along +Z, so this one test catches every vertical run; those get a
                            // fixed quarter turn instead of tt.
                            if (lndir.DistanceTo(zDir) < 1e-9)
                            {
                                using Transaction tra = new Transaction(doc, "AirFlow Add Clips");
                                // The instance is created at the origin and Move translates by a
                                // vector, so moving by placePt puts the clip exactly at placePt.
                                tra.Start();

                                //create hanger symbol 
                                FamilyInstance instance = doc.Create.NewFamilyInstance(XYZ.Zero, clipSymbol, doc.ActiveView, StructuralType.NonStructural);
                                //move the instance to valid space 
                                instance.Location.Move(placePt);
                                //rotate the instance normal to X-Axis < 90 degree from X-Axis
                                var zAxis = Line.CreateBound(placePt, new XYZ(placePt.X, placePt.Y - 1, placePt.Z));
                                //rotate to the Z-Axis
                                ElementTransformUtils.RotateElement(doc, instance.Id, zAxis, Math.PI / 2);

                                //record the length of the hanger placementto the EndOffSet Parameter
                                var os = instance.LookupParameter("EndOffset");
                                // Clip families without a writable EndOffset parameter are still
                                // placed, just without the offset.
                                if (null != os && !os.IsReadOnly)
                                {
                                    os.Set(endOffset);
                                }
                                //Stamp the UniqueId of the element with the parent element ID
                                var parID = instance.LookupParameter("ParentElementIdFlue");
                                // UpdateclipsReal matches this UniqueId stamp to find a duct's
                                // clips; it is written only when it differs.
                                if (null != parID && !parID.IsReadOnly && parID.AsString() != elm.UniqueId)
                                {
                                    parID.Set(elm.UniqueId);
                                }
                                //Regenerate Document
                                doc.Regenerate();
                                //End Transactions
                                tra.Commit();
                                tra.Dispose();

                            }
                            else
                            {
                                using Transaction tra = new Transaction(doc, "AirFlow Add Clips");
                                tra.Start();

                                //create hanger symbol 
                                FamilyInstance instance = doc.Create.NewFamilyInstance(XYZ.Zero, clipSymbol, doc.ActiveView, StructuralType.NonStructural);
                                //move the instance to valid space 
                                instance.Location.Move(placePt);
                                tt(placePt, placePt, ep, instance, doc);

                                //record the length of the hanger placementto the EndOffSet Parameter
                                var os = instance.LookupParameter("EndOffset");
                                if (null != os && !os.IsReadOnly)
                                {
                                    os.Set(endOffset);
                                }
                                //Stamp the UniqueId of the element with the parent element ID
                                var parID = instance.LookupParameter("ParentElementIdFlue");
                                if (null != parID && !parID.IsReadOnly && parID.AsString() != elm.UniqueId)
                                {
                                    parID.Set(elm.UniqueId);
                                }
                                //Regenerate Document
                                doc.Regenerate();
                                //End Transactions
                                tra.Commit();
                                tra.Dispose();
                            }
                            //-----------------------------------
                        }
                        else if (elm is FamilyInstance)
                        {
                            var bend = elm as FamilyInstance;

                            // Get the geometry of the duct
                            Autodesk.Revit.DB.Options op = new Autodesk.Revit.DB.Options();
                            // With default Options the arc is read from SymbolGeometry, which is
                            // in family coordinates, so every point is mapped through the instance
                            // transform below.
                            var geom = bend.get_Geometry(op);
                            //find all the geometry's arcs 
                            Autodesk.Revit.DB.Arc Arcs = null;
                            // Only the first arc of the first geometry instance that has one is
                            // used; any other arcs are ignored.
                            foreach (GeometryObject geomObj in geom)
                            {
                                Autodesk.Revit.DB.GeometryInstance instGeom = geomObj as Autodesk.Revit.DB.GeometryInstance;
                                if (null == instGeom)
                                {
                                    continue;
                                }

                                foreach (GeometryObject geomObject in instGeom.SymbolGeometry)
                                {
                                    Arcs = geomObject as Autodesk.Revit.DB.Arc;
                                    if (null != Arcs)
                                    {
                                        break;
                                    }
                                }
                                if (null != Arcs)
                                {
                                    break;
                                }
                            }
                            if (null == Arcs)
                            {
                                ExtApp.ErrorMsg("There's no ARC found within the family '." + elm.Name + "'");
                                return false;
                            }
                            else
                            {
                                var transform = bend.GetTransform();
                                var arcCenter = Arcs.Center;
                                var arcNormal = Arcs.Normal;
                                var arcBeg = Arcs.GetEndPoint(0);
                                var arcEnd = Arcs.GetEndPoint(1);

                                var arcCenterTrans = transform.OfPoint(arcCenter);
                                var beginPtTrans = transform.OfPoint(arcBeg);
                                var endPtTrans = transform.OfPoint(arcEnd);

                                // The pick is brought into family coordinates and its Z dropped,
                                // so it is compared with the arc as if it lay in the local plane Z
                                // = 0.
                                var opPo = transform.Inverse.OfPoint(po);
                                var flatPo = new XYZ(opPo.X, opPo.Y, 0);
                                // get the angle of the input point with respect to the arc center and the start point
                                var ab = arcCenter - arcBeg;
                                var ce = arcCenter - arcEnd;
                                // AngleTo gives 0 to π between the radius vectors, so mag is the
                                // fraction of the arc swept to the pick. Example: a 90° bend
                                // picked 45° from its start gives mag 0.5, the arc midpoint.
                                var arcAng = ab.AngleTo(ce);
                                var rv = arcCenter - flatPo;
                                var pickAng = ab.AngleTo(rv);
                                var mag = pickAng / arcAng;
                                var arcPt = Arcs.Evaluate(mag, true);
                                var arcPtTrans = transform.OfPoint(arcPt);
                                //offset the arc point by a unit step along the arc tangent
                                var toCenter = arcCenter - arcPt;
                                // Crossing the radius with Z gives a unit vector perpendicular to
                                // it in the local XY plane, so ip is one unit along the tangent
                                // only when the arc lies in that plane.
                                var ip = (toCenter.CrossProduct(XYZ.BasisZ)).Normalize() + arcPt;
                                var jp = transform.OfPoint(ip);

                                var ln = Line.CreateBound(arcPtTrans, jp);
                                var lndir = ln.Direction.Normalize();
                                // For bends EndOffset holds this fraction of the arc, from 0 to 1,
                                // while for straight ducts it holds a length.
                                var endOffset = mag;
                                var startPt = arcPtTrans;

                                var zDir = XYZ.BasisZ;


                                if (lndir.DistanceTo(zDir) < 1e-9)
                                {
                                    using Transaction tra = new Transaction(doc, "AirFlow Add Clips");
                                    tra.Start();

                                    //create hanger symbol 
                                    FamilyInstance instance = doc.Create.NewFamilyInstance(XYZ.Zero, clipSymbol, doc.ActiveView, StructuralType.NonStructural);
                                    //move the instance to valid space 
                                    instance.Location.Move(startPt);
                                    //rotate the instance normal to X-Axis < 90 degree from X-Axis
                                    var zAxis = Line.CreateBound(startPt, new XYZ(startPt.X, startPt.Y - 1, startPt.Z));
                                    //rotate to the Z-Axis
                                    ElementTransformUtils.RotateElement(doc, instance.Id, zAxis, Math.PI / 2);

                                    //record the length of the hanger placementto the EndOffSet Parameter
                                    var os = instance.LookupParameter("EndOffset");
                                    if (null != os && !os.IsReadOnly)
                                    {
                                        os.Set(endOffset);
                                    }
                                    //Stamp the UniqueId of the element with the parent element ID
                                    var parID = instance.LookupParameter("ParentElementIdFlue");
                                    if (null != parID && !parID.IsReadOnly && parID.AsString() != elm.UniqueId)
                                    {
                                        parID.Set(elm.UniqueId);
                                    }
                                    //Regenerate Document
                                    doc.Regenerate();
                                    //End Transactions
                                    tra.Commit();
                                    tra.Dispose();

                                }
                                else
                                {
                                    using Transaction tra = new Transaction(doc, "AirFlow Add Clips");
                                    tra.Start();

                                    //create hanger symbol 
                                    FamilyInstance instance = doc.Create.NewFamilyInstance(XYZ.Zero, clipSymbol, doc.ActiveView, StructuralType.NonStructural);
                                    //move the instance to valid space 
                                    instance.Location.Move(startPt);
                                    // jp lies on the tangent, so tt turns and tilts the clip to
                                    // follow the bend at the picked point.
                                    tt(startPt, arcPtTrans, jp, instance, doc);

                                    //record the length of the hanger placementto the EndOffSet Parameter
                                    var os = instance.LookupParameter("EndOffset");
                                    if (null != os && !os.IsReadOnly)
                                    {
                                        os.Set(endOffset);
                                    }
                                    //Stamp the UniqueId of the element with the parent element ID
                                    var parID = instance.LookupParameter("ParentElementIdFlue");
                                    if (null != parID && !parID.IsReadOnly && parID.AsString() != elm.UniqueId)
                                    {
                                        parID.Set(elm.UniqueId);
                                    }
                                    //Regenerate Document
                                    doc.Regenerate();
                                    //End Transactions
                                    tra.Commit();
                                    tra.Dispose();
                                }
                            }
                            //--------------------------------------
                        }
                    }
                    catch (Exception ex)
                    {
                        ExtApp.ErrorMsg(ex.Message);
                        return false;
                    }
                }
            }

            catch
            {
                return false;
            }
            return true;

        }//------------------------------------------------------------


        /// <summary>
        /// This writes parameters, so it needs an open transaction; each is written only when
        /// present, writable and not already "Unknown".
        /// </summary>
        public static void PutUnKnown(Element elem)
        {
            //Part Number
            Parameter pn = elem.LookupParameter("Part Number");
            if (null != pn && !pn.IsReadOnly && pn.AsString() != "Unknown")
            {
                pn.Set("Unknown");
            }
            //Part Description
            Parameter mpn = elem.LookupParameter("Part Description");
            if (null != mpn && !mpn.IsReadOnly && mpn.AsString() != "Unknown")
            {
                mpn.Set("Unknown");
            }
        }//--------------------------------------------------------------------

        /// <summary>
        /// draw a model line with the points passed in
        /// drawn in a sketch plane that has the normal on the same plane with the line
        /// this is to prevent two lines connected but still representing only one line 
        /// on top or on a neighbouring plane, if the two points are the same then return null
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="p"></param>
        /// <param name="q"></param>
        /// <returns></returns>
        public static ModelLine CreateModelLine(Document doc, XYZ p, XYZ q)
        {
            if (p.DistanceTo(q) < 1E-9) // if the two are in the same place return null
            {
                return null;
            }
            var xyz = q - p;
            var mag = Math.Abs(xyz.X) + Math.Abs(xyz.Y);
            // The normal must be perpendicular to the line so the line lies in the sketch plane.
            // For a vertical line crossing with Z gives zero, so Y is used: p to q along (0,0,1)
            // gives normal (-1,0,0).
            var arbitraryAxis = mag <= 1E-9 ? XYZ.BasisY : XYZ.BasisZ;
            var normal = xyz.CrossProduct(arbitraryAxis).Normalize();
            var plane = new Plane(normal, p);
            // Creating the sketch plane and model curve changes the document, so the caller must
            // have a transaction open.
            var sp = SketchPlane.Create(doc, plane);
            var line = Line.CreateBound(p, q);
            var mcurve = doc.IsFamilyDocument ? doc.FamilyCreate.NewModelCurve(line, sp) : doc.Create.NewModelCurve(line, sp);
            return mcurve as ModelLine;
        }//end of CreateModelline---------------------------------------------------

        /// <summary>
        /// compares two double values
        /// returns true when they differ by less than 1e-9
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool sameDbl(double a, double b)
        {
            bool sam = false;
            var x = 0.000000001;

            // The tolerance is absolute with a strict less-than: 1.0 and 1.0000000005 count as the
            // same, while 1.0 and 1.000000002 do not.
            if (a > b)
            {
                if (a - b < x)
                {
                    sam = true;
                }
            }
            else if (a == b)
            {
                sam = true;
            }
            else if (b - a < x)
            {
                sam = true;
            }

            return sam;
        }//-------------------------------------------------------

        /// <summary>
        /// Updates every duct fitting and accessory whose ParentElementIdFlue matches this
        /// element's UniqueId, as stamped by PlaceClips, then runs deleteLater for the element.
        /// </summary>
        public static void UpdateclipsReal(ElementId elemId, Document doc)
        {
            // duct clips will have the Parent Element ID and Delete Later Parameters
            // get the elementid UniqueId
            var elem = doc.GetElement(elemId);
            var uid = elem.UniqueId;

            // use a FilteredElementCollector
            var bicl = new FilteredElementCollector(doc)
                   .OfCategory(BuiltInCategory.OST_DuctFitting)
                   .OfClass(typeof(FamilyInstance))
                   .Where(e => null != e.LookupParameter("ParentElementIdFlue")); // be careful with pulling this duct/pipe data

            var bisl = new FilteredElementCollector(doc)
                   .OfCategory(BuiltInCategory.OST_DuctAccessory)
                   .OfClass(typeof(FamilyInstance))
                   .Where(e => null != e.LookupParameter("ParentElementIdFlue")); // be careful with pulling this duct/pipe data
            // if parent elementId is found within the element update them
            // Regeneratethe whole document
            foreach (Element e in bicl.ToList())
            {
                // ToList fixes the set before any update runs; elements deleted in the meantime
                // are no longer valid and are skipped.
                if (!e.IsValidObject)
                {
                    continue;
                }
                var pareId = e.LookupParameter("ParentElementIdFlue");
                // The Where filter above guarantees the parameter exists here.
                if (pareId.AsString() == uid)
                {
                    ElementUpdater1.stuffitfitting(e.Id, doc);
                }
            }
            foreach (Element e in bisl)
            {
                var pareId = e.LookupParameter("ParentElementIdFlue");
                if (pareId.AsString() == uid)
                {
                    ElementUpdater1.stuffitfitting(e.Id, doc);
                }
            }
            deleteLater(elemId, doc);
        }//end of updateclips()

        /// <summary>
        /// Delete all the obsolete parents' hangers
        /// </summary>
        public static void deleteLater(ElementId id, Document doc)
        {
            // Elements without a curve location return with nothing deleted.
            var elem = doc.GetElement(id);
            var locCur = elem.Location as LocationCurve;
            if (null == locCur)
            {//not a pipe nor a duct
                return;
            }
            var check1 = XYZ.Zero;
            var check2 = XYZ.BasisX;
            var start = locCur.Curve.GetEndPoint(0);
            var end = locCur.Curve.GetEndPoint(1);

            // Deletion is skipped only when both ends match these points exactly and in this
            // order; reversed ends still delete.
            if (check1.DistanceTo(start) == 0 && check2.DistanceTo(end) == 0)
            {
                return;
            }

            // use a FilteredElementCollector
            IList<ElementId> delList = new List<ElementId>();

            // The id only decides whether this runs; every duct, fitting and accessory in the
            // document with DeleteLater "Yes" is deleted, not just those tied to this element.
            var bicl = new FilteredElementCollector(doc)
                   .OfCategory(BuiltInCategory.OST_DuctCurves)
                   .OfClass(typeof(Duct))
                   .Where(e => null != e.LookupParameter("DeleteLater")); // be careful with pulling this duct/pipe data

            var bisl = new FilteredElementCollector(doc)
                   .OfCategory(BuiltInCategory.OST_DuctFitting)
                   .OfClass(typeof(FamilyInstance))
                   .Where(e => null != e.LookupParameter("DeleteLater")); // be careful with pulling this duct/pipe data
            var cisl = new FilteredElementCollector(doc)
                      .OfCategory(BuiltInCategory.OST_DuctAccessory)
                      .OfClass(typeof(FamilyInstance))
                      .Where(e => null != e.LookupParameter("DeleteLater")); // be careful with pulling this duct/pipe data


            // collect every element marked for deletion

            foreach (Element e in bicl)
            {
                Parameter mark = e.LookupParameter("DeleteLater");

                // The match is exact and case-sensitive, so "yes" does not mark an element.
                if (mark.AsString() == "Yes")
                {
                    delList.Add(e.Id);
                }
            }
            foreach (Element e in bisl)
            {
                Parameter mark = e.LookupParameter("DeleteLater");

                if (mark.AsString() == "Yes")
                {
                    delList.Add(e.Id);
                }
            }
            foreach (Element e in cisl)
            {
                Parameter mark = e.LookupParameter("DeleteLater");

                if (mark.AsString() == "Yes")
                {
                    delList.Add(e.Id);
                }
            }
            // Deleting needs an open transaction in the caller.
            doc.Delete(delList);
        }//end of deleteLater()
         //-------------------------------------------------------

        /// <summary>
        /// Order two points by their height
        /// The point with the lower Z axis value will always be on the first index
        /// within the array, while the higher point will always be on the second index
        /// within the array; points at the same height keep their input order
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static XYZ[] EndUp(XYZ p1, XYZ p2)
        {
            XYZ lowPt = null;
            XYZ highPt = null;
            // Returns the same XYZ objects it is given, which callers compare with exact distance
            // tests. Example: p1.Z = 5 and p2.Z = 2 give { p2, p1 }.
            if (sameDbl(p1.Z, p2.Z))
            {
                lowPt = p1;
                highPt = p2;
            }
            else if (p1.Z > p2.Z)
            {
                lowPt = p2;
                highPt = p1;
            }
            else
            {
                lowPt = p1;
                highPt = p2;
            }
            return new XYZ[] { lowPt, highPt };
        }//end of EndUp-----------------------------------------



        /// <summary>
        /// Trial and error to find out the angle of the rotation for the clips
        ///@param - startPt             - the start point of the model line
        ///@param - OrgPt               - same as the startPt
        ///@param - endPt               - the end point of the model line
        ///@param - elem                - the element to be rotated
        ///@param - doc                 - the document where the element resides
        /// </summary>
        /// <param name="startPt"></param>
        /// <param name="endPt"></param>
        /// <param name="elem"></param>
        /// <param name="doc"></param>
        public static void tt(XYZ startPt, XYZ OrgPt, XYZ endPt, Element elem, Document doc)
        {
            var s_x = startPt.X;
            var s_y = startPt.Y;
            var s_z = startPt.Z;

            var e_x = endPt.X;
            var e_y = endPt.Y;
            var e_z = endPt.Z;

            var ln = Line.CreateBound(startPt, endPt);
            var lndir = ln.Direction.Normalize();
            var zDir = XYZ.BasisZ;
            // A line pointing straight up has no horizontal heading, so the clip is left as
            // placed.
            if (lndir.DistanceTo(zDir) < 1e-9)
            {
                return;
            }


            // the end point projected to the height of the start point
            XYZ rsEndPt = new XYZ(e_x, e_y, s_z);

            var delPt = rsEndPt - startPt;
            delPt = delPt.Normalize();

            // AngleTo returns 0 to π, so headings where Y falls are mirrored to give 0 to 2π
            // counterclockwise from X. Example: heading (0,-1) gives π/2, which becomes 3π/2.
            var angInRad = XYZ.BasisX.AngleTo(delPt);

            // if the end point of the model line lies below the start point in Y
            // then rotate it by the remainder of the angle from 360 degree
            if (endPt.Y < startPt.Y)
            {
                angInRad = (Math.PI * 2) - angInRad;
            }


            // create a line bound intended to rotate the element according the end point of the model line
            var rotateLine = Line.CreateBound(startPt, new XYZ(s_x, s_y, s_z + 1));
            // The spin about a vertical axis through startPt comes first, so the tilt below acts
            // on the already turned clip.
            ElementTransformUtils.RotateElement(doc, elem.Id, rotateLine, RoundIt(angInRad));

            //the end point at the height of the start point
            var pointHere = new XYZ(e_x, e_y, s_z);

            // the direction from the start point to the end point multiplied by 5
            var withMultiplied = endPt - startPt;
            // Scaling does not change the angles measured from this vector.
            withMultiplied = withMultiplied.Multiply(5);

            // tilt axis: the horizontal normal of the projected line at the start point
            var flatLine = Line.CreateBound(startPt, pointHere);
            // For a non-vertical line this normal is horizontal and across the duct, so the tilt
            // turns the clip up or down along the run.
            var tiltNormal = GetLineNormal(flatLine);
            var tiltLine = Line.CreateBound(startPt, new XYZ(startPt.X + tiltNormal.X + 0.0001, startPt.Y + tiltNormal.Y + 0.0001, startPt.Z + 0.0001));

            double tiltAngle = 0;
            // The reference axis depends on the heading band: below 45° the vector against X,
            // below 180° against Y, below 270° the reversed vector against X, below 360° the
            // reversed vector against Y. Example: a heading of 30° is measured from X, one of 120°
            // from Y.
            if (RoundIt(angInRad) < RoundIt(Math.PI / 4))
            {
                tiltAngle = XYZ.BasisX.AngleOnPlaneTo(withMultiplied, tiltNormal);
                ElementTransformUtils.RotateElement(doc, elem.Id, tiltLine, RoundIt(tiltAngle));
            }
            else if (RoundIt(angInRad) < RoundIt(Math.PI))
            {
                tiltAngle = XYZ.BasisY.AngleOnPlaneTo(withMultiplied, tiltNormal);
                ElementTransformUtils.RotateElement(doc, elem.Id, tiltLine, RoundIt(tiltAngle));
            }
            else if (RoundIt(angInRad) < RoundIt(Math.PI * 1.5))
            {
                tiltAngle = XYZ.BasisX.AngleOnPlaneTo(-withMultiplied, tiltNormal);
                ElementTransformUtils.RotateElement(doc, elem.Id, tiltLine, RoundIt(tiltAngle));
            }
            else if (RoundIt(angInRad) < RoundIt(Math.PI * 2))
            {
                tiltAngle = XYZ.BasisY.AngleOnPlaneTo(-withMultiplied, tiltNormal);
                ElementTransformUtils.RotateElement(doc, elem.Id, tiltLine, RoundIt(tiltAngle));
            }

            // record the tilt on the bracket
            var bracketRot = elem.LookupParameter("Angle Bracket Rotation");
            // Stores the opposite of the tilt in radians, Revit's internal angle unit, and writes
            // only when the value differs.
            if (null != bracketRot && !bracketRot.IsReadOnly && bracketRot.AsDouble() != RoundIt(-tiltAngle))
            {
                bracketRot.Set(RoundIt(-tiltAngle));
            }
        }//end of tt()-------------------------------

        /// <summary>
        /// round a value to 6 decimal places
        /// </summary>
        /// <param name="inputValue"></param>
        /// <returns></returns>
        public static double RoundIt(double inputValue)
        {
            // Math.Round defaults to round-half-to-even; 0.7853981634 becomes 0.785398.
            inputValue = Math.Round(inputValue, 6);
            return inputValue;
        }//------------------------------------------------

        /// <summary>
        /// get the normal of a line
        /// </summary>
        /// <param name="curve"></param>
        /// <returns></returns>
        private static XYZ GetLineNormal(Line curve)
        {
            XYZ normal = null;

            // Get the starting and ending points of the curve.
            var startingPoint = curve.GetEndPoint(0);
            var endingPoint = curve.GetEndPoint(1);

            // Calculate the difference between the two points.
            var diff = endingPoint - startingPoint;

            // Find the component along the arbitrary axis and the floor's Z axis.
            // Use the Crossing product of our calculated difference and one of
            // the axis (both are vectors). This will give us a resulting normal
            // vector perpendicular to both.
            var arbitraryAxis = Math.Abs(diff.X) + Math.Abs(diff.Y) <= 1e-9 ? XYZ.BasisY : XYZ.BasisZ;
            var vCrossing = diff.CrossProduct(arbitraryAxis).Normalize();

            // Normalize the vector (unit vector) for which it corresponds to all
            // points along the line. Dividing each component of the vector by
            // it's magnitude gives us how many times to increment the
            // normalized vector to be equal to the original vector.
            normal = vCrossing;

            return normal;
        }//------------------------------------------------


        /// <summary>
        /// Turns the element by the rotation that carries +X onto dir2, about an axis through
        /// pt1Temp. The angle comes from Math.Acos of a dot product with unit X, so dir2 must be
        /// unit length, since Acos gives NaN outside -1 to 1. Always returns true.
        /// </summary>
        public static bool Rotit(XYZ pt1Temp, XYZ dir2, Document doc, ElementId Elemid)
        {
            //Example of Direction Vector = ( 0.707106781186547, -0.707106781186548, 0 ). This is a unit vector having a length of one
            double x = dir2.X;
            double y = dir2.Y;
            double z = dir2.Z;


            // 2019-May-15 - Implemented the Revit VECTOR and the 3D Math Library for Transform activity
            Vector3 tangent = new Vector3(x, y, z);
            Vector3 unitZ = new Vector3(0, 0, 1);
            Vector3 unitX = new Vector3(1, 0, 0);
            Vector3 unitY = new Vector3(0, 1, 0);

            // Work with TransForm and Rotations
            Vector3 rotAxis;
            double angle;
            Command7.GetRotationMatrix(unitX, tangent, out rotAxis, out angle);

            XYZ crossAxis = new XYZ(rotAxis.x, rotAxis.y, rotAxis.z);

            XYZ cXYZ90 = new XYZ(-1.0000, 0, 0);

            // Opposite to X the cross product is zero and gives no axis, so a half turn about -Y
            // is used instead.
            if (dir2.IsAlmostEqualTo(cXYZ90))
            {
                crossAxis = new XYZ(0, -1.0000, 0);
                Line axis = Line.CreateBound(pt1Temp, pt1Temp + crossAxis);
                ElementTransformUtils.RotateElement(doc, Elemid, axis, Math.PI);
            }
            else if (crossAxis.GetLength() != 0)
            {
                Line axis = Line.CreateBound(pt1Temp, pt1Temp + crossAxis);
                ElementTransformUtils.RotateElement(doc, Elemid, axis, angle);
            }



            return true;
        }//end of Rotit

        public static Binding GetBinding(BindingMap map, string name)
        {
            // This is a linear scan by definition name; the first match wins, and null means the
            // parameter is not bound in this project.
            var it = map.ForwardIterator();
            it.Reset();

            while (it.MoveNext())
            {
                if (it.Key.Name == name)
                    return it.Current as Binding; // the iterator is already as a "Binding"
            }
            return null;

        }//-----------------------------------------------------

        public static bool GetRotationMatrix(Vector3 source, Vector3 destination, out Vector3 rotaxis, out double angle)
        {
            // Output is an axis and an angle. Parallel or opposite inputs give a zero cross
            // product, so the angle stays 0 and the caller must handle the opposite case, as Rotit
            // does for -X. Always returns true.
            rotaxis = Vector3.CrossProduct(source, destination);

            angle = 0.0;

            if (rotaxis != Vector3.Zero)
            {
                rotaxis.Normalize();

                double dot = source.DotProduct(destination);

                angle = Math.Acos(dot);
            }

            return true;
        }//--------------------------------------------

        #region utiltiy methods
        /// <summary>
        /// used to find family by name
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="targetType"></param>
        /// <param name="targetName"></param>
        /// <returns></returns>
        public static Element FindElementByName(Document doc, Type targetType, string targetName)
        {
            // The name match is exact and case-sensitive; the first element in collector order is
            // returned, or null when none matches.
            return new FilteredElementCollector(doc)
                   .OfClass(targetType)
                   .FirstOrDefault<Element>(e => e.Name.Equals(targetName));
        }//******************************************************

        /// <summary>
        /// get the current working directory of the AirFlow.dll (revit addin)
        /// </summary>
        /// <returns></returns>
        public static string AppPath()
        {
            string path = "";
            path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            if (path.StartsWith(@"file:\"))
            {
                path = path.Substring(@"file:\".Length);
            }
            return path;
        }//------------------------------------------------------------------------

        public static string IniPath()
        {
            string path = "";
            // Personal is the user's Documents folder; the subfolder is only named here, not
            // created.
            path = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            path = path + "\\Northwind Revit Addin";
            if (path.StartsWith(@"file:\"))
            {
                path = path.Substring(@"file:\".Length);
            }
            return path;
        }
        #endregion utiltiy methods
    }
}
