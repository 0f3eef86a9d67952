/*
 * Keeps duct fittings and clips in a Revit model tagged with catalog part numbers, and keeps clips
 * placed on their host, as the model changes. ElementUpdater1 is a Revit dynamic updater: Execute
 * receives the added, deleted and modified element ids and hands each one to stuffitfitting.
 * stuffitfitting passes on only family instances whose type's Manufacturer text matches, and
 * GetParams then acts on the fitting kind. For a clip it repositions the clip along its parent
 * duct or fitting; for other kinds it builds a catalog name and size, looks up the part number in
 * an XML file beside the assembly, and writes it and the matching spreadsheet row's values onto
 * the element through Pushparams and GetParamsFromXLSX. ToDataTable turns the worksheet into the
 * string table that this row lookup searches.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using OfficeOpenXml;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace AirFlow
{
    /// <summary>
    /// Revit dynamic updater. Revit identifies it by the UpdaterId built in the constructor and
    /// calls Execute inside the transaction that made the triggering change, so every parameter
    /// write and move below becomes part of that change.
    /// </summary>
    public class ElementUpdater1 : IUpdater
    {
        /// <summary>
        /// Add-in id supplied by the caller; it is half of the updater's identity.
        /// </summary>
        private AddInId mAddinId = null;
        /// <summary>
        /// Identity returned by GetUpdaterId. It pairs the add-in id with a fixed GUID, so
        /// registration and lookup must use the same instance's value.
        /// </summary>
        UpdaterId mUpdaterId = null;

        //  constructor takes the AddInId for the add-in associated with this updater
        public ElementUpdater1(AddInId id)
        {
            // The add-in id is stored before the UpdaterId is built, because the UpdaterId
            // constructor needs it.
            mAddinId = id;
            // The GUID is a constant, so every instance created with the same AddInId reports the
            // same UpdaterId.
            mUpdaterId = new UpdaterId(mAddinId, new Guid("df76783a-6a39-478a-9577-a038fabbe144"));
        }

        /// <summary>
        /// Entry point Revit calls with the ids that changed under this updater's triggers. Ids are
        /// processed in three passes (added, deleted, modified), and the document is regenerated
        /// once at the end rather than after each element.
        /// </summary>
        public void Execute(UpdaterData data)
        {

            // The document is taken from the update data, so all lookups and edits happen in the
            // document that raised the change.
            Document doc = data.GetDocument();

            // Added
            ICollection<ElementId> addedElements = data.GetAddedElementIds();
            // The count check only skips an empty loop; the foreach would do nothing on an empty
            // collection anyway.
            if (0 < addedElements.Count)
            {
                // Each new element goes through the same fitting handling as an edited one, so a
                // freshly placed fitting gets its part number at once.
                foreach (ElementId id in addedElements)
                {
                    // stuffitfitting returns without work when GetElement yields null for an id,
                    // so ids that no longer resolve to an element drop out there.
                    stuffitfitting(id, doc);
                }
            }

            // Deleted
            ICollection<ElementId> deletedElements = data.GetDeletedElementIds();
            // Deleted ids are routed through the same handler. Any id whose element cannot be
            // fetched, or is not a family instance, ends the call early.
            if (0 < deletedElements.Count)
            {
                foreach (ElementId id in deletedElements)
                {
                    // Same handler as for added elements; the guards at the top of stuffitfitting
                    // decide whether anything happens.
                    stuffitfitting(id, doc);
                }
            }

            // Modified
            ICollection<ElementId> modifiedElements = data.GetModifiedElementIds();
            // Modified elements get two steps, in a fixed order: the fitting handling first, then
            // Command7.UpdateclipsReal on the same id.
            if (0 < modifiedElements.Count)
            {
                foreach (ElementId id in modifiedElements)
                {
                    // Runs before UpdateclipsReal, so that call sees parameters and locations as
                    // already updated by GetParams.
                    stuffitfitting(id, doc);
                    // Called only for modified ids, never for added or deleted ones.
                    Command7.UpdateclipsReal(id, doc);
                }
            }

            // A single regeneration after all three passes brings locations and parameter-driven
            // geometry changed above up to date before the updater returns.
            doc.Regenerate();
        }

        /// <summary>
        /// Free-text description Revit can show for this updater; it returns the same text as
        /// GetUpdaterName.
        /// </summary>
        public string GetAdditionalInformation()
        {
            string retval = "ElementUpdater1";

            return retval;
        }

        /// <summary>
        /// InteriorFinishes is the change priority Revit uses when it orders this updater against
        /// others that react to the same change.
        /// </summary>
        public ChangePriority GetChangePriority()
        {
            ChangePriority prior = ChangePriority.InteriorFinishes;

            return prior;
        }

        /// <summary>
        /// Returns the identity built in the constructor; it is null only if the constructor has
        /// not run, which cannot happen for a constructed instance.
        /// </summary>
        public UpdaterId GetUpdaterId()
        {
            UpdaterId retval = mUpdaterId;

            return retval;
        }

        /// <summary>
        /// Display name of the updater; it is identical to the additional-information text.
        /// </summary>
        public string GetUpdaterName()
        {
            string retval = "ElementUpdater1";
            return retval;
        }

        /// <summary>
        /// Central per-element routine. It loads the XML catalog, confirms the manufacturer, reads
        /// the fitting kind and insulation state, then branches on the kind. Clips are moved or
        /// replaced; elbows, tees and reducers get a part number from the XML and the matching
        /// spreadsheet row. Several kinds are accepted with no action. Errors are reported by
        /// message box and end the call without further changes for that element.
        /// </summary>
        public static void GetParams(Element elem, FamilySymbol FType, Element elemTop, FamilySymbol FTypeTop, Document doc)
        {
            // Fitting kind read from "Fitting Type". It stays empty if neither the type nor the
            // instance supplies it, which sends the switch to its default error.
            string SystemType = "";
            string Size = "";
            string Angle = null;
            // Holds the size text later; it keeps "Undefined" when the Tee or Reducer size
            // parameter exists but returns null.
            string Cat = "Undefined";
            // Set to true by the insulation scan below; it appends " Insulated" to catalog names.
            bool Insulation = false;
            XmlDocument xmlDoc = new XmlDocument();
            string cadfilename = "";
            // Both data files are looked up in the folder of the running assembly, so they must be
            // deployed beside it.
            string DIR = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            cadfilename = Path.Combine(DIR, "AirFlow.xml");
            // Removes a leading file-URI style prefix from the path if one is present; otherwise
            // the path is left unchanged.
            cadfilename = cadfilename.Replace(@"file:\", "");
            string xlsxfilename = Path.Combine(DIR, "AirFlow.xlsx");
            xlsxfilename = xlsxfilename.Replace(@"file:\", "");
            // Without the XML catalog nothing can be matched, so the whole routine stops before
            // touching the element.
            if (File.Exists(cadfilename))
            {
                xmlDoc.Load(cadfilename);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(cadfilename + " not found - Aborting.");
                return;
            }
            UIApplication uiApp = MyVars.singleton.UIAPP;

            // Repeats the manufacturer filter that stuffitfitting applies, so GetParams also
            // refuses other manufacturers when called directly.
            if (FType.LookupParameter("Manufacturer") != null && FType.LookupParameter("Manufacturer").HasValue)
            {
                // The comparison is case-insensitive in effect: the value is upper-cased and
                // searched for an upper-case substring, so mixed-case spellings also match.
                if (FType.LookupParameter("Manufacturer").AsString().ToUpper().Contains("AIRFLOW"))
                {
                    // The type-level "Fitting Type" takes precedence. If it exists but has no
                    // value, SystemType stays empty and the instance parameter is not consulted.
                    if (FType.LookupParameter("Fitting Type") != null && FType.LookupParameter("Fitting Type").HasValue)
                    {
                        SystemType = FType.LookupParameter("Fitting Type").AsString();
                    }
                    // The instance parameter is a fallback used only when the type has no "Fitting
                    // Type" parameter at all.
                    if (FType.LookupParameter("Fitting Type") == null && elem.LookupParameter("Fitting Type") != null && elem.LookupParameter("Fitting Type").HasValue)
                    {
                        SystemType = elem.LookupParameter("Fitting Type").AsString();
                    }

                    // Every DuctInsulation in the document is collected for each element handled,
                    // so the scan cost grows with the number of insulation elements in the model.
                    FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(
                      typeof(Autodesk.Revit.DB.Mechanical.DuctInsulation));

                    foreach (Autodesk.Revit.DB.Mechanical.DuctInsulation ductInsulation in collector)
                    {
                        // The element counts as insulated if any insulation element names it as
                        // host; a single match is enough and later matches change nothing.
                        if (ductInsulation.HostElementId == elem.Id)
                        {
                            Insulation = true;
                        }
                    }

                    // Dispatch on the fitting kind text. Matching is exact and case-sensitive, so
                    // "clip" would fall to the default error rather than the Clip branch.
                    switch (SystemType)
                    {
                        // Clip handling: find the parent through the ParentElementIdFlue text,
                        // then either slide the clip along a straight duct using EndOffset as a
                        // distance, or place it on an arc of a fitting using EndOffset as a
                        // normalized arc parameter.
                        case "Clip":
                            {
                                XYZ End1 = null;
                                XYZ End2 = null;
                                XYZ ClipCenter = null;
                                XYZ ClipDirection = null;
                                string pid = "";
                                Element PID;
                                double DISTANCE = 0.0;
                                double OFFSETAMOUNT = 0.0;
                                XYZ StartPoint = null;
                                XYZ EndPoint = null;
                                double ROTATION = 0.0;

                                // The parent is stored as a string and resolved with
                                // GetElement(string), which finds elements by UniqueId. That is
                                // why the replacement clip below stores PID.UniqueId in this same
                                // parameter.
                                Parameter PIDPARAM = elem.LookupParameter("ParentElementIdFlue");
                                // A missing, valueless or empty parent reference goes to the else
                                // branch, which reports the clip as unconnected and marks it
                                // unknown.
                                if (PIDPARAM != null && PIDPARAM.HasValue && PIDPARAM.AsString() != "")
                                {
                                    pid = PIDPARAM.AsString();
                                    PID = doc.GetElement(pid);


                                    // The reference text can outlive its element; when it no
                                    // longer resolves, the clip is handled the same way as one
                                    // with no reference.
                                    if (null == PID)
                                    {
                                        AirFlow.ExtCmd.errorbox("Clip is not connected to a System, No Part Number created.", "AirFlow Error");
                                        Command7.PutUnKnown(elem);
                                        return;
                                    }

                                    // Straight duct parent: EndOffset is treated as a length
                                    // measured from the chosen start end along the duct axis.
                                    if (PID is Duct)
                                    {
                                        ElementId PIDid = PID.Id;
                                        LocationCurve lineEdp = PID.Location as LocationCurve;
                                        End1 = lineEdp.Curve.GetEndPoint(0);
                                        End2 = lineEdp.Curve.GetEndPoint(1);
                                        DISTANCE = lineEdp.Curve.Length;

                                        // The first point returned by Command7.EndUp decides
                                        // direction. If it coincides exactly with End1, the duct
                                        // runs End1 to End2; otherwise the ends are swapped, and
                                        // offsets are measured from the other end.
                                        XYZ[] pnts = Command7.EndUp(End1, End2);
                                        XYZ NE = pnts[0];
                                        if (NE.DistanceTo(End1) == 0)
                                        {
                                            StartPoint = End1;
                                            EndPoint = End2;
                                        }
                                        else
                                        {
                                            StartPoint = End2;
                                            EndPoint = End1;
                                        }

                                        // got the offsetamount param
                                        Parameter OFFSETAMOUNTp = elem.LookupParameter("EndOffset");
                                        // Precondition: the clip carries an EndOffset parameter,
                                        // because AsDouble is called on it directly here.
                                        OFFSETAMOUNT = OFFSETAMOUNTp.AsDouble();

                                        Parameter ROTATIONp = elem.LookupParameter("ClipRotation");
                                        // Rotation stays 0.0 when the parameter is absent or
                                        // empty; it matters only when it is copied to a
                                        // replacement clip.
                                        if (ROTATIONp != null && ROTATIONp.HasValue)
                                        {
                                            ROTATION = ROTATIONp.AsDouble();
                                        }

                                        LocationPoint locEdp = elem.Location as LocationPoint;
                                        // The clip is expected to be point-based, so its
                                        // LocationPoint is the reference for all the distance
                                        // tests below.
                                        ClipCenter = locEdp.Point;

                                        Line ClipVector = Line.CreateBound(StartPoint, EndPoint);

                                        XYZ ClipVectorDir = ClipVector.Direction.Normalize();
                                        // The unit direction from StartPoint to EndPoint is
                                        // compared with +Z. A duct whose start-to-end direction
                                        // points straight up takes this branch; a duct running
                                        // straight down or at any slope does not.
                                        if (ClipVectorDir.DistanceTo(XYZ.BasisZ) < 1e-09)
                                        {
                                            // First case: the clip lies beyond the duct end.
                                            // Distances are rounded by Command7.RoundIt before
                                            // comparing, so a clip only slightly past the end is
                                            // not treated as past it. Example: a duct 10 ft long
                                            // with the clip 12 ft from the start clamps the offset
                                            // to 10.
                                            if (Command7.RoundIt(StartPoint.DistanceTo(ClipCenter)) > Command7.RoundIt(DISTANCE))
                                            {
                                                Line ClipVectormoved = Line.CreateBound(StartPoint, EndPoint);

                                                double length = DISTANCE;
                                                // The clamp and move happen only when the stored
                                                // offset is not already zero by Command7.sameDbl; a
                                                // clip whose offset reads zero is left where it is.
                                                if (OFFSETAMOUNTp != null && OFFSETAMOUNTp.HasValue && !Command7.sameDbl(OFFSETAMOUNTp.AsDouble(), 0))
                                                {
                                                    try
                                                    {
                                                        // Writes the duct length as the new offset. A failed
                                                        // write is reported and ends the routine before the
                                                        // clip is moved.
                                                        OFFSETAMOUNTp.Set(length);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ExtCmd.errorbox(ex.Message, "AirFlow Error");
                                                        return;
                                                    }
                                                    // With normalized set to false, the line is
                                                    // evaluated at a raw parameter equal to the distance
                                                    // from StartPoint, so this gives the point exactly
                                                    // at the duct end.
                                                    XYZ ClipPoint = ClipVectormoved.Evaluate(length, false);
                                                    // Moving by the difference vector puts the clip's
                                                    // location point onto the axis point, even if it sat
                                                    // off the axis before.
                                                    elem.Location.Move(ClipPoint - ClipCenter);
                                                }
                                            }
                                            else if (StartPoint.DistanceTo(ClipCenter) < 1e-07)
                                            {
                                                if (OFFSETAMOUNTp != null && OFFSETAMOUNTp.HasValue && !Command7.sameDbl(OFFSETAMOUNTp.AsDouble(), 0))
                                                {
                                                    try
                                                    {
                                                        // A failed reset is silently ignored, leaving the
                                                        // old offset value in place.
                                                        OFFSETAMOUNTp.Set(0);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Third case: the clip lies between start and end,
                                                // and its straight-line distance from StartPoint
                                                // becomes the new offset. Example: a clip 4 ft from
                                                // the start with a stored offset of 3 gets offset 4
                                                // and is moved to the axis point 4 ft along.
                                                Line linea = Line.CreateBound(StartPoint, ClipCenter);
                                                Line ClipVectormoved = Line.CreateBound(StartPoint, EndPoint);
                                                double length = linea.Length;
                                                // The offset is rewritten and the clip moved only
                                                // when the stored value differs from the measured
                                                // distance by sameDbl; an unchanged clip is not
                                                // touched, which keeps repeated updater runs from
                                                // rewriting it.
                                                if (OFFSETAMOUNTp != null && OFFSETAMOUNTp.HasValue && !Command7.sameDbl(OFFSETAMOUNTp.AsDouble(), length))
                                                {
                                                    try
                                                    {
                                                        OFFSETAMOUNTp.Set(length);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ExtCmd.errorbox(ex.Message, "AirFlow Error");
                                                        return;
                                                    }
                                                    // Same axis projection as the clamped case, but at
                                                    // the measured distance instead of the full length.
                                                    XYZ ClipPoint = ClipVectormoved.Evaluate(length, false);
                                                    elem.Location.Move(ClipPoint - ClipCenter);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Non-vertical duct: the past-the-end case follows the
                                            // same rules as the vertical branch, with rounded
                                            // distances and a clamp to the duct length.
                                            if (Command7.RoundIt(StartPoint.DistanceTo(ClipCenter)) > Command7.RoundIt(DISTANCE))
                                            {
                                                Line ClipVectormoved = Line.CreateBound(StartPoint, EndPoint);

                                                double length = DISTANCE;
                                                // As in the vertical branch, a zero stored offset
                                                // skips both the clamp and the move.
                                                if (OFFSETAMOUNTp != null && OFFSETAMOUNTp.HasValue && !Command7.sameDbl(OFFSETAMOUNTp.AsDouble(), 0))
                                                {
                                                    try
                                                    {
                                                        // A failure to write the clamped length is reported
                                                        // and leaves the clip unmoved.
                                                        OFFSETAMOUNTp.Set(length);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ExtCmd.errorbox(ex.Message, "AirFlow Error");
                                                        return;
                                                    }
                                                    // Point at the duct end, measured from StartPoint.
                                                    XYZ ClipPoint = ClipVectormoved.Evaluate(length, false);
                                                    elem.Location.Move(ClipPoint - ClipCenter);
                                                }
                                            }
                                            else if (StartPoint.DistanceTo(ClipCenter) < 1e-07)
                                            {
                                                if (OFFSETAMOUNTp != null && OFFSETAMOUNTp.HasValue && !Command7.sameDbl(OFFSETAMOUNTp.AsDouble(), 0))
                                                {
                                                    try
                                                    {
                                                        // Resetting to zero keeps the stored offset
                                                        // consistent with a clip sitting on the start point.
                                                        OFFSETAMOUNTp.Set(0);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Mid-duct case for a non-vertical duct. Unlike the
                                                // vertical branch, after moving the clip this branch
                                                // also replaces it with a new instance and deletes
                                                // the original.
                                                Line linea = Line.CreateBound(StartPoint, ClipCenter);
                                                Line ClipVectormoved = Line.CreateBound(StartPoint, EndPoint);
                                                double length = linea.Length;
                                                // Nothing below runs when the stored offset already
                                                // equals the measured distance, so an unchanged clip
                                                // is neither moved nor replaced.
                                                if (OFFSETAMOUNTp != null && OFFSETAMOUNTp.HasValue && !Command7.sameDbl(OFFSETAMOUNTp.AsDouble(), length))
                                                {
                                                    try
                                                    {
                                                        // A failed write ends the routine before any move or
                                                        // replacement.
                                                        OFFSETAMOUNTp.Set(length);
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        ExtCmd.errorbox(ex.Message, "AirFlow Error");
                                                        return;
                                                    }
                                                    // The original clip is first moved onto the axis;
                                                    // ClipPoint is then reused as the placement point
                                                    // for the replacement.
                                                    XYZ ClipPoint = ClipVectormoved.Evaluate(length, false);
                                                    // Move by the offset from the current location to
                                                    // the axis point.
                                                    elem.Location.Move(ClipPoint - ClipCenter);

                                                    #region changestuff

                                                    // The replacement uses the same family and type as
                                                    // the original. The family is found by name, then
                                                    // its types are scanned for the one whose name
                                                    // equals the original type's name.
                                                    string familyName = FType.Family.Name;
                                                    Family clipFamily = Command7.FindElementByName(doc, typeof(Family), familyName) as Family;
                                                    FamilySymbol mySymbol = null;
                                                    if (null != clipFamily)
                                                    {
                                                        // The loop stops at the first type with a matching
                                                        // name, so duplicate names resolve to whichever type
                                                        // GetFamilySymbolIds lists first.
                                                        foreach (ElementId sidd in clipFamily.GetFamilySymbolIds())
                                                        {
                                                            FamilySymbol symb = doc.GetElement(sidd) as FamilySymbol;
                                                            if (symb.Name == FType.Name)
                                                            {
                                                                mySymbol = symb;
                                                                break;
                                                            }
                                                        }
                                                    }

                                                    // The new instance is created at the origin in the
                                                    // active view and moved afterwards, so its final
                                                    // position is origin plus ClipPoint, which equals
                                                    // ClipPoint.
                                                    FamilyInstance newClip = doc.Create.NewFamilyInstance(XYZ.Zero, mySymbol, doc.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                                                    newClip.Location.Move(ClipPoint);

                                                    // Passes the placement point, the duct ends and the
                                                    // new clip to Command7.tt before the parameters are
                                                    // copied.
                                                    Command7.tt(ClipPoint, StartPoint, EndPoint, newClip, doc);

                                                    Parameter SetLength = newClip.LookupParameter("EndOffset");
                                                    // The offset is written only when rounded values
                                                    // differ, so a value that already matches within
                                                    // RoundIt's rounding is left unchanged.
                                                    if (null != SetLength && !SetLength.IsReadOnly && Command7.RoundIt(SetLength.AsDouble()) != Command7.RoundIt(length))
                                                    {
                                                        SetLength.Set(length);
                                                    }

                                                    Parameter SetPIDP = newClip.LookupParameter("ParentElementIdFlue");
                                                    // Links the new clip to the same parent by UniqueId,
                                                    // the form that the GetElement(string) lookup above
                                                    // expects.
                                                    if (null != SetPIDP && !SetPIDP.IsReadOnly && SetPIDP.AsString() != PID.UniqueId)
                                                    {
                                                        SetPIDP.Set(PID.UniqueId);
                                                    }

                                                    Parameter SetROTATION = newClip.LookupParameter("ClipRotation");
                                                    // Carries the original clip's rotation across.
                                                    // Rotation is 0.0 when the original had none.
                                                    if (null != SetROTATION && !SetROTATION.IsReadOnly && SetROTATION.AsDouble() != ROTATION)
                                                    {
                                                        SetROTATION.Set(ROTATION);
                                                    }

                                                    ICollection<ElementId> ddids = new List<ElementId>();
                                                    // The original is flagged DeleteLater = "Yes" before
                                                    // it is deleted; the flag is set only when the
                                                    // parameter exists, is writable and does not already
                                                    // read "Yes".
                                                    Parameter DeleteLater = elem.LookupParameter("DeleteLater");
                                                    if (null != DeleteLater && !DeleteLater.IsReadOnly && DeleteLater.AsString() != "Yes")
                                                    {
                                                        DeleteLater.Set("Yes");
                                                    }
                                                    ddids.Add(elem.Id);
                                                    // Deletes the original clip in the same transaction,
                                                    // so only the replacement remains after this change.
                                                    doc.Delete(ddids);

                                                    #endregion
                                                }
                                            }
                                        }
                                    }
                                    else if (PID is FamilyInstance)
                                    {

                                        #region do the FamilyInstance Stuff
                                        // Fitting parent: the clip is placed on the first arc
                                        // found in the fitting's symbol geometry rather than on a
                                        // straight axis.
                                        FamilyInstance fi2 = (PID as FamilyInstance);
                                        FamilySymbol type2 = fi2.Symbol;

                                        LocationPoint locEdp = elem.Location as LocationPoint;
                                        // Current clip position, used only to compute the move
                                        // vector at the end.
                                        ClipCenter = locEdp.Point;

                                        Options geomOpts = new Options();
                                        GeometryElement gelem = fi2.get_Geometry(geomOpts);
                                        Arc arc = null;

                                        // Only GeometryInstance entries are searched. The first
                                        // arc inside the first instance that contains one is used,
                                        // and both loops stop once it is found.
                                        foreach (GeometryObject geomObj in gelem)
                                        {
                                            GeometryInstance geomInst = geomObj as GeometryInstance;
                                            if (null == geomInst)
                                            {
                                                continue;
                                            }
                                            foreach (GeometryObject subObj in geomInst.SymbolGeometry)
                                            {
                                                arc = subObj as Arc;
                                                if (null != arc)
                                                {
                                                    break;
                                                }
                                            }
                                            if (null != arc)
                                            {
                                                break;
                                            }
                                        }

                                        // A parent fitting with no arc in its symbol geometry
                                        // cannot host the clip, so the routine reports this and
                                        // stops without moving anything.
                                        if (null == arc)
                                        {
                                            ExtApp.ErrorMsg("There's no ARC found within the family '." + elem.Name + "'");
                                            return;
                                        }

                                        Parameter OFFSETAMOUNTp = elem.LookupParameter("EndOffset");
                                        // Precondition: EndOffset exists on the clip. Here it is
                                        // used as a normalized arc parameter, not as a length.
                                        OFFSETAMOUNT = OFFSETAMOUNTp.AsDouble();

                                        Parameter ROTATIONp = elem.LookupParameter("ClipRotation");
                                        if (ROTATIONp != null && ROTATIONp.HasValue)
                                        {
                                            ROTATION = ROTATIONp.AsDouble();
                                        }

                                        // START OF ARC FIND IT
                                        Transform t2 = fi2.GetTransform();
                                        XYZ center = arc.Center;
                                        XYZ normal = arc.Normal;
                                        XYZ tangent0 = arc.GetEndPoint(0);
                                        XYZ tangent1 = arc.GetEndPoint(1);
                                        XYZ p10 = t2.OfPoint(center);
                                        XYZ p20 = t2.OfPoint(tangent0);
                                        XYZ p30 = t2.OfPoint(tangent1);

                                        XYZ v10 = center - tangent0;
                                        XYZ v20 = center - tangent1;
                                        double angletn = v10.AngleTo(v20);

                                        // Evaluated with normalized set to true, so EndOffset 0
                                        // gives one arc end, 1 the other and 0.5 the midpoint,
                                        // whatever the arc's radius.
                                        XYZ bm = arc.Evaluate(OFFSETAMOUNT, true);
                                        // The arc point in model coordinates; this is the point
                                        // the clip is moved to.
                                        XYZ bmo = t2.OfPoint(bm);

                                        XYZ oto = center - bm;

                                        XYZ pto = oto.CrossProduct(XYZ.BasisZ).Normalize() + bm;
                                        XYZ pto0 = t2.OfPoint(pto);

                                        Line lr = Line.CreateBound(bmo, pto0);
                                        XYZ vr = lr.Direction.Normalize();
                                        XYZ ClipPoint = bmo;
                                        // Moves the clip so its location point lands on the
                                        // transformed arc point. No offset or rotation parameter
                                        // is written in this branch.
                                        elem.Location.Move(ClipPoint - ClipCenter);
                                        // END OF ARC FIND IT
                                        #endregion
                                    }
                                    else
                                    {
                                        // A parent that is neither a duct nor a family instance is
                                        // reported, and the clip is left as is.
                                        ExtCmd.errorbox("Unknown element type.", "AirFlow Error");
                                        return;
                                    }
                                }
                                else
                                {
                                    // Empty or missing parent reference: the clip is reported as
                                    // unconnected and handed to Command7.PutUnKnown.
                                    AirFlow.ExtCmd.errorbox("Clip is not connected to a System, No Part Number created.", "AirFlow Error");
                                    Command7.PutUnKnown(elem);
                                    return;
                                }
                            }
                            break;
                        // Recognized kinds with an empty branch, such as this one, do nothing, but
                        // they avoid the unsupported-type error in the default case.
                        case "Cap":
                            {
                            }
                            break;
                        case "Union":
                            {
                            }
                            break;
                        // Elbow: the catalog name is built as angle + shape + bend kind + optional
                        // " Insulated". Example: a 90° rectangular 204x60 insulated elbow gives
                        // "90deg Rectangular Horizontal Bend Insulated"; a 45° round one gives
                        // "45deg Round Bend".
                        case "Elbow":
                            {
                                string Category = "";
                                string Cutsheet = "";
                                string CutsheetB = "Bend";

                                // The size comes from the built-in calculated size text; without
                                // that parameter the elbow cannot be classified.
                                Parameter SizeParam = elem.get_Parameter(BuiltInParameter.RBS_CALCULATED_SIZE);
                                if (SizeParam != null)
                                {
                                    Cat = SizeParam.AsString();
                                    // A size containing both 'x' and 'ø' is treated as
                                    // rectangular-to-round. Precondition: it contains '-', or
                                    // values[1] is out of range.
                                    if(Cat.Contains('x') && Cat.Contains('ø'))
                                    {
                                        Cutsheet = " Rectangular to Round ";
                                        // Example: "ø150-204x60" becomes "D150-204x60", giving D0
                                        // = "D150" and D1 = "204x60".
                                        string[] values = Cat.Replace("ø", "D").Split('-');
                                        string D0 = values[0];
                                        string D1 = values[1];
                                        string D0b = "";
                                        string D1b = "";
                                        // Whichever side holds the round 'D' part is put second,
                                        // so both input orders normalize to "rectangular-round",
                                        // for example "204x60-D150".
                                        if (D0.Contains("D"))
                                        {
                                            D0b = D0;
                                            D1b = D1;
                                        }
                                        else
                                        {
                                            D0b = D1;
                                            D1b = D0;
                                        }
                                        Cat = D1b + "-" + D0b;
                                    }
                                    else if(Cat.Contains("x"))
                                    {
                                        Cutsheet = " Rectangular ";
                                        // Only two rectangular profiles are accepted: text
                                        // containing "204x60" is horizontal and "60x204" is
                                        // vertical, checked in that order. Any other rectangular
                                        // size stops the routine.
                                        if (Cat.Contains("204x60"))
                                        {
                                            CutsheetB = "Horizontal Bend";
                                        }
                                        else if (Cat.Contains("60x204"))
                                        {
                                            CutsheetB = "Vertical Bend";
                                        }
                                        else
                                        {
                                            System.Windows.Forms.MessageBox.Show("Unsupported 'Size' of '" + Cat + "'.", "Pridara Error");
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        // Sizes without 'x' are treated as round, and the bend
                                        // kind keeps its default "Bend".
                                        Cutsheet = " Round ";
                                    }
                                    // The normalized size text from ElementUpdater2.SORTSIZE is
                                    // what must match an item's Size attribute in the XML.
                                    Size = ElementUpdater2.SORTSIZE(Cat);
                                }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show("Elbow MUST contain a 'Size' Parameter", "Pridara Error");
                                    return;
                                }

                                if (elem.LookupParameter("Angle") != null && elem.LookupParameter("Angle").HasValue)
                                {
                                    // The angle is the display string with the degree sign removed
                                    // and truncated at the first '.'. Example: "90.00°" becomes
                                    // "90.00", then "90", then "90deg". Precondition: the part
                                    // before '.' converts to an integer.
                                    Angle = elem.LookupParameter("Angle").AsValueString();
                                    Angle = Angle.Replace("°", "");
                                    string[] values = Angle.Split('.');
                                    int vi = Convert.ToInt32(values[0]);
                                    Angle = vi.ToString() + "deg";
                                }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show("Elbow MUST contain 'Angle' Parameter.", "Pridara Error");
                                    return;
                                }

                                // Elements with either of these two names skip the angle check,
                                // the lookup and all parameter writes; they are left unchanged.
                                if (elem.Name != "CADS_AIRFLOWdev_AirflexPro_Round_SemiRigidBend" && elem.Name != "CADS_AIRFLOWdev_AirflexPro_Oval_SemiRigidBend")
                                {
                                    // Apart from those names, only 45 and 90 degrees are accepted,
                                    // after truncation, so 90.4° passes as "90deg".
                                    if (Angle != "90deg" && Angle != "45deg")
                                    {
                                        System.Windows.Forms.MessageBox.Show("Elbow can only be 45° or 90°", "Pridara Error");
                                        return;
                                    }
                                    string PLUS = "";
                                    if (Insulation)
                                    {
                                        PLUS = " Insulated";
                                    }
                                    Category = Angle + Cutsheet + CutsheetB + PLUS;
                                    string PTNO = "Unknown";
                                    XmlNode node;
                                    XmlNode node2;
                                    string Scheme = "Unknown";
                                    string version = "n/a";
                                    string SchIdx = "";

                                    // The catalog node is fetched by its name attribute, and the
                                    // item node by catalog name plus Size attribute.
                                    node = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + Category + "']");
                                    node2 = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + Category + "']/item[@Size='" + Size + "']");

                                    // Both values are read only when the item exists. An item can
                                    // exist only inside its named catalog, so node is non-null
                                    // here; SchIdx stays empty otherwise.
                                    if (node2 != null)
                                    {
                                        SchIdx = node.Attributes["SchIdx"].Value;
                                        PTNO = node2.Attributes["PTNO"].Value;
                                    }
                                    else
                                    {
                                        System.Windows.Forms.MessageBox.Show(Category + " - Size '" + Size + "' not found within XML file.", "Pridara Error - Elbow");
                                    }

                                    // PTNO stays "Unknown" after a failed lookup, which switches
                                    // the element to the unknown labels instead of the catalog
                                    // values.
                                    if (PTNO != "Unknown")
                                    {
                                        Pushparams(elem, PTNO, SchIdx, "");
                                        // The part number is written first, then the spreadsheet
                                        // row for it is applied; the spreadsheet lookup uses the
                                        // same PTNO.
                                        GetParamsFromXLSX(xlsxfilename, PTNO, "Sheet1", elem);
                                    }
                                    else
                                    {
                                        PushparamsUnKnown(elem, SchIdx);
                                    }
                                }
                            }
                            break;
                        // Tee: the catalog name is shape + tee kind + optional " Insulated".
                        // Example: "Rectangular Horizontal T-piece Insulated" or "Round T-piece".
                        // A rectangular size that is neither 204x60 nor 60x204 gives "Rectangular
                        // T-piece" with no error, unlike the elbow.
                        case "Tee":
                            {
                                string Category = "";
                                string Cutsheet = "";
                                string CutsheetB = " T-piece";

                                Parameter SizeParam = elem.get_Parameter(BuiltInParameter.RBS_CALCULATED_SIZE);
                                if (SizeParam != null)
                                {
                                    // A null size text leaves Cat at "Undefined", which is then
                                    // treated as round because it contains no 'x'.
                                    if (SizeParam.AsString() != null)
                                    {
                                        Cat = SizeParam.AsString();
                                    }
                                    if (Cat.Contains('x'))
                                    {
                                        Cutsheet = "Rectangular";
                                    }
                                    else
                                    {
                                        Cutsheet = "Round";
                                    }
                                    // These tests run even for round sizes, but a size without 'x'
                                    // cannot contain "204x60" or "60x204".
                                    if (Cat.Contains("204x60"))
                                    {
                                        CutsheetB = " Horizontal T-piece";
                                    }
                                    else if (Cat.Contains("60x204"))
                                    {
                                        CutsheetB = " Vertical T-piece";
                                    }
                                }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show("T-piece MUST contain a 'Size' Parameter", "Pridara Error");
                                    return;
                                }

                                // The size is normalized the same way as for elbows before the XML
                                // lookup.
                                Size = ElementUpdater2.SORTSIZE(Cat);

                                string PLUS = "";
                                if (Insulation)
                                {
                                    PLUS = " Insulated";
                                }
                                Category = Cutsheet + CutsheetB + PLUS;
                                string PTNO = "Unknown";
                                XmlNode node;
                                XmlNode node2;
                                string Scheme = "Unknown";
                                string version = "n/a";
                                string SchIdx = "";

                                // The lookup follows the same pattern as for elbows; SchIdx comes
                                // from the catalog and PTNO from the sized item.
                                node = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + Category + "']");
                                node2 = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + Category + "']/item[@Size='" + Size + "']");

                                if (node2 != null)
                                {
                                    SchIdx = node.Attributes["SchIdx"].Value;
                                    PTNO = node2.Attributes["PTNO"].Value;
                                }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show(Category + " - Size '" + Size + "' not found within XML file.", "Pridara Error - T-piece");
                                }

                                // On a hit the part number and the spreadsheet values are written;
                                // on a miss the element is set to "Unknown".
                                if (PTNO != "Unknown")
                                {
                                    Pushparams(elem, PTNO, SchIdx, "");
                                    GetParamsFromXLSX(xlsxfilename, PTNO, "Sheet1", elem);
                                }
                                else
                                {
                                    PushparamsUnKnown(elem, SchIdx);
                                }


                            }
                            break;
                        // Recognized kinds with no action, kept so they do not reach the default
                        // error.
                        case "WallPlenum":
                            {
                            }
                            break;
                        case "YPiece":
                            {
                            }
                            break;
                        // Reducer: one fixed catalog name, with " Insulated" added when the
                        // element hosts insulation; only the size varies between lookups.
                        case "Reducer":
                            {
                                string Category = "";
                                string CutsheetB = "CADS_AIRFLOWdev_RoundTransition_Rigid";

                                Parameter SizeParam = elem.get_Parameter(BuiltInParameter.RBS_CALCULATED_SIZE);
                                if (SizeParam != null)
                                {
                                    // A null size text leaves Cat at "Undefined", which SORTSIZE
                                    // then receives.
                                    if (SizeParam.AsString() != null)
                                    {
                                        Cat = SizeParam.AsString();
                                    }
                                }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show("Transition MUST contain a 'Size' Parameter", "Pridara Error");
                                    return;
                                }

                                // The normalized size is matched against the item Size attributes
                                // of the fixed catalog.
                                Size = ElementUpdater2.SORTSIZE(Cat);

                                string PLUS = "";
                                if (Insulation)
                                {
                                    PLUS = " Insulated";
                                }
                                Category = CutsheetB + PLUS;
                                string PTNO = "Unknown";
                                XmlNode node;
                                XmlNode node2;
                                string SchIdx = "";

                                // Same catalog and item lookup as for the other kinds.
                                node = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + Category + "']");
                                node2 = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + Category + "']/item[@Size='" + Size + "']");

                                if (node2 != null)
                                {
                                    SchIdx = node.Attributes["SchIdx"].Value;
                                    PTNO = node2.Attributes["PTNO"].Value;
                                }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show(Category + " - Size '" + Size + "' not found within XML file.", "Pridara Error - T-piece");
                                }

                                // The same write path as for elbows and tees: part number and
                                // spreadsheet values, or the unknown labels.
                                if (PTNO != "Unknown")
                                {
                                    Pushparams(elem, PTNO, SchIdx, "");
                                    GetParamsFromXLSX(xlsxfilename, PTNO, "Sheet1", elem);
                                }
                                else
                                {
                                    PushparamsUnKnown(elem, SchIdx);
                                }
                            }
                            break;
                        case "OffsetAdaptor":
                            {
                            }
                            break;
                        case "DistributionBox":
                            {
                            }
                            break;
                        // "Ignore" lets a family opt out explicitly without triggering the
                        // unsupported-type message.
                        case "Ignore":
                            {
                            }
                            break;
                        default:
                            // Any other value, including an empty SystemType when no fitting type
                            // was found, is reported with the element name; the element is not
                            // changed.
                            ExtCmd.errorbox("UnSupported Fitting Type - '" + SystemType + "' for element '" + elem.Name + "'", "AirFlow Error");
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Writes only ModelReference, and only when the parameter exists, is writable and holds a
        /// different value. No caller is shown in this file.
        /// </summary>
        public static void PushparamsORG(Element elem, string PTNO, string DESC, string CATEGORY, string SchIdx)
        {
            Parameter mr1 = elem.LookupParameter("ModelReference");
            Parameter ml = elem.LookupParameter("ModelLabel");
            Parameter cat = elem.LookupParameter("Category");
            Parameter cads = elem.LookupParameter("CADS_Index");

            if (null != mr1 && !mr1.IsReadOnly && mr1.AsString() != PTNO)
            {
                mr1.Set(PTNO);
            }
        }

        /// <summary>
        /// Writes the part number to ModelReference and, when DESC is non-empty, the description to
        /// ModelLabel. Every call in this file passes an empty DESC, so only ModelReference changes
        /// from these calls.
        /// </summary>
        public static void Pushparams(Element elem, string PTNO, string SchIdx, string DESC)
        {
            Parameter mr1 = elem.LookupParameter("ModelReference");
            Parameter ml = elem.LookupParameter("ModelLabel");
            Parameter cat = elem.LookupParameter("Category");
            Parameter cads = elem.LookupParameter("CADS_Index");

            // Comparing before Set avoids rewriting an identical value, so an element that already
            // carries the right number is not modified again.
            if (null != mr1 && !mr1.IsReadOnly && mr1.AsString() != PTNO)
            {
                mr1.Set(PTNO);
            }
            // An empty DESC leaves ModelLabel untouched instead of blanking it.
            if (DESC != "" && null != ml && !ml.IsReadOnly && ml.AsString() != DESC)
            {
                ml.Set(DESC);
            }
        }

        /// <summary>
        /// Marks a fitting with no catalog match by writing "Unknown" to both ModelReference and
        /// ModelLabel, each only when the parameter exists, is writable and differs.
        /// </summary>
        public static void PushparamsUnKnown(Element elem, string SchIdx)
        {
            Parameter mr1 = elem.LookupParameter("ModelReference");
            Parameter ml = elem.LookupParameter("ModelLabel");
            Parameter cat = elem.LookupParameter("Category");
            Parameter cads = elem.LookupParameter("CADS_Index");

            if (null != mr1 && !mr1.IsReadOnly && mr1.AsString() != "Unknown")
            {
                mr1.Set("Unknown");
            }
            if (null != ml && !ml.IsReadOnly && ml.AsString() != "Unknown")
            {
                ml.Set("Unknown");
            }
        }

        /// <summary>
        /// Copies the spreadsheet row for one part number onto the element's parameters. The
        /// sheet's header row gives the column names, the fifth sheet row gives each column's data
        /// type and the sixth its unit. Precondition: elem is a FamilyInstance, as stuffitfitting
        /// ensures.
        /// </summary>
        public static void GetParamsFromXLSX(string fn, string PTNO, string wsName, Element elem)
        {
            // The whole file is read into memory and opened from a MemoryStream, so the package is
            // built from a copy of the file's bytes.
            byte[] bin = System.IO.File.ReadAllBytes(fn);

            MemoryStream stream = new MemoryStream(bin);
            ExcelWorksheet workSheet = null;
            using (ExcelPackage xlPackage = new ExcelPackage(stream))
            {
                // The worksheet is found by exact, case-sensitive name; the first match wins.
                foreach (ExcelWorksheet wsx in xlPackage.Workbook.Worksheets)
                {
                    if (wsx.Name == wsName)
                    {
                        workSheet = wsx;
                        break;
                    }
                }

                // Without the named sheet nothing is written, and the routine reports and returns.
                if (workSheet == null)
                {
                    ExtCmd.errorbox("Worksheet '" + wsName + "' not found in XLSX '", "AirFlow Error");
                    return;
                }

                // Converts the sheet to strings with row 1 as column names, so table row 0 is
                // sheet row 2.
                DataTable tbl = ToDataTable(workSheet, true);

                DataSet ds = new DataSet();
                // An unnamed table added to a DataSet receives the default name "Table1", which is
                // the name used in the lookups below.
                ds.Tables.Add(tbl);

                DataRow[] foundRows;
                // Single quotes in the part number are doubled for the DataTable filter syntax,
                // and a null PTNO is treated as empty.
                foundRows = ds.Tables["Table1"].Select("[ModelReference] = '" + (PTNO ?? "").Replace("'", "''") + "'");
                // The part number must match exactly one row: none or several rows are reported,
                // and nothing is written.
                if (foundRows.Count() == 0)
                {
                    ExtCmd.errorbox("ModelReference '" + PTNO + "' not found in XLSX '", "AirFlow Error");
                    return;
                }
                if (foundRows.Count() > 1)
                {
                    ExtCmd.errorbox("ModelReference '" + PTNO + "' found multiple times in XLSX '", "AirFlow Error");
                    return;
                }

                // Walks every column of the matched row; each non-empty cell is a candidate value
                // for the parameter with the same name.
                for (int i = 0; i < foundRows[0].Table.Columns.Count; i++)
                {
                    string COLNAME = foundRows[0].Table.Columns[i].ColumnName;

                    DataRow ROW = foundRows[0];
                    string VALUE = ROW[COLNAME].ToString();

                    // Empty cells are skipped, so a blank in the spreadsheet never clears an
                    // existing parameter value.
                    if (VALUE != "")
                    {
                        string VALUE1 = foundRows[0].ItemArray[i].ToString();

                        // Trailing spaces in the header are removed so the column name matches the
                        // parameter name exactly.
                        COLNAME = COLNAME.TrimEnd();
                        // Table row 4 is sheet row 6 (2 + 4) and holds the unit; table row 3 is
                        // sheet row 5 and holds the data type. These rows are read by position, so
                        // the sheet layout must keep them there.
                        string XLSXDATAUNIT = ds.Tables["Table1"].Rows[4][i].ToString();
                        XLSXDATAUNIT = XLSXDATAUNIT.Trim();
                        string XLSXDATATYPE = ds.Tables["Table1"].Rows[3][i].ToString();
                        XLSXDATATYPE = XLSXDATATYPE.Trim();

                        FamilyInstance inst = elem as FamilyInstance;
                        Parameter param = inst.LookupParameter(COLNAME);
                        // Columns with no matching parameter, or only a read-only one, are ignored
                        // silently.
                        if (param == null || param.IsReadOnly)
                        {
                            continue;
                        }

                        // Material columns are never written here.
                        if (XLSXDATATYPE == "Material")
                        {
                            continue;
                        }
                        else if (XLSXDATATYPE == "String")
                        {
                            // Strings are written only when they differ from the current value.
                            if (param.AsString() != VALUE1)
                            {
                                param.Set(VALUE1);
                            }
                        }
                        else if (XLSXDATATYPE == "Bool")
                        {
                            // The cell must read exactly "Yes" to set 1; any other non-empty text
                            // sets 0.
                            if (VALUE1 == "Yes")
                            {
                                if (param.AsString() != "Yes")
                                {
                                    param.Set(1);
                                }
                            }
                            else
                            {
                                if (param.AsString() != "No")
                                {
                                    param.Set(0);
                                }
                            }
                        }
                        else if (XLSXDATATYPE == "Number")
                        {
                            double number;
                            // The cell text must parse as a double, or the column is reported and
                            // skipped.
                            var convert = Double.TryParse(VALUE1, out number);
                            if (convert)
                            {
                                // With a unit, the value is written as display text such as "150
                                // mm" and parsed by SetValueString. The write is skipped when the
                                // current display string already equals either the bare number or
                                // the number with the unit.
                                if (XLSXDATAUNIT != "")
                                {
                                    if (param.AsValueString() == VALUE1)
                                    {
                                        continue;
                                    }
                                    if (param.AsValueString() != VALUE1 + " " + XLSXDATAUNIT)
                                    {
                                        param.SetValueString(VALUE1 + " " + XLSXDATAUNIT);
                                    }
                                }
                                else
                                {
                                    // Without a unit, the internal double's text is compared with
                                    // the cell text, and a difference is written back through
                                    // SetValueString as display text.
                                    double VALUE2 = param.AsDouble();
                                    if (VALUE2.ToString() != VALUE1)
                                    {
                                        param.SetValueString(VALUE1);
                                    }
                                }
                            }
                            else
                            {
                                // A non-numeric value in a Number column is reported, and the loop
                                // continues with the next column.
                                MessageBox.Show(COLNAME + " has a value of: '" + VALUE1 + "' and is not a number", "Error");
                            }
                        }
                        else
                        {
                            // Any data type other than Material, String, Bool or Number is
                            // reported, and that column is left unchanged.
                            MessageBox.Show("Unsupported DataType in XLS: " + COLNAME + " having value: '" + VALUE1 + "'", "Error");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds an all-string DataTable from a worksheet. With a header row, row 1 gives the
        /// column names and data starts at row 2; without one, columns are named "Column n" and
        /// every row is data. Header texts must be unique, since DataTable column names cannot
        /// repeat.
        /// </summary>
        public static DataTable ToDataTable(ExcelWorksheet ws, bool hasHeaderRow = true)
        {
            var tbl = new DataTable();
            // The column count comes from the first row, across the sheet's used range up to its
            // last column.
            foreach (var firstRowCell in ws.Cells[1, 1, 1, ws.Dimension.End.Column])
            {
                tbl.Columns.Add(hasHeaderRow ? firstRowCell.Text
                    : string.Format("Column {0}", firstRowCell.Start.Column));
            }
            // Skipping row 1 when it is a header keeps header text out of the data rows.
            var startRow = hasHeaderRow ? 2 : 1;
            for (int rowNum = startRow; rowNum <= ws.Dimension.End.Row; rowNum++)
            {
                DataRow row = tbl.NewRow();
                // Cells are read one by one; a missing cell becomes an empty string, and every
                // value is trimmed.
                for (int i = 1; i <= tbl.Columns.Count; i++)
                {
                    string VALUE = "";
                    if (ws.Cells[rowNum, i, rowNum, i].FirstOrDefault() != null)
                    {
                        VALUE = ws.Cells[rowNum, i, rowNum, i].First().Text;
                    }
                    // Table columns are zero-based while sheet columns start at 1, hence the i -
                    // 1.
                    row[i - 1] = VALUE.Trim();
                }
                tbl.Rows.Add(row);
            }
            return tbl;
        }

        /// <summary>
        /// Gatekeeper for each changed id: it drops ids that do not resolve to an element, elements
        /// that are not family instances and instances whose Symbol cannot be read. It then
        /// forwards only types whose Manufacturer text matches to GetParams.
        /// </summary>
        public static void stuffitfitting(ElementId id, Document doc)
        {
            Element elem = doc.GetElement(id);
            if (null == elem)
            {
                return;
            }

            UIApplication app = MyVars.singleton.UIAPP;

            // Ducts and other system elements are not FamilyInstance, so they end here and only
            // fittings and clips reach GetParams.
            FamilyInstance fi = (elem as FamilyInstance);
            if (null == fi)
            {
                return;
            }
            FamilySymbol type = null;
            // Reading the symbol can throw; any exception simply skips the element.
            try
            {
                type = fi.Symbol;
            }
            catch (Exception)
            {
                return;
            }

            // The Manufacturer parameter must exist, have a value and contain the expected text
            // after upper-casing.
            if (type.LookupParameter("Manufacturer") != null && type.LookupParameter("Manufacturer").HasValue && type.LookupParameter("Manufacturer").AsString().ToUpper().Contains("AIRFLOW"))
            {
                // The two extra arguments are passed as null.
                GetParams(elem, type, null, null, doc);
            }
        }
    }
}
