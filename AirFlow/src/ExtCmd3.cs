/*
 * Builds parts lists for the duct networks of MVHR units that the user picks in Revit. For each
 * part it places one counter family instance carrying quantities, so a schedule and a spreadsheet
 * export can read them. Execute checks the project and lets the user pick units through
 * SelectionFilter. It deletes earlier counters in one transaction, runs getequip for each unit in
 * its own transaction, then calls ExtCmd5.MakeXLS. getequip tallies keyed quantities, packs duct
 * lengths into catalog items from AirFlow.xml and places counters through placedummies2. The
 * static bit raises every placed counter and is reset by Execute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace AirFlow
{
    /// <summary>
    /// Manual regeneration and manual transactions mean every model change below must run inside a
    /// Transaction the code opens itself, and doc.Regenerate is called explicitly where later steps
    /// need updated parameters or geometry.
    /// </summary>
    [Regeneration(RegenerationOption.Manual)]
    [Transaction(TransactionMode.Manual)]
    public class ExtCmd3 : IExternalCommand
    {
        /// <summary>
        /// Restricts PickObjects in Execute to mechanical equipment family instances that carry the
        /// unit-driver parameter and a matching manufacturer text; AllowReference then accepts only
        /// whole-instance references, so faces or edges cannot be picked.
        /// </summary>
        public class SelectionFilter : ISelectionFilter
        {
            public bool AllowElement(Element elem)
            {
                // Compares the category id's integer value with the built-in enum value; elements
                // without a category are rejected by the null test before Category.Id is read, so
                // they never throw here.
                if (null != elem.Category && (int)BuiltInCategory.OST_MechanicalEquipment == elem.Category.Id.IntegerValue)
                {
                    if (elem is FamilyInstance)
                    {
                        FamilyInstance fi = elem as FamilyInstance;
                        FamilySymbol fs = fi.Symbol;

                        // Each parameter is looked up on the instance first and then on its type
                        // (FamilySymbol), so a value defined at either level counts.
                        Parameter p = fi.LookupParameter("Plot Main Unit Driver");

                        if (null == p)
                        {
                            p = fs.LookupParameter("Plot Main Unit Driver");
                        }
                        Parameter param = fi.LookupParameter("Manufacturer");

                        if (null == param)
                        {
                            param = fs.LookupParameter("Manufacturer");
                        }

                        // Only the presence of the driver parameter is tested, not its value; the
                        // manufacturer text is upper-cased before the substring test so any letter
                        // case matches, and a null string is rejected before ToUpper is reached.
                        if (null != p && null != param && param.AsString() != null && param.AsString().ToUpper().Contains("AIRFLOW"))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            public bool AllowReference(Autodesk.Revit.DB.Reference refer, XYZ pos)
            {
                bool rtn;
                // Accepts only references of instance type; every other ElementReferenceType
                // returns false.
                if (refer.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_INSTANCE)
                    rtn = true;
                else
                    rtn = false;

                return rtn;
            }
        }

        /// <summary>
        /// Running height offset shared by every placement helper in this class; each placement
        /// adds 0.01 before using it, and Execute resets it to 0.01 so heights restart at the same
        /// base on each run.
        /// </summary>
        private static double bit = 0.01;
        /// <summary>
        /// Stored by Execute and read by the Cached properties below; until Execute has run once it
        /// is null and those properties throw NullReferenceException.
        /// </summary>
        private static ExternalCommandData _cachedCmdData;

        /// <summary>
        /// Builds a collector matching ducts, wires when include_wires is true, and family
        /// instances in the listed categories, by OR-ing two class filters with an AND of category
        /// and FamilyInstance class.
        /// </summary>
        private static FilteredElementCollector GetConnectorElements(Document doc, bool include_wires)
        {
            // Holds a single category, but the array-to-list loop means more categories are OR-ed
            // in simply by adding entries to this array.
            BuiltInCategory[] cats = { BuiltInCategory.OST_MechanicalEquipment };

            IList<ElementFilter> elemCatFilterList = new List<ElementFilter>(cats.Count());

            foreach (BuiltInCategory bic in cats)
            {
                elemCatFilterList.Add(new ElementCategoryFilter(bic));
            }
            LogicalOrFilter filter = new LogicalOrFilter(elemCatFilterList);
            // The AND keeps only FamilyInstance elements of the listed categories, so family types
            // in those categories are excluded.
            LogicalAndFilter familyInstanceFilter = new LogicalAndFilter(filter, new ElementClassFilter(typeof(FamilyInstance)));
            IList<ElementFilter> ls = new List<ElementFilter>(6);
            ls.Add(new ElementClassFilter(typeof(Duct)));
            if (include_wires) ls.Add(new ElementClassFilter(typeof(Wire)));
            ls.Add(familyInstanceFilter);
            LogicalOrFilter filter2 = new LogicalOrFilter(ls);
            FilteredElementCollector incoming = new FilteredElementCollector(doc);
            // WherePasses narrows the collector in place; the collector is returned unexecuted, so
            // elements are read only when the caller enumerates it.
            incoming.WherePasses(filter2);

            return incoming;
        }

        /// <summary>
        /// Return active UIApplication;
        /// this is a syntactic shortcut to avoid having
        /// to expand the property everywhere.
        /// </summary>
        public static UIApplication CachedUiApp
        {
            // Throws NullReferenceException if read before Execute has stored the command data.
            get { return _cachedCmdData.Application; }
        }
        /// <summary>
        /// Return active Application.
        /// </summary>
        public static Autodesk.Revit.ApplicationServices.Application
          CachedApp
        {
            // Goes through CachedUiApp, so it carries the same requirement that Execute has
            // already run.
            get { return CachedUiApp.Application; }
        }

        /// <summary>
        /// Return active Document.
        /// </summary>
        public static Document CachedDoc
        {
            // Reads the document of whichever UI document is active at call time, not necessarily
            // the one Execute started with; with no active UI document the property throws.
            get { return CachedUiApp.ActiveUIDocument.Document; }
        }

        /// <summary>
        /// Returns Failed when a project check fails, when the pick is cancelled or empty, on a
        /// null reference in the pick, or when the export returns false; any exception is caught at
        /// the end and its text goes to msg for Revit to show.
        /// </summary>
        public Result Execute(ExternalCommandData cmdData, ref string msg, ElementSet elemSet)
        {
            // Resets the shared height offset so counters placed in this run start from the same
            // base heights regardless of how many placements earlier runs made.
            bit = 0.01;
            _cachedCmdData = cmdData;
            UIApplication app = cmdData.Application;
            UIDocument uidoc = app.ActiveUIDocument;
            Document doc = uidoc.Document;
            try
            {
                BindingMap bindingMap = doc.ParameterBindings;
                // The command stops when Command7.GetBinding returns null for the AirflowSpec
                // binding, which the message treats as a project without the command's defaults.
                if (null == Command7.GetBinding(bindingMap, "AirflowSpec"))
                {
                    ExtApp.ErrorMsg("Current Project does not contain AirFlow defaults.\r\nPlease run Transfer Project Standards.");
                    return Result.Failed;
                }
                if (doc == null)
                {
                    ExtCmd.errorbox("There's no active document in Revit.", "AirFlow Error");

                    return Result.Failed;
                }
                // Family documents are rejected before any selection or model change takes place.
                if (doc.IsFamilyDocument)
                {
                    ExtCmd.errorbox("This command can only be used in a project, not in a family file.", "AirFlow Error");
                    return Result.Failed;
                }

                // Stays null when the user cancels the pick, because PickObjects then throws and
                // the empty catch swallows the exception; the null check further down turns that
                // into a Failed result.
                IList<Reference> pickedRefs = null;
                try
                {
                    // Revit calls the filter's AllowElement and AllowReference for each candidate,
                    // so only units passing both can be selected.
                    pickedRefs = CachedUiApp.ActiveUIDocument.Selection.PickObjects(ObjectType.Element, new SelectionFilter(), "Select MVHRs to Export");
                }
                catch { }


                // The schedule view must exist before anything is changed; it is looked up by
                // exact, case-sensitive name among non-template views.
                View myView = GetNamedView(doc, "AirFlow Schedule");
                if (null == myView)
                {
                    ExtCmd.errorbox("The schedule 'AirFlow Parts' does not exist in this project.", "AirFlow Error");
                    return Result.Failed;
                }
                // The view check runs before this pick check, so a missing schedule is reported
                // even when the pick was cancelled.
                if (pickedRefs == null)
                {
                    ExtCmd.errorbox("No Valid MVHRs selected.", "AirFlow Error");
                    return Result.Failed;
                }
                IList<ElementId> ids = new List<ElementId>();

                using Transaction transterminals = new Transaction(doc,"Cleanup before create Schedule");

                // This first transaction removes every counter left by earlier runs, for all units
                // at once, so re-running the command never doubles counts; it commits before any
                // new counter is placed.
                transterminals.Start();
                // ExtApp.CheckDependants runs inside the open transaction, so any model change it
                // makes is committed together with the deletions.
                ExtApp.CheckDependants(doc);
                ids = deleteCounters(doc);
                // doc.Delete is called only when at least one counter was found.
                if(ids.Count>0)
                {
                    doc.Delete(ids);
                }

                // Regenerating before commit brings the model up to date after the deletions,
                // before getequip starts collecting elements.
                doc.Regenerate();
                transterminals.Commit();
                transterminals.Dispose();


              
                // Each picked unit gets its own transaction, so one unit's counters are committed
                // before the next unit is processed; an exception inside getequip rolls back only
                // the current unit's transaction and leaves earlier units' counters in place.
                foreach (Autodesk.Revit.DB.Reference reference in pickedRefs)
                {
                    if (null != reference)
                    {
                        ElementId eid = reference.ElementId;
                        Element elem = doc.GetElement(eid);
                        using Transaction t = new Transaction(doc,"Select MVHRs to Export");
                        t.Start();
                        using SubTransaction sub = new SubTransaction(doc);
                        sub.Start();
                        // getequip returns false for a unit without a Mark, without a point
                        // location, without collected parts, or when the catalog file is missing;
                        // the loop continues with the next unit either way.
                        bool success = getequip(eid, doc, app);
                        doc.Regenerate();
                        sub.Commit();
                        sub.Dispose();
                        t.Commit();
                        t.Dispose();
                    }
                    else
                    {
                        // A null reference ends the whole command with Failed, keeping the
                        // counters of units already processed.
                        return Result.Failed;
                    }
                }

              
                // The export runs only when at least one unit was picked; ExtCmd5.MakeXLS
                // returning false turns the command result into Failed even though counters were
                // committed.
                if (pickedRefs.Count > 0)
                {
                    UIDocument uid = app.ActiveUIDocument;

                    if (false == ExtCmd5.MakeXLS(app, doc, uid))
                    {
                        return Result.Failed;
                    }
                }
                return Result.Succeeded;
            }
            catch (Exception Ex)
            {
                // Ex.ToString includes the exception type and stack trace, so the message returned
                // with Failed carries the full exception text.
                msg = Ex.ToString();
                return Result.Failed;
            }
        }

        /// <summary>
        /// Returns the first view, in collector order, whose Name equals vname exactly and which is
        /// not a template; returns null when no view matches.
        /// </summary>
        public static View GetNamedView(Document doc, string vname)
        {
            FilteredElementCollector docViews = new FilteredElementCollector(doc).OfClass(typeof(View));
            foreach (View v in docViews)
            {
                Debug.Assert(null != v, "never expected a null view to be returned from filtered element collector");
                // Templates are skipped so a view template that happens to share the name cannot
                // be returned.
                if (!v.IsTemplate && v.Name == vname)
                {
                    return v;
                }
            }
            return null;
        }

        /// <summary>
        /// get list of all the clips in a given connector(by element ID)
        /// </summary>
        public static List<ElementId> Getclips(ElementId elemId, Document doc)
        {
            // Matches by UniqueId text: a duct fitting or duct accessory belongs to the element
            // when its ParentElementIdFlue string equals that element's UniqueId. Fittings are
            // scanned first, then accessories, so fittings come first in the result; no match
            // gives an empty list.
            List<ElementId> ids = new List<ElementId>();
            Element oneelem = doc.GetElement(elemId);
            string eleUniqueId = oneelem.UniqueId;
            
            IList<ElementId> dids = new List<ElementId>();
            FilteredElementCollector col1 = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctFitting).OfClass(typeof(FamilyInstance));
            // These queries keep only instances that have the ParentElementIdFlue parameter at
            // all; its value is compared later. Both run lazily, when ToList is called.
            IEnumerable<Element> hang = col1.Where(e => !(null == e.LookupParameter("ParentElementIdFlue")));

            FilteredElementCollector col2 = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctAccessory).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> fit = col2.Where(e => !(null == e.LookupParameter("ParentElementIdFlue")));

            int i = 0;

            List<Element> list1= hang.ToList();
           
            foreach (Element elem in list1)
            {
                // Fittings that are no longer valid objects are skipped before their parameter is
                // read.
                if (elem.IsValidObject)
                {
                    Parameter p = elem.LookupParameter("ParentElementIdFlue");
                    // AsString can be null for an unset parameter; null never equals a UniqueId
                    // string, so such elements are left out.
                    if (p.AsString() == eleUniqueId)
                    {
                        ids.Add(elem.Id);
                    }
                }
                i++;
            }
            List<Element> list2 = fit.ToList();

            foreach (Element elem in list2)
            {
                Parameter p = elem.LookupParameter("ParentElementIdFlue");
                if (p.AsString() == eleUniqueId)
                {
                    ids.Add(elem.Id);
                }
            }
            return ids;
        }

        public static List<ElementId> GetElec(Document doc,string MVHRRef)
        {
            // Collects electrical fixture instances tied to a unit by text: the fixture's
            // ControlId must equal MVHRRef exactly, and getequip passes the unit's Mark. Fixtures
            // without a ControlId parameter are dropped by the LINQ filter, invalid ones are
            // skipped, and no match gives an empty list.
            List<ElementId> ids = new List<ElementId>();
            FilteredElementCollector col = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_ElectricalFixtures).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> sorted = col.Where(e => !(null == e.LookupParameter("ControlId")));
            int i = 0;

            List<Element> list1 = sorted.ToList();
            foreach (Element elem in list1)
            {
                if (elem.IsValidObject)
                {
                    Parameter p = elem.LookupParameter("ControlId");
                    if (p.AsString() == MVHRRef)
                    {
                        ids.Add(elem.Id);
                    }
                }
                i++;

            }
            return ids;
        }

        public static bool getequip(ElementId id, Document doc, UIApplication uiapp)
        {
            // counter grows once per processed key and once per placement, and placedummies2
            // multiplies its height offsets by it, so each counter of this unit sits higher than
            // the one before it.
            int counter = 1;
            Element MVHR = doc.GetElement(id);
            // The Mark is required because counters are tagged with it and electrical fixtures are
            // matched to the unit by it; an empty Mark shows a message and returns false before
            // anything is placed.
            string MVHRMark = MVHR.LookupParameter("Mark").AsString();
            if (MVHRMark == "")
            {
                System.Windows.Forms.MessageBox.Show("The MVHR selected does not have a 'Mark'.", "Pridara Error");
                return false;

            }
            // Units without a point location cannot anchor counters, so the method returns false
            // without a message.
            if (null == MVHR.Location as LocationPoint)
            {
                return false;
            }
            LocationPoint Mvhrip = MVHR.Location as LocationPoint;

            // ip is the base point for every counter placed for this unit; placedummies2 keeps its
            // X and Y and only raises Z.
            XYZ ip = Mvhrip.Point;
            List<MEPSystem> systems = null;
            bool detailed=true;

            // Parallel tally arrays: allNames[k] holds a key Prefix**name**SIZE**size and
            // allValues[k] its summed quantity. New keys go into the first null slot, so slots 0
            // to n-1 fill contiguously and Array.IndexOf(allNames, null) doubles as the key count;
            // capacity is 500 distinct keys.
            var allNames = new string[500];
            var allValues = new double[500];

            // SelectionFilter lets only family instances be picked, so this cast yields an
            // instance for units chosen through Execute.
            FamilyInstance EquipInstance = MVHR as FamilyInstance;
            MEPModel mEPModel = EquipInstance.MEPModel;
            ConnectorSet connectors = null;

            // Any exception while reading connectors or systems, such as a null MEPModel or
            // ConnectorManager, is swallowed and leaves systems null, which leads to the
            // no-systems error at the end.
            try
            {
                connectors = mEPModel.ConnectorManager.Connectors;

                // ExtractSystemFromConnectorsAll returns every duct or piping system seen on the
                // connectors, repeating a system shared by several connectors; the repeats do no
                // harm because network elements are de-duplicated below.
                systems = ExtractSystemFromConnectorsAll(connectors);
            }
            catch (Exception)
            {
                
               
            }

            if (null != systems)
            {
                // distinctair lists each network element once, even when it is reached through
                // several systems or repeated entries, so no length or count is added twice.
                List<ElementId> distinctair = new List<ElementId>();
                foreach (MEPSystem msys in systems)
                {
                    MechanicalSystem ductsystem = msys as MechanicalSystem;
                    // Piping systems returned by the extractor are skipped here; only mechanical
                    // (duct) systems contribute elements.
                    if (null == ductsystem)
                    {
                        continue;
                    }
                    // DuctNetwork is a non-generic ElementSet, hence the object loop and the cast
                    // to Element.
                    ElementSet collOfDuct = ductsystem.DuctNetwork;
                    foreach (object obj in collOfDuct)
                    {
                        // Insulation objects in the network are dropped by comparing ToString with
                        // the full type name, which is what object.ToString returns for these API
                        // classes; insulation is counted through its host duct instead.
                        if (!(null == obj) && obj.ToString() != "Autodesk.Revit.DB.Mechanical.DuctInsulation")
                        {
                            Element duct = obj as Element;
                            if (!(distinctair.Contains(duct.Id)))
                            {
                                distinctair.Add(duct.Id);
                            }
                        }
                    }
                }

                List<ElementId> idselec = new List<ElementId>();
                // Electrical fixtures are found by the unit's Mark text, not through the duct
                // network, so they are counted even when not connected to any duct.
                idselec = GetElec(doc, MVHRMark);
                
                foreach (ElementId eid in idselec)
                {
                     Element elem = doc.GetElement(eid);
                    FamilyInstance elec = elem as FamilyInstance;
                    // The collector in GetElec keeps only FamilyInstance elements, so the cast and
                    // Symbol read work for every id returned.
                    FamilySymbol esym = elec.Symbol;
                    double num = 1.0;
                    string nm1 = "";
                    string nm2 = "";
                    // The part reference comes from the instance and falls back to the type; a
                    // missing, unset or empty value becomes Unknown so the key is still well
                    // formed.
                    Parameter p = elem.LookupParameter("ModelReference");
                    if (null == p)
                    {
                        p = elec.LookupParameter("ModelReference");
                    }
                    if (null == p)
                    {
                        p = esym.LookupParameter("ModelReference");
                    }
                    if (null != p && p.HasValue && p.AsString() != "")
                    {
                        nm1 = p.AsString();
                    }
                    else
                    {
                        nm1 = "Unknown";
                    }

                    Parameter p2 = elem.LookupParameter("ModelLabel");
                    if (null == p2)
                    {
                        p2 = elec.LookupParameter("ModelLabel");
                    }
                    if (null == p2)
                    {
                        p2 = esym.LookupParameter("ModelLabel");
                    }
                    if (null != p2 && p2.HasValue && p2.AsString() != "")
                    {
                        nm2 = p2.AsString();
                    }
                    else
                    {
                        nm2 = "Unknown";
                    }
                    // Each fixture adds 1, so the final value counts fixtures with the same
                    // reference and label. Example: three fixtures with reference R and label L
                    // all map to Elecs**R**SIZE**L, whose value ends at 3.
                    string cur = "Elecs" + "**" + nm1;
                    cur = cur + "**" + "SIZE" + "**" + nm2;
                    // Rewrites two size spellings into one order, 51/115 to 115/51 and 60x204 to
                    // 204x60, so the same part written either way shares one key and, for duct
                    // keys, one catalog size.
                    cur = cur.Replace("51/115", "115/51");
                    cur = cur.Replace("60x204", "204x60");
                    // k finds an existing key; l is the first empty slot and therefore the number
                    // of keys so far. A new key is stored at l with num, an existing key has num
                    // added.
                    int k = Array.IndexOf(allNames, cur);
                    int l = Array.IndexOf(allNames, null);
                    if (k == -1)
                    {
                        allNames[l] = cur;
                        allValues[l] = num;
                    }
                    else
                    {
                        allValues[k] = allValues[k] + num;
                    }
                }

                // Each distinct network element contributes its clips first, then its own key, and
                // where insulation applies an insulation key and a tape key.
                foreach (ElementId id1 in distinctair)
                {
                    Element part2 = doc.GetElement(id1);
                    // Elements with either of these two cap names are left out of the tally
                    // entirely, including any clips tagged to them.
                    if (part2.Name== "CADS_AIRFLOWdev_DistributionBoxCapOval" || part2.Name == "CADS_AIRFLOWdev_DistributionBoxCapRound")
                    {
                        continue;
                    }                       
                    // Clips are found through ParentElementIdFlue, which refers to the network
                    // element's UniqueId; each clip adds 1 to its Clips key.
                    List<ElementId> ids = Getclips(id1, doc);
                    if (ids.Count > 0)
                    {
                        foreach (ElementId clipId in ids)
                        {
                            string clipRef = "";
                            string clipLabel = "";
                            Element elem1 = doc.GetElement(clipId);
                            double num = 1.0;
                            // Clip reference and label are read from the clip instance only,
                            // without a type fallback; missing or empty values become Unknown.
                            Parameter p = elem1.LookupParameter("ModelReference");
                            if (null != p && p.HasValue && p.AsString() != "")
                            {
                                clipRef = p.AsString();
                            }
                            else
                            {
                                clipRef = "Unknown";
                            }

                            Parameter p2 = elem1.LookupParameter("ModelLabel");

                            if (null != p2 && p2.HasValue && p2.AsString() != "")
                            {
                                clipLabel = p2.AsString();
                            }
                            else
                            {
                                clipLabel = "Unknown";
                            }
                            // Example: a clip with reference R and label L adds 1 to
                            // Clips**R**SIZE**L, and two such clips on different ducts give a
                            // value of 2.
                            string clipKey = "Clips" + "**" + clipRef;
                            clipKey = clipKey + "**" + "SIZE" + "**" + clipLabel;
                            clipKey = clipKey.Replace("51/115", "115/51");
                            clipKey = clipKey.Replace("60x204", "204x60");
                            int k = Array.IndexOf(allNames, clipKey);
                            int l = Array.IndexOf(allNames, null);
                            if (k == -1)
                            {
                                allNames[l] = clipKey;
                                allValues[l] = num;
                            }
                            else
                            {
                                allValues[k] = allValues[k] + num;
                            }


                        }
                    }

                    Element part=doc.GetElement(id1);
                    string nm1 = "";
                    string nm2 = "";
                    string nms = "Undefined";
                    string cat = "";
                    // cur starts as the element's Name and is rebuilt into a key below; cur1 and
                    // cur2 hold only their bare prefixes until insulation is found, and the checks
                    // after the tally use that to decide whether to add insulation and tape.
                    string cur = part.Name;
                    string cur1 = "Duct_Insulation" + "**";
                    string cur2 = "Duct_InsulationTape" + "**";
                    double amt = 0;
                    if (null != part)
                    {
                        // Three cases follow: ducts and flex ducts are counted by length in
                        // metres, family instances by count, except two named bend families
                        // counted by section length.
                        if (part is Duct)
                        {
                            // RBS_CALCULATED_SIZE gives the size text, which
                            // ElementUpdater2.SORTSIZE then rewrites into the form used in keys
                            // and catalog sizes.
                            nms = part.get_Parameter(BuiltInParameter.RBS_CALCULATED_SIZE).AsString();
                            nms = AirFlow.ElementUpdater2.SORTSIZE(nms);
                            // Length is in Revit internal feet; ×12 gives inches, ×25.4
                            // millimetres and /1000 metres. Example: 10 ft gives 120 in, 3048 mm,
                            // 3.048 m.
                            amt = part.LookupParameter("Length").AsDouble() * 12 * 25.4 / 1000;
                            // Insulation whose name equals the wrap name tested below adds an
                            // insulation key and a tape key carrying the same length; any other
                            // insulation only prefixes the duct key with Insulated, so insulated
                            // and plain runs of one type are tallied apart.
                            DuctInsulation ductInslation = GetDuctInslationFromDuct(part as Duct);
                            if(null!=ductInslation)
                            {
                                if (ductInslation.Name == "Airflow Insulation Wrap")
                                {
                                    // cur1 becomes Duct_Insulation**Duct_Insulation**SIZE**size;
                                    // once the 17-character prefix is cut later, the catalog name
                                    // is Duct_Insulation and the size is the duct size. cur2 uses
                                    // a fixed size of 50mm, so the tape key's value is the same
                                    // length in metres.
                                    cur1 = cur1 + "Duct_Insulation" + "**" + "SIZE" + "**" + nms;
                                    cur1 = cur1.Replace("51/115", "115/51");
                                    cur1 = cur1.Replace("60x204", "204x60");
                                    cur2 = cur2 + "Duct_Insulation_Tape" + "**" + "SIZE" + "**" + "50mm";
                                    cur2 = cur2.Replace("51/115", "115/51");
                                    cur2 = cur2.Replace("60x204", "204x60");
                                }
                                else
                                {
                                    cur = "Insulated " + cur;
                                }

                            }
                            // Example: a duct named T of size 115/51 gives Duct**T**SIZE**115/51;
                            // with non-wrap insulation it gives Duct**Insulated T**SIZE**115/51.
                            cur = "Duct" + "**" + cur;
                            cur = cur + "**" + "SIZE" + "**" + nms;
                            cur = cur.Replace("51/115", "115/51");
                            cur = cur.Replace("60x204", "204x60");
                               
                        }
                        else if (part is FlexDuct)
                        {
                            nms = part.get_Parameter(BuiltInParameter.RBS_CALCULATED_SIZE).AsString();
                            nms = AirFlow.ElementUpdater2.SORTSIZE(nms);
                            amt = part.LookupParameter("Length").AsDouble() * 12 * 25.4 / 1000;
                            // This named flexible bend counts as one piece per element, keyed as a
                            // Family entry from its reference and label, so its computed length is
                            // replaced by 1.
                            if (part.Name == "CADS_AIRFLOWdev_Airflat_FlexibleHorizontalBend")
                            {
                                amt = 1.0;
                                Parameter p = part.LookupParameter("ModelReference");

                                if (null != p && p.HasValue && p.AsString() != "")
                                {
                                    nm1 = p.AsString();
                                }
                                else
                                {
                                    nm1 = "Unknown";
                                }

                                Parameter p2 = part.LookupParameter("ModelLabel");

                                if (null != p2 && p2.HasValue && p2.AsString() != "")
                                {
                                    nm2 = p2.AsString();
                                }
                                else
                                {
                                    nm2 = "Unknown";
                                }
                                cur = "Family" + "**" + nm1;
                                cur = cur + "**" + "SIZE" + "**" + nm2;
                                cur = cur.Replace("51/115", "115/51");
                                cur = cur.Replace("60x204", "204x60");

                            }
                            else
                            {
                                // Other flex ducts follow the same insulation and key rules as
                                // straight ducts, with their length converted to metres the same
                                // way.
                                DuctInsulation ductInslation = GetDuctInslationFromFlexDuct(part as FlexDuct);
                                if (null != ductInslation)
                                {
                                    if (ductInslation.Name == "Airflow Insulation Wrap")
                                    {
                                        cur1 = cur1 + "Duct_Insulation" + "**" + "SIZE" + "**" + nms;
                                        cur1 = cur1.Replace("51/115", "115/51");
                                        cur1 = cur1.Replace("60x204", "204x60");
                                        cur2 = cur2 + "Duct_Insulation_Tape" + "**" + "SIZE" + "**" + "50mm";
                                        cur2 = cur2.Replace("51/115", "115/51");
                                        cur2 = cur2.Replace("60x204", "204x60");
                                    }
                                    else
                                    {
                                        cur = "Insulated " + cur;
                                    }
                                }
                                cur = "Duct" + "**" + cur;
                                cur = cur + "**" + "SIZE" + "**" + nms;
                                cur = cur.Replace("51/115", "115/51");
                                cur = cur.Replace("60x204", "204x60");
                            }

                        }
                        else if (part is FamilyInstance)
                        {
                            FamilyInstance duct = part as FamilyInstance;
                            FamilySymbol type = null;
                            // An exception reading Symbol is swallowed and leaves type null.
                            try
                            {
                                type = duct.Symbol;
                            }
                            catch (Exception)
                            {
                                
                               
                            }
                            // The two named semi-rigid bends are counted by SectionLength in
                            // metres and tallied under the straight semi-rigid duct key with a
                            // fixed size, so bends and straights of one kind share one catalog
                            // lookup; they add insulation and tape keys only for the wrap
                            // insulation.
                            if (cur == "CADS_AIRFLOWdev_AirflexPro_Oval_SemiRigidBend")
                            {
                                // SectionLength is in internal feet like Length and is converted
                                // to metres the same way.
                                amt = part.LookupParameter("SectionLength").AsDouble() * 12 * 25.4 / 1000;
                                cur = "Duct" + "**" + "CADS_AIRFLOWdev_AirflexPro_Oval_SemiRigid" + "**" + "SIZE" + "**" + "115/51";
                                DuctInsulation ductInslation = GetDuctInslationFromFamilyInstance(part as FamilyInstance);
                                if (null != ductInslation)
                                {
                                    if (ductInslation.Name == "Airflow Insulation Wrap")
                                    {
                                        cur1 = cur1 + "Duct_Insulation" + "**" + "SIZE" + "**" + "115/51";
                                        cur1 = cur1.Replace("51/115", "115/51");
                                        cur1 = cur1.Replace("60x204", "204x60");
                                        cur2 = cur2 + "Duct_Insulation_Tape" + "**" + "SIZE" + "**" + "50mm";
                                        cur2 = cur2.Replace("51/115", "115/51");
                                        cur2 = cur2.Replace("60x204", "204x60");
                                    }
                                }
                            }
                            else if (cur == "CADS_AIRFLOWdev_AirflexPro_Round_SemiRigidBend")
                            {
                                amt = part.LookupParameter("SectionLength").AsDouble() * 12 * 25.4 / 1000;
                                cur = "Duct" + "**" + "CADS_AIRFLOWdev_AirflexPro_Round_SemiRigid" + "**" + "SIZE" + "**" + "75D";
                                DuctInsulation ductInslation = GetDuctInslationFromFamilyInstance(part as FamilyInstance);
                                if (null != ductInslation)
                                {
                                    if (ductInslation.Name == "Airflow Insulation Wrap")
                                    {
                                        cur1 = cur1 + "Duct_Insulation" + "**" + "SIZE" + "**" + "75D";
                                        cur1 = cur1.Replace("51/115", "115/51");
                                        cur1 = cur1.Replace("60x204", "204x60");
                                        cur2 = cur2 + "Duct_Insulation_Tape" + "**" + "SIZE" + "**" + "50mm";
                                        cur2 = cur2.Replace("51/115", "115/51");
                                        cur2 = cur2.Replace("60x204", "204x60");
                                    }
                                }
                            }
                            else
                            {
                                // Any other family instance counts as one piece, keyed by its
                                // reference and label, read from the instance first and then the
                                // type, with Unknown for missing text.
                                amt = 1.0;
                                Parameter p = part.LookupParameter("ModelReference");
                                if (null == p)
                                {
                                    p = type.LookupParameter("ModelReference");
                                }
                                if (null != p && p.HasValue && p.AsString() != "")
                                {
                                    nm1 = p.AsString();
                                }
                                else
                                {
                                    nm1 = "Unknown";
                                }

                                Parameter p2 = part.LookupParameter("ModelLabel");
                                if (null == p2)
                                {
                                    p2 = type.LookupParameter("ModelLabel");
                                }
                                if (null != p2 && p2.HasValue && p2.AsString() != "")
                                {
                                    nm2 = p2.AsString();
                                }
                                else
                                {
                                    nm2 = "Unknown";
                                }
                                cur = "Family" + "**" + nm1;
                                cur = cur + "**" + "SIZE" + "**" + nm2;
                            }
                            // The size swaps apply to Family keys as well, so a label written in
                            // either order tallies under one key.
                            cur = cur.Replace("51/115", "115/51");
                            cur = cur.Replace("60x204", "204x60");
                        }

                        // The main key always receives amt; the insulation and tape keys receive
                        // the same amt only when they grew past their bare prefix, which happens
                        // only for the wrap insulation.
                        int k = Array.IndexOf(allNames, cur);
                        int l = Array.IndexOf(allNames, null);
                        if (k == -1)
                        {
                            allNames[l] = cur;
                            allValues[l] = amt;
                        }
                        else
                        {
                            allValues[k] = allValues[k] + amt;
                        }
                        // Comparing with the bare prefix tells whether an insulation key was built
                        // for this element.
                        if (cur1 != "Duct_Insulation" + "**")
                        {
                            int c = Array.IndexOf(allNames, cur1);
                            int cl = Array.IndexOf(allNames, null);
                            if (c == -1)
                            {
                                allNames[cl] = cur1;
                                allValues[cl] = amt;
                            }
                            else
                            {
                                allValues[c] = allValues[c] + amt;
                            }
                        }
                        if (cur2 != "Duct_InsulationTape" + "**")
                        {
                            int c = Array.IndexOf(allNames, cur2);
                            int cl = Array.IndexOf(allNames, null);
                            if (c == -1)
                            {
                                allNames[cl] = cur2;
                                allValues[cl] = amt;
                            }
                            else
                            {
                                allValues[c] = allValues[c] + amt;
                            }
                        }


                    }
                }



            }
            // Placement runs only when at least one key was collected; with no keys, including
            // when no duct system was found, the error at the end is shown and false is returned.
            if (Array.IndexOf(allNames, null) != 0)
            {
                XmlDocument xmlDoc = new XmlDocument();
                // A null XmlResolver stops external resources referenced by the file, such as a
                // DTD, from being fetched while it loads.
                xmlDoc.XmlResolver = null;
                string xmlFile = "";
                // The catalog file is expected beside the running assembly; a leading file:\
                // prefix is stripped in case the location comes back in URI form.
                string path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                xmlFile = System.IO.Path.Combine(path, "AirFlow.xml");
                xmlFile = xmlFile.Replace(@"file:\", "");
                if (File.Exists(xmlFile))
                {
                    xmlDoc.Load(xmlFile);
                }
                else
                {
                    // Without the catalog nothing can be placed, so the method stops after the
                    // tally but before any counter exists for this unit.
                    System.Windows.Forms.MessageBox.Show((xmlFile + " not found - Aborting."));
                    return false;
                }

                // lnt is the number of keys, since keys occupy slots 0 to lnt-1 without gaps.
                int lnt = Array.IndexOf(allNames, null);

                // Keys are processed in first-seen order, each by the branch matching its prefix;
                // keys matching no prefix are skipped.
                for (int k = 0; k < lnt; k++)
                {
                    String fittingname = allNames[k];
                    double reqqty = allValues[k];
                    // Rounding to three decimals removes floating error accumulated while summing
                    // lengths, so packing below does not leave tiny remainders.
                    reqqty = Math.Round(reqqty, 3);

                    // Prefix order is safe: Duct_Insulation keys do not start with Duct** because
                    // the fifth character is an underscore, so each key reaches only its own
                    // branch.
                    if (fittingname.StartsWith("Duct**"))
                    {

                        counter++;
                        // Cuts the 6-character Duct** prefix; replacing **SIZE** with | and
                        // splitting yields type and size. Example: Duct**T**SIZE**115/51 becomes
                        // T**SIZE**115/51, then T|115/51.
                        fittingname = fittingname.Substring(6, fittingname.Length - 6);
                        String[] txtt1 = (fittingname.Replace("**SIZE**", "|").Split('|'));
                        String typtxt = txtt1[0];
                        String sztxt = txtt1[1];
                        // The size swaps are repeated on the size alone so the Size searched in
                        // the catalog uses the normalised spelling.
                        sztxt = sztxt.Replace("60x204", "204x60");
                        sztxt = sztxt.Replace("51/115", "115/51");


                        // The catalog is found by its name attribute; a missing catalog shows an
                        // error and skips only this key, and the other keys still get counters.
                        XmlNode xmlElem = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name=\"" + typtxt + "\"]");
                        if (xmlElem == null)
                        {
                            ExtCmd.errorbox("'" + typtxt + "'" + " Not found in XML file. Component will be ignored.", "AirFlow Error");
                            continue;
                        }
                        // margin scales the required length, parsed with the current culture.
                        // Example: 5.0 m with margin 1.1 becomes 5.5 m; totqty keeps this scaled
                        // total and is stored on each counter as Actual Quantity.
                        string rm = xmlElem.Attributes["margin"].Value;
                        reqqty = reqqty * Convert.ToDouble(rm);
                        double totqty=reqqty;

                        // Selects all items of that catalog whose Size matches, in document order;
                        // packing below starts from the last one and moves backward.
                        XmlNodeList itms = xmlDoc.DocumentElement.SelectNodes("//catalogs/catalog[@name=\"" + typtxt + "\"]" + "/item[@Size='" + sztxt + "']");
                       
                        if (itms != null && itms.Count > 0)
                        {
                            int noItems = itms.Count;
                            int cntm = 0;
                            string nm1 = "";
                            string nm2 = "";
                            string nm3 = "";
                            string nm4 = "";
                            String categorystr = "n/a";
                            int cnthowmany = 0;




                            // Packs the required length into item lengths. Whole pieces of the
                            // current item are taken by floor division; a remainder at or above
                            // the midpoint to the previous item adds one more piece and ends
                            // packing, otherwise those pieces are placed and the remainder retried
                            // with the previous item. With one item left any remainder adds a
                            // piece; a remainder shorter than the current item gets one piece of
                            // the first item long enough.
                            while (reqqty > 0.0)
                            {
                                // noItems moves backward through itms, so each pass uses the item
                                // just before the one used last.
                                XmlNode itm = itms[noItems - 1];
                                // The Length attribute loses its final character and the rest is
                                // parsed as a number, which is compared directly with the tallied
                                // quantity.
                                string size = itm.Attributes["Length"].Value;
                                size = size.Substring(0, size.Length - 1);
                                double chsz = Convert.ToDouble(size);
                                if (reqqty >= chsz)
                                {
                                    cntm++;
                                    // Part number, description and the optional category and union
                                    // part come from the item whose pieces are counted;
                                    // categorystr keeps its previous value when an item has no
                                    // CATEGORY.
                                    nm1 = itm.Attributes["PTNO"].Value;
                                    nm2 = itm.SelectSingleNode("DESC").FirstChild.Value;
                                    if (itm.SelectSingleNode("CATEGORY") != null)
                                    {
                                        categorystr = itm.SelectSingleNode("CATEGORY").FirstChild.Value;
                                    }


                                    if (itm.SelectSingleNode("UNIONPTNO") != null)
                                    {
                                        nm3 = itm.SelectSingleNode("UNIONPTNO").FirstChild.Value;
                                    }
                                    if (itm.SelectSingleNode("UNIONDESC") != null)
                                    {
                                        nm4 = itm.SelectSingleNode("UNIONDESC").FirstChild.Value;
                                    }

                                    // Example with item lengths 1 and 3 in that order and 7.5
                                    // required: 3 gives 2 pieces and remainder 1.5, below the
                                    // midpoint 2, so 2 pieces of 3 are placed; the next pass with
                                    // 1 takes 1 piece, leaves 0.5 and, as last item, rounds up to
                                    // 2. Total 8. With 8.2 required the remainder 2.2 reaches the
                                    // midpoint and 3 pieces of 3 are placed.
                                    cntm = (int)Math.Floor(reqqty / chsz);
                                    reqqty = reqqty - cntm * chsz;
                                    // cnthowmany sums only the whole pieces from floor division,
                                    // not pieces added by rounding up or by the single-piece case;
                                    // it sets the union quantity after the loop.
                                    cnthowmany = cnthowmany + cntm;
                                    reqqty = Math.Round(reqqty, 3);
                                    // After floor division and rounding the remainder is never
                                    // above chsz, so this branch follows every floor step.
                                    if (reqqty <= chsz)
                                    {
                                        if (noItems > 1)
                                        {
                                            noItems = noItems - 1;
                                            XmlNode itm2 = itms[noItems - 1];
                                            string size0 = itm2.Attributes["Length"].Value;
                                            size0 = size0.Substring(0, size0.Length - 1);
                                            double chsz2 = Convert.ToDouble(size0);
                                            // halfrng is the midpoint of the two lengths: for 3
                                            // and 1 it is (3 - 1) / 2 + 1 = 2.
                                            double halfrng = ((chsz - chsz2) / 2) + chsz2;
                                            if (reqqty >= halfrng)
                                            {
                                                counter++;
                                                cntm++;
                                                SubTransaction t1 = new SubTransaction(doc);
                                                t1.Start();
                                                // The counter records the long item's part number
                                                // and description, totqty as Actual Quantity and
                                                // cntm pieces, including the extra one added for the
                                                // remainder.
                                                placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, nm1, nm2, categorystr, counter, ip, totqty, cntm);
                                                t1.Commit();
                                                t1.Dispose();
                                                reqqty = 0.0;
                                                cntm = 0;
                                            }
                                            else
                                            {
                                                // Places the whole pieces of the long item; the
                                                // remainder stays in reqqty and the next pass uses
                                                // the shorter item at the new noItems.
                                                counter++;
                                                SubTransaction t1 = new SubTransaction(doc);
                                                t1.Start();
                                                placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, nm1, nm2, categorystr, counter, ip, totqty, cntm);
                                                t1.Commit();
                                                t1.Dispose();
                                                cntm = 0;
                                            }
                                        }
                                        else
                                        {
                                            // Last-item case: a leftover adds one more piece; with
                                            // no leftover the counted pieces are still placed;
                                            // with neither, nothing is placed and the loop ends
                                            // because reqqty is already zero.
                                            if (reqqty > 0.0 || cntm > 0)
                                            {
                                                if (reqqty > 0.0)
                                                {
                                                    cntm = cntm + 1;
                                                }
                                                nm1 = itm.Attributes["PTNO"].Value;
                                                nm2 = itm.SelectSingleNode("DESC").FirstChild.Value;
                                                if (itm.SelectSingleNode("CATEGORY") != null)
                                                {
                                                    categorystr = itm.SelectSingleNode("CATEGORY").FirstChild.Value;
                                                }


                                                if (itm.SelectSingleNode("UNIONPTNO") != null)
                                                {
                                                    nm3 = itm.SelectSingleNode("UNIONPTNO").FirstChild.Value;
                                                }
                                                if (itm.SelectSingleNode("UNIONDESC") != null)
                                                {
                                                    nm4 = itm.SelectSingleNode("UNIONDESC").FirstChild.Value;
                                                }
                                                counter++;
                                                SubTransaction t2 = new SubTransaction(doc);
                                                t2.Start();
                                                placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, nm1, nm2, categorystr, counter, ip, totqty, cntm);
                                                t2.Commit();
                                                t2.Dispose();
                                                cntm = 0;
                                                reqqty = 0.0;
                                            }
                                        }

                                    }
                                }
                                else
                                {
                                    // The remainder is shorter than the current item: the scan
                                    // below picks the first item, from index 0, whose length holds
                                    // it, and exactly one piece is placed.
                                    bool match = true;
                                    int k1 = 0;
                                    while (match)
                                    {
                                        // The scan ignores noItems; it can always stop by the
                                        // current item at the latest, because that item's length
                                        // already exceeds the remainder.
                                        XmlNode itm2 = itms[k1];
                                        String cursiz = itm2.Attributes["Length"].Value;
                                        cursiz = cursiz.Substring(0, cursiz.Length - 1);
                                        double curchz = Convert.ToDouble(cursiz);
                                        if (reqqty <= curchz)
                                        {
                                            itm = itm2;
                                            match = false;
                                        }
                                        else
                                        {
                                            k1++;
                                        }
                                    }
                                    cntm = cntm + 1;
                                    nm1 = itm.Attributes["PTNO"].Value;
                                    nm2 = itm.SelectSingleNode("DESC").FirstChild.Value;
                                    if (itm.SelectSingleNode("CATEGORY") != null)
                                    {
                                        categorystr = itm.SelectSingleNode("CATEGORY").FirstChild.Value;
                                    }


                                    if (itm.SelectSingleNode("UNIONPTNO") != null)
                                    {
                                        nm3 = itm.SelectSingleNode("UNIONPTNO").FirstChild.Value;
                                    }
                                    if (itm.SelectSingleNode("UNIONDESC") != null)
                                    {
                                        nm4 = itm.SelectSingleNode("UNIONDESC").FirstChild.Value;
                                    }
                                    counter++;
                                    SubTransaction t2 = new SubTransaction(doc);
                                    t2.Start();
                                    // Quantity 1 is passed because the remainder is covered by a
                                    // single piece of the chosen item.
                                    placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, nm1, nm2, categorystr, counter, ip, totqty, 1);
                                    t2.Commit();
                                    t2.Dispose();
                                    cntm = 0;
                                    reqqty = 0.0;

                                }
                            }

                            // When an item carried a UNIONPTNO, one more counter is placed for
                            // that union part with quantity cnthowmany; nm3 and nm4 hold the union
                            // read last, and categorystr is shared with it.
                            if (cnthowmany > 0 && nm3 != "")
                            {
                                SubTransaction t3 = new SubTransaction(doc);
                                t3.Start();
                                placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, nm3, nm4, categorystr, counter, ip, cnthowmany, cnthowmany);
                                t3.Commit();
                                t3.Dispose();

                            }

                        }
                        else
                        {
                            // A catalog without an item of this size reports the type and size and
                            // skips the key; nothing is placed for it.
                            System.Windows.Forms.MessageBox.Show("Type name - " + typtxt + "\nSize - " + sztxt + "\nNot found in XML.", "Pridara Error");

                        }

                    }

                    else if (fittingname.StartsWith("Duct_Insulation**"))
                    {
                        // Insulation keys use the same packing as duct keys; cutting the
                        // 17-character prefix Duct_Insulation** leaves the catalog name
                        // Duct_Insulation and the duct size.
                        counter++;
                        fittingname = fittingname.Substring(17, fittingname.Length - 17);
                        string[] txtt1 = (fittingname.Replace("**SIZE**", "|").Split('|'));
                        string typtxt = txtt1[0];
                        string sztxt = txtt1[1];

                        sztxt = sztxt.Replace("60x204", "204x60");
                        sztxt = sztxt.Replace("51/115", "115/51");


                        // A missing catalog again skips only this key after showing an error.
                        XmlNode xmlElem = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + typtxt + "']");
                        if (xmlElem == null)
                        {
                            ExtCmd.errorbox("'" + typtxt + "'" + " Not found in XML file. Component will be ignored.", "AirFlow Error");
                            continue;
                        }
                        // The insulation length is scaled by this catalog's own margin,
                        // independent of the margin applied to the duct key of the same run.
                        string rm = xmlElem.Attributes["margin"].Value;
                        reqqty = reqqty * Convert.ToDouble(rm);
                        double totqty=reqqty;

                        XmlNodeList itms = xmlDoc.DocumentElement.SelectNodes("//catalogs/catalog[@name='" + typtxt + "']" + "/item[@Size='" + sztxt + "']");
                 
                        if (itms != null && itms.Count > 0)
                        {
                            int noItems = itms.Count;
                            int cntm = 0;
                            string nm1 = "";
                            string nm2 = "";
                            string nm3 = "";
                            string nm4 = "";
                            String categorystr = "n/a";
                            int cnthowmany = 0;

                            // Same packing as for duct keys, with the worked example given there;
                            // the required length is the insulated run length after margin.
                            while (reqqty > 0.0)
                            {
                                XmlNode itm = itms[noItems - 1];
                                string size = itm.Attributes["Length"].Value;
                                size = size.Substring(0, size.Length - 1);
                                double chsz = Convert.ToDouble(size);
                                if (reqqty >= chsz)
                                {
                                    cntm++;
                                    nm1 = itm.Attributes["PTNO"].Value;

                                    nm2 = itm.SelectSingleNode("DESC").FirstChild.Value;

                                    if (itm.SelectSingleNode("CATEGORY") != null)
                                    {
                                        categorystr = itm.SelectSingleNode("CATEGORY").FirstChild.Value;
                                    }


                                    if (itm.SelectSingleNode("UNIONPTNO") != null)
                                    {
                                        nm3 = itm.SelectSingleNode("UNIONPTNO").FirstChild.Value;
                                    }
                                    if (itm.SelectSingleNode("UNIONDESC") != null)
                                    {
                                        nm4 = itm.SelectSingleNode("UNIONDESC").FirstChild.Value;
                                    }

                                    // Floor division gives the whole pieces of the current item;
                                    // the remainder is rounded to three decimals before it is
                                    // compared again.
                                    cntm = (int)Math.Floor(reqqty / chsz);
                                    reqqty = reqqty - cntm * chsz;
                                    cnthowmany = cnthowmany + cntm;
                                    reqqty = Math.Round(reqqty, 3);
                                    if (reqqty <= chsz)
                                    {
                                        if (noItems > 1)
                                        {
                                            noItems = noItems - 1;
                                            XmlNode itm2 = itms[noItems - 1];
                                            string size0 = itm2.Attributes["Length"].Value;
                                            size0 = size0.Substring(0, size0.Length - 1);
                                            double chsz2 = Convert.ToDouble(size0);
                                            // Midpoint between the current and the previous item
                                            // length decides whether the remainder rounds up to
                                            // one more long piece.
                                            double halfrng = ((chsz - chsz2) / 2) + chsz2;
                                            if (reqqty >= halfrng)
                                            {
                                                counter++;
                                                cntm++;
                                                SubTransaction t4 = new SubTransaction(doc);
                                                t4.Start();
                                                placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, nm1, nm2, categorystr, counter, ip, totqty, cntm);
                                                t4.Commit();
                                                t4.Dispose();
                                                reqqty = 0.0;
                                                cntm = 0;
                                            }
                                            else
                                            {
                                                counter++;
                                                SubTransaction t4 = new SubTransaction(doc);
                                                t4.Start();
                                                placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, nm1, nm2, categorystr, counter, ip, totqty, cntm);
                                                t4.Commit();
                                                t4.Dispose();
                                                cntm = 0;
                                            }
                                        }
                                        else
                                        {
                                            // With only one item left, any leftover rounds the
                                            // count up by one piece.
                                            if (reqqty > 0.0 || cntm > 0)
                                            {
                                                if (reqqty > 0.0)
                                                {
                                                    cntm = cntm + 1;
                                                }
                                                nm1 = itm.Attributes["PTNO"].Value;
                                                nm2 = itm.SelectSingleNode("DESC").FirstChild.Value;
                                                if (itm.SelectSingleNode("CATEGORY") != null)
                                                {
                                                    categorystr = itm.SelectSingleNode("CATEGORY").FirstChild.Value;
                                                }


                                                if (itm.SelectSingleNode("UNIONPTNO") != null)
                                                {
                                                    nm3 = itm.SelectSingleNode("UNIONPTNO").FirstChild.Value;
                                                }
                                                if (itm.SelectSingleNode("UNIONDESC") != null)
                                                {
                                                    nm4 = itm.SelectSingleNode("UNIONDESC").FirstChild.Value;
                                                }
                                                counter++;
                                                SubTransaction t5 = new SubTransaction(doc);
                                                t5.Start();
                                                placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, nm1, nm2, categorystr, counter, ip, totqty, cntm);
                                                t5.Commit();
                                                t5.Dispose();
                                                cntm = 0;
                                                reqqty = 0.0;
                                            }
                                        }

                                    }
                                }
                                else
                                {
                                    // Remainder shorter than the current item: the first item from
                                    // index 0 long enough is chosen and one piece of it is placed.
                                    bool match = true;
                                    int k1 = 0;
                                    while (match)
                                    {
                                        XmlNode itm2 = itms[k1];
                                        String cursiz = itm2.Attributes["Length"].Value;
                                        cursiz = cursiz.Substring(0, cursiz.Length - 1);
                                        double curchz = Convert.ToDouble(cursiz);
                                        if (reqqty <= curchz)
                                        {
                                            itm = itm2;
                                            match = false;
                                        }
                                        else
                                        {
                                            k1++;
                                        }
                                    }
                                    cntm = cntm + 1;
                                    nm1 = itm.Attributes["PTNO"].Value;
                                    nm2 = itm.SelectSingleNode("DESC").FirstChild.Value;
                                    if (itm.SelectSingleNode("CATEGORY") != null)
                                    {
                                        categorystr = itm.SelectSingleNode("CATEGORY").FirstChild.Value;
                                    }
                                    if (itm.SelectSingleNode("UNIONPTNO") != null)
                                    {
                                        nm3 = itm.SelectSingleNode("UNIONPTNO").FirstChild.Value;
                                    }
                                    if (itm.SelectSingleNode("UNIONDESC") != null)
                                    {
                                        nm4 = itm.SelectSingleNode("UNIONDESC").FirstChild.Value;
                                    }
                                    counter++;
                                    SubTransaction t6 = new SubTransaction(doc);
                                    t6.Start();
                                    placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, nm1, nm2, categorystr, counter, ip, totqty, 1);
                                    t6.Commit();
                                    t6.Dispose();
                                    cntm = 0;
                                    reqqty = 0.0;

                                }
                            }

                            // A union counter follows only when whole pieces were counted and an
                            // item named a union part.
                            if (cnthowmany > 0 && nm3 != "")
                            {
                                SubTransaction t7 = new SubTransaction(doc);
                                t7.Start();
                                placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, nm3, nm4, categorystr, counter, ip, cnthowmany, cnthowmany);
                                t7.Commit();
                                t7.Dispose();

                            }

                        }
                        else
                        {
                            // No item of this size in the insulation catalog: the key is reported
                            // and nothing is placed.
                            System.Windows.Forms.MessageBox.Show("Type name - " + typtxt + "\nSize - " + sztxt + "\nNot found in XML.", "Pridara Error");

                        }

                    }
                    else if (fittingname.StartsWith("Duct_InsulationTape**"))
                    {
                        // Tape keys lose the 21-character prefix Duct_InsulationTape**, leaving
                        // catalog Duct_Insulation_Tape and size 50mm; the quantity is the
                        // insulated length in metres.
                        counter++;
                        fittingname = fittingname.Substring(21, fittingname.Length - 21);
                        string[] txtt1 = (fittingname.Replace("**SIZE**", "|").Split('|'));
                        string typtxt = txtt1[0];
                        string sztxt = txtt1[1];
                  
                        sztxt = sztxt.Replace("60x204", "204x60");
                        sztxt = sztxt.Replace("51/115", "115/51");


                        XmlNode xmlElem = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + typtxt + "']");
                        if (xmlElem == null)
                        {
                            ExtCmd.errorbox("'" + typtxt + "'" + " Not found in XML file. Component will be ignored.", "AirFlow Error");
                            continue;
                        }
                        // The tape catalog's margin scales the tape length the same way as for
                        // ducts.
                        string rm = xmlElem.Attributes["margin"].Value;
                        reqqty = reqqty * Convert.ToDouble(rm);
                        double totqty=reqqty;

                        XmlNodeList itms = xmlDoc.DocumentElement.SelectNodes("//catalogs/catalog[@name='" + typtxt + "']" + "/item[@Size='" + sztxt + "']");
             
                        if (itms != null && itms.Count > 0)
                        {
                            int noItems = itms.Count;
                            int cntm = 0;
                            string nm1 = "";
                            string nm2 = "";
                            string nm3 = "";
                            string nm4 = "";
                            String categorystr = "n/a";
                            int cnthowmany = 0;

                            // Same packing again; tape lengths are packed into the tape catalog's
                            // item lengths.
                            while (reqqty > 0.0)
                            {
                                XmlNode itm = itms[noItems - 1];
                                string size = itm.Attributes["Length"].Value;
                                size = size.Substring(0, size.Length - 1);
                                double chsz = Convert.ToDouble(size);
                                if (reqqty >= chsz)
                                {
                                    cntm++;
                                    nm1 = itm.Attributes["PTNO"].Value;

                                    nm2 = itm.SelectSingleNode("DESC").FirstChild.Value;

                                    if (itm.SelectSingleNode("CATEGORY") != null)
                                    {
                                        categorystr = itm.SelectSingleNode("CATEGORY").FirstChild.Value;
                                    }


                                    if (itm.SelectSingleNode("UNIONPTNO") != null)
                                    {
                                        nm3 = itm.SelectSingleNode("UNIONPTNO").FirstChild.Value;
                                    }
                                    if (itm.SelectSingleNode("UNIONDESC") != null)
                                    {
                                        nm4 = itm.SelectSingleNode("UNIONDESC").FirstChild.Value;
                                    }

                                    cntm = (int)Math.Floor(reqqty / chsz);
                                    reqqty = reqqty - cntm * chsz;
                                    cnthowmany = cnthowmany + cntm;
                                    reqqty = Math.Round(reqqty, 3);
                                    // The remainder after floor division is never above the item
                                    // length, so this step always follows.
                                    if (reqqty <= chsz)
                                    {
                                        if (noItems > 1)
                                        {
                                            noItems = noItems - 1;
                                            XmlNode itm2 = itms[noItems - 1];
                                            string size0 = itm2.Attributes["Length"].Value;
                                            size0 = size0.Substring(0, size0.Length - 1);
                                            double chsz2 = Convert.ToDouble(size0);
                                            // Example: item lengths 10 and 25 give a midpoint of
                                            // (25 - 10) / 2 + 10 = 17.5.
                                            double halfrng = ((chsz - chsz2) / 2) + chsz2;
                                            if (reqqty >= halfrng)
                                            {
                                                counter++;
                                                cntm++;
                                                SubTransaction t8 = new SubTransaction(doc);
                                                t8.Start();
                                                placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, nm1, nm2, categorystr, counter, ip, totqty, cntm);
                                                t8.Commit();
                                                t8.Dispose();
                                                reqqty = 0.0;
                                                cntm = 0;
                                            }
                                            else
                                            {
                                                counter++;
                                                SubTransaction t8 = new SubTransaction(doc);
                                                t8.Start();
                                                placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, nm1, nm2, categorystr, counter, ip, totqty, cntm);
                                                t8.Commit();
                                                t8.Dispose();
                                                cntm = 0;
                                            }
                                        }
                                        else
                                        {
                                            // Last item: any leftover adds one piece before
                                            // placement.
                                            if (reqqty > 0.0 || cntm > 0)
                                            {
                                                if (reqqty > 0.0)
                                                {
                                                    cntm = cntm + 1;
                                                }
                                                nm1 = itm.Attributes["PTNO"].Value;
                                                nm2 = itm.SelectSingleNode("DESC").FirstChild.Value;
                                                if (itm.SelectSingleNode("CATEGORY") != null)
                                                {
                                                    categorystr = itm.SelectSingleNode("CATEGORY").FirstChild.Value;
                                                }


                                                if (itm.SelectSingleNode("UNIONPTNO") != null)
                                                {
                                                    nm3 = itm.SelectSingleNode("UNIONPTNO").FirstChild.Value;
                                                }
                                                if (itm.SelectSingleNode("UNIONDESC") != null)
                                                {
                                                    nm4 = itm.SelectSingleNode("UNIONDESC").FirstChild.Value;
                                                }
                                                counter++;
                                                SubTransaction t9 = new SubTransaction(doc);
                                                t9.Start();
                                                placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, nm1, nm2, categorystr, counter, ip, totqty, cntm);
                                                t9.Commit();
                                                t9.Dispose();
                                                cntm = 0;
                                                reqqty = 0.0;
                                            }
                                        }

                                    }
                                }
                                else
                                {
                                    // The first tape item long enough for the remainder is chosen
                                    // and a single piece placed.
                                    bool match = true;
                                    int k1 = 0;
                                    while (match)
                                    {
                                        XmlNode itm2 = itms[k1];
                                        String cursiz = itm2.Attributes["Length"].Value;
                                        cursiz = cursiz.Substring(0, cursiz.Length - 1);
                                        double curchz = Convert.ToDouble(cursiz);
                                        if (reqqty <= curchz)
                                        {
                                            itm = itm2;
                                            match = false;
                                        }
                                        else
                                        {
                                            k1++;
                                        }
                                    }
                                    cntm = cntm + 1;
                                    nm1 = itm.Attributes["PTNO"].Value;
                                    nm2 = itm.SelectSingleNode("DESC").FirstChild.Value;
                                    if (itm.SelectSingleNode("CATEGORY") != null)
                                    {
                                        categorystr = itm.SelectSingleNode("CATEGORY").FirstChild.Value;
                                    }


                                    if (itm.SelectSingleNode("UNIONPTNO") != null)
                                    {
                                        nm3 = itm.SelectSingleNode("UNIONPTNO").FirstChild.Value;
                                    }
                                    if (itm.SelectSingleNode("UNIONDESC") != null)
                                    {
                                        nm4 = itm.SelectSingleNode("UNIONDESC").FirstChild.Value;
                                    }
                                    counter++;
                                    SubTransaction t10 = new SubTransaction(doc);
                                    t10.Start();
                                    placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, nm1, nm2, categorystr, counter, ip, totqty, 1);
                                    t10.Commit();
                                    t10.Dispose();
                                    cntm = 0;
                                    reqqty = 0.0;

                                }
                            }

                            // A union counter is placed when the tape item named a union part and
                            // whole pieces were counted.
                            if (cnthowmany > 0 && nm3 != "")
                            {
                                SubTransaction t11 = new SubTransaction(doc);
                                t11.Start();
                                placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, nm3, nm4, categorystr, counter, ip, cnthowmany, cnthowmany);
                                t11.Commit();
                                t11.Dispose();

                            }

                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("Type name - " + typtxt + "\nSize - " + sztxt + "\nNot found in XML.", "Pridara Error");

                        }

                    }
                    else if (fittingname.StartsWith("Family**"))
                    {
                        // Family keys need no catalog: part reference and label come straight from
                        // the key, and the count is reqqty converted with Convert.ToInt32, which
                        // rounds to the nearest integer with halves going to even.
                        counter++;                     
                        string pt1 = "";
                        string ds1 = "";
                        fittingname = fittingname.Substring(8, fittingname.Length - 8);
                        string[] txtt1 = (fittingname.Replace("**SIZE**", "|").Split('|'));
                        // A reference or label that contains **SIZE** or | splits into more than
                        // two parts, and such a key places nothing.
                        if (txtt1.Count() == 2)
                        {
                            pt1 = txtt1[0];
                            ds1 = txtt1[1];
                         
                            SubTransaction t12 = new SubTransaction(doc);
                            t12.Start();
                            // An empty category is passed, so the counter's Category parameter is
                            // set to empty text.
                            placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, pt1, ds1, "" , counter, ip,reqqty,Convert.ToInt32(reqqty));
                            t12.Commit();
                            t12.Dispose();
                        }
                    }
                    else if (fittingname.StartsWith("Clips**"))
                    {
                        // Clips are counted in rolls of 10 rounded up: 23 clips give
                        // Math.Ceiling(2.3) = 3 rolls.
                        int rolls = (int)Math.Ceiling(reqqty / 10);
                        counter++;                        
                        string pt1 = "";
                        string ds1 = "";
                        fittingname = fittingname.Substring(7, fittingname.Length - 7);
                        string[] txtt1 = (fittingname.Replace("**SIZE**", "|").Split('|'));
                        if (txtt1.Count() == 2)
                        {
                            pt1 = txtt1[0];
                            ds1 = txtt1[1];
                          
                            SubTransaction t13 = new SubTransaction(doc);
                            t13.Start();
                            // For the one part reference compared here the clip count itself is
                            // stored instead of rolls, converted with Convert.ToInt16 to the
                            // nearest integer; Actual Quantity holds the raw clip count in both
                            // cases.
                            if (pt1 == "90000482")
                            {
                                placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, pt1, ds1, "", counter, ip, reqqty, Convert.ToInt16(reqqty));
                            }
                            else
                            {
                                placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, pt1, ds1, "", counter, ip, reqqty, rolls);
                            }
                            t13.Commit();
                            t13.Dispose();
                        }
                    }
                    else if (fittingname.StartsWith("Elecs**"))
                    {
                        int rolls = (int)Math.Ceiling(reqqty / 10);
                        counter++;                      
                        string pt1 = "";
                        string ds1 = "";
                        fittingname = fittingname.Substring(7, fittingname.Length - 7);
                        string[] txtt1 = (fittingname.Replace("**SIZE**", "|").Split('|'));
                        if (txtt1.Count() == 2)
                        {
                            pt1 = txtt1[0];
                            ds1 = txtt1[1];
                      
                            SubTransaction t13 = new SubTransaction(doc);
                            t13.Start();
                            // Electrical counters store the fixture count, converted with
                            // Convert.ToInt16, as Quantity and the same count as Actual Quantity.
                            placedummies2("CADS_AirFlow_Counter", MVHRMark, id, doc, uiapp, pt1, ds1, "", counter, ip, reqqty, Convert.ToInt16(reqqty));
                            t13.Commit();
                            t13.Dispose();


                        }
                    }
                }
            }
            else
            {
                // Reached when no key was collected; returns false, so no counter exists for this
                // unit.
                ExtCmd.errorbox("No AirFlow Systems exists", "AirFlow Error");
                return false;
            }

            // True means the tally was processed, even when some keys were skipped after a
            // message.
            return true;
        }





        public static void addDummyFams(ElementId elemId, Document doc, string name, string suffix, double num, int fact, string typ, string desc, string ptno, string plot, string category, string SchIdx)
        {
            // fact is forced to 1, so the multiplications by fact below never change the point.
            fact = 1;
            Element pipe = doc.GetElement(elemId);
            XYZ ip = null;

            // Fitting and Space elements are located by their point, anything else by the start of
            // its location curve; a Fitting or Space without a point location leaves ip null and
            // the method does nothing.
            if (typ == "Fitting" || typ == "Space")
            {
                LocationPoint pipeip = pipe.Location as LocationPoint;
                if (null != pipeip)
                {
                    ip = pipeip.Point;
                }
            }
            else
            {
                LocationCurve pipeip2 = pipe.Location as LocationCurve;
                ip = pipeip2.Curve.GetEndPoint(0);
            }
            if (null != name && null != ip)
            {

                // Two raises: first by 0.01, then by the shared bit after it grows by 0.01.
                // Example: base Z 10 with bit at 0.05 gives 10.01, bit becomes 0.06, final Z
                // 10.07.
                ip = new XYZ(ip.X, ip.Y, (ip.Z + 0.01) * fact);
                bit = bit + 0.01;
                ip = new XYZ(ip.X, ip.Y, (ip.Z + bit) * fact);

                FamilySymbol sym = null;
                // The symbol is searched by name plus suffix; First throws when none exists, the
                // catch leaves sym null, and the fallback branch then looks for a family of that
                // name.
                string nm = name + suffix;
                try
                {
                    sym = new FilteredElementCollector(doc)
                                                .OfClass(typeof(FamilySymbol))
                        .Where(q => q.Name == nm)
                        .First<Element>() as FamilySymbol;
                }
                catch
                {

                }

                if (null != sym)
                {
                    // An inactive symbol must be activated, and the document regenerated, before
                    // NewFamilyInstance can place it.
                    if (!(sym.IsActive))
                    {
                        sym.Activate();
                        doc.Regenerate();
                    }
                    FamilyInstance instance = doc.Create.NewFamilyInstance(ip, sym, doc.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                    // ParentElementId stores the source element's id as text, the form
                    // deleteSpacerefs and getSpaceSubQtys compare against ElementId.ToString.
                    instance.LookupParameter("ParentElementId").Set((elemId).ToString());
                    instance.LookupParameter("Quantity").Set(num);

                    // Label, reference, category and index are written only when given and
                    // different from the current value; Plot_Number is compared and written even
                    // when plot is empty.
                    if (desc != "")
                    {
                        Parameter p5 = instance.LookupParameter("ModelLabel");
                        if (null != p5 && p5.AsString() != desc)
                        {
                            p5.Set(desc);
                        }
                    }

                    if (ptno != "")
                    {
                        Parameter p9 = instance.LookupParameter("ModelReference");
                        if (null != p9 && p9.AsString() != ptno)
                        {
                            p9.Set(ptno);
                        }
                    }

                    Parameter p10 = instance.LookupParameter("Plot_Number");
                    if (null != p10 && p10.AsString() != plot)
                    {
                        p10.Set(plot);
                    }
                    if (category != "")
                    {
                    Parameter p11 = instance.LookupParameter("Category");
                    if (null != p11 && p11.AsString() != category)
                    {
                        p11.Set(category);
                    }
                    }
                    if (SchIdx != "")
                    {
                        Parameter p12 = instance.LookupParameter("CADS_Index");
                        // SchIdx is parsed with Double.Parse under the current culture and written
                        // only when the parameter exists, is writable and holds a different
                        // number.
                        if (null != p12 && !(p12.IsReadOnly) && SchIdx != "" && p12.AsDouble() != Double.Parse(SchIdx))
                        {
                            p12.Set(Double.Parse(SchIdx));
                        }
                    }
                }

                else
                {
                    // Fallback: the Family named nm is found, then the first of its symbols whose
                    // Name equals name without the suffix; when no family has that name, family.Id
                    // throws.
                    FilteredElementCollector col = new FilteredElementCollector(doc)
                                                     .OfClass(typeof(Family));

                    Family family = col.FirstOrDefault<Element>(e => e.Name.Equals(nm)) as Family;

                    List<ElementId> symbolIds = new List<ElementId>();
                    FilteredElementCollector filter = new FilteredElementCollector(doc);
                    filter.WherePasses(new FamilySymbolFilter(family.Id));
                    // The first matching symbol is kept; a second match ends the loop.
                    foreach (Element q in filter.ToElements())
                    {
                        if (q.Name == name)
                        {
                            if (null != sym)
                            {
                                break;
                            }
                            sym = q as FamilySymbol;
                        }
                    }
                    FamilyInstance instance = doc.Create.NewFamilyInstance(ip, sym, doc.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                    Parameter Pinst = instance.LookupParameter("ParentElementId");
                    // In this branch each parameter is also checked for being writable before it
                    // is set.
                    if (null != Pinst && !(Pinst.IsReadOnly) && Pinst.AsString() != (elemId).ToString())
                    {
                        Pinst.Set((elemId).ToString());
                    }
                    Parameter Pinst2 = instance.LookupParameter("Quantity");
                    if (null != Pinst2 && !(Pinst2.IsReadOnly) && Pinst2.AsDouble() != num)
                    {
                        Pinst2.Set(num);
                    }

                    if (desc != "")
                    {
                        Parameter p5 = instance.LookupParameter("ModelLabel");
                        if (null != p5 && !(p5.IsReadOnly) && p5.AsString() != desc)
                        {
                            p5.Set(desc);
                        }
                    }
                    if (ptno != "")
                    {
                        Parameter p9 = instance.LookupParameter("ModelReference");
                        if (null != p9 && !(p9.IsReadOnly) && p9.AsString() != ptno)
                        {
                            p9.Set(ptno);
                        }
                    }

                    Parameter p10 = instance.LookupParameter("Plot_Number");
                    if (null != p10 && p10.AsString() != plot)
                    {
                        p10.Set(plot);
                    }
                    if (category != "")
                    {
                        Parameter p11 = instance.LookupParameter("Category");
                        if (null != p11 && p11.AsString() != category)
                        {
                            p11.Set(category);
                        }
                    }
                    if (SchIdx != "")
                    {
                        Parameter p12 = instance.LookupParameter("CADS_Index");
                        if (null != p12 && !(p12.IsReadOnly) && SchIdx != "" && p12.AsDouble() != Double.Parse(SchIdx))
                        {
                            p12.Set(Double.Parse(SchIdx));
                        }
                    }
                }



            }
        }

        public static void addHiddenConnFams(UIApplication uiapp, ElementId elemId, Document doc, string name, double num, int fact, string typ, string ptno, string CAT, string plot, string LinkedID, string SchIdx)
        {
            // Same placement rules as addDummyFams, except that the symbol name is used as given,
            // the count goes to Sub Quantity, LinkedElementId is recorded, and CAT is written into
            // ModelLabel.
            fact = 1;
            Element pipe = doc.GetElement(elemId);
            XYZ ip;

            // A Fitting or Space element must have a point location here, and any other element a
            // location curve, since the location is read without a null check.
            if (typ == "Fitting" || typ == "Space")
            {
                LocationPoint pipeip = pipe.Location as LocationPoint;
                ip = pipeip.Point;
            }
            else
            {
                LocationCurve pipeip2 = pipe.Location as LocationCurve;
                ip = pipeip2.Curve.GetEndPoint(0);
            }
            if (null != name)
            {

                ip = new XYZ(ip.X, ip.Y, (ip.Z + 0.01) * fact);
                // Raises the point like addDummyFams and advances the shared bit, so hidden
                // counters placed one after another also stack upward.
                bit = bit + 0.01;
                ip = new XYZ(ip.X, ip.Y, (ip.Z + bit) * fact);

                FamilySymbol sym = null;

                try
                {
                    sym = new FilteredElementCollector(doc)
                                                .OfClass(typeof(FamilySymbol))
                        .Where(q => q.Name == name)
                        .First<Element>() as FamilySymbol;
                }
                catch
                {

                }

                if (null != sym)
                {
                    if (!(sym.IsActive))
                    {
                        sym.Activate();
                        doc.Regenerate();
                    }
                    FamilyInstance instance = doc.Create.NewFamilyInstance(ip, sym, doc.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);

                    // LinkedElementId is what deleteSpacerefs and deleteLinkedrefs match on, while
                    // ParentElementId ties the counter to the source element.
                    instance.LookupParameter("LinkedElementId").Set(LinkedID);
                    instance.LookupParameter("ParentElementId").Set((elemId).ToString());
                    instance.LookupParameter("Sub Quantity").Set(num);


                    if (ptno != "")
                    {
                        Parameter p9 = instance.LookupParameter("ModelReference");
                        if (null != p9 && p9.AsString() != ptno)
                        {
                            p9.Set(ptno);
                        }
                    }
                    if (CAT != "")
                    {
                        Parameter p11 = instance.LookupParameter("ModelLabel");
                        if (null != p11 && p11.AsString() != CAT)
                        {
                            p11.Set(CAT);
                        }
                    }
                    if (SchIdx != "")
                    {
                        Parameter p12 = instance.LookupParameter("CADS_Index");
                        if (null != p12 && !(p12.IsReadOnly) && SchIdx != "" && p12.AsDouble() != Double.Parse(SchIdx))
                        {
                            p12.Set(Double.Parse(SchIdx));
                        }
                    }

                }
                else
                {
                    // Fallback as in addDummyFams, with both the family and the symbol looked up
                    // under name.
                    FilteredElementCollector col = new FilteredElementCollector(doc)
                                                    .OfClass(typeof(Family));

                    Family family = col.FirstOrDefault<Element>(e => e.Name.Equals(name)) as Family;

                    List<ElementId> symbolIds = new List<ElementId>();
                    FilteredElementCollector filter = new FilteredElementCollector(doc);
                    filter.WherePasses(new FamilySymbolFilter(family.Id));
                    foreach (Element q in filter.ToElements())
                    {
                        if (q.Name == name)
                        {
                            if (null != sym)
                            {
                                break;
                            }
                            sym = q as FamilySymbol;
                        }
                    }
                    FamilyInstance instance = doc.Create.NewFamilyInstance(ip, sym, doc.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                    // In this branch every parameter write is guarded by existence, writability
                    // and a differing value.
                    Parameter Pinst = instance.LookupParameter("LinkedElementId");
                    if (null != Pinst && !(Pinst.IsReadOnly) && Pinst.AsString() != LinkedID)
                    {
                        Pinst.Set(LinkedID);
                    }
                    Parameter Pinst0 = instance.LookupParameter("ParentElementId");
                    if (null != Pinst0 && !(Pinst0.IsReadOnly) && Pinst0.AsString() != (elemId).ToString())
                    {
                        Pinst0.Set((elemId).ToString());
                    }
                    Parameter Pinst2 = instance.LookupParameter("Sub Quantity");
                    if (null != Pinst2 && !(Pinst2.IsReadOnly) && Pinst2.AsDouble() != num)
                    {
                        Pinst2.Set(num);
                    }

                    if (ptno != "")
                    {
                        Parameter p9 = instance.LookupParameter("ModelReference");
                        if (null != p9 && !(p9.IsReadOnly) && p9.AsString() != ptno)
                        {
                            p9.Set(ptno);
                        }
                    }
                    if (CAT != "")
                    {
                        Parameter p11 = instance.LookupParameter("ModelLabel");
                        if (null != p11 && p11.AsString() != CAT)
                        {
                            p11.Set(CAT);
                        }
                    }
                    if (SchIdx != "")
                    {
                        Parameter p12 = instance.LookupParameter("CADS_Index");
                        if (null != p12 && !(p12.IsReadOnly) && SchIdx != "" && p12.AsDouble() != Double.Parse(SchIdx))
                        {
                            p12.Set(Double.Parse(SchIdx));
                        }
                    }

                }



            }
        }

        public static void addClipFams(ElementId elemId, Document doc, string name, double num, int fact, string typ,  string ptno, string plot, string SchIdx)
        {
            // Places a sub-counter like addHiddenConnFams but records only parent id, Sub
            // Quantity, part reference and index; clip and band quantities arrive already
            // multiplied by the caller.
            fact = 1;
            Element pipe = doc.GetElement(elemId);
            XYZ ip;

            if (typ == "Fitting" || typ == "Space")
            {
                LocationPoint pipeip = pipe.Location as LocationPoint;
                ip = pipeip.Point;
            }
            else
            {
                LocationCurve pipeip2 = pipe.Location as LocationCurve;
                ip = pipeip2.Curve.GetEndPoint(0);
            }
            if (null != name)
            {

                ip = new XYZ(ip.X, ip.Y, (ip.Z + 0.01) * fact);
                // The shared bit grows here as well, so clip counters never sit at the height of a
                // counter placed just before them.
                bit = bit + 0.01;
                ip = new XYZ(ip.X, ip.Y, (ip.Z + bit) * fact);

                FamilySymbol sym = null;

                try
                {
                    // A missing symbol makes First throw; the catch leaves sym null and the
                    // family-based fallback runs.
                    sym = new FilteredElementCollector(doc)
                                                .OfClass(typeof(FamilySymbol))
                        .Where(q => q.Name == name)
                        .First<Element>() as FamilySymbol;
                }
                catch
                {

                }
              
                if (null != sym)
                {
                    if (!(sym.IsActive))
                    {
                        sym.Activate();
                        doc.Regenerate();
                    }
                    FamilyInstance instance = doc.Create.NewFamilyInstance(ip, sym, doc.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                    instance.LookupParameter("ParentElementId").Set((elemId).ToString());
                    instance.LookupParameter("Sub Quantity").Set(num);

                    if (ptno != "")
                    {
                        Parameter p9 = instance.LookupParameter("ModelReference");
                        if (null != p9 && p9.AsString() != ptno)
                        {
                            p9.Set(ptno);
                        }
                    }
                    if (SchIdx != "")
                    {
                        Parameter p12 = instance.LookupParameter("CADS_Index");
                        if (null != p12 && !(p12.IsReadOnly) && SchIdx != "" && p12.AsDouble() != Double.Parse(SchIdx))
                        {
                            p12.Set(Double.Parse(SchIdx));
                        }
                    }

                }

                else
                {
                    FilteredElementCollector col = new FilteredElementCollector(doc)
                                                    .OfClass(typeof(Family));

                    Family family = col.FirstOrDefault<Element>(e => e.Name.Equals(name)) as Family;

                    List<ElementId> symbolIds = new List<ElementId>();
                    FilteredElementCollector filter = new FilteredElementCollector(doc);
                    filter.WherePasses(new FamilySymbolFilter(family.Id));
                    // The first symbol of the family whose name matches is used; later matches end
                    // the loop.
                    foreach (Element q in filter.ToElements())
                    {
                        if (q.Name == name)
                        {
                            if (null != sym)
                            {
                                break;
                            }
                            sym = q as FamilySymbol;
                        }
                    }
                    FamilyInstance instance = doc.Create.NewFamilyInstance(ip, sym, doc.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                    Parameter Pinst = instance.LookupParameter("ParentElementId");
                    if (null != Pinst && !(Pinst.IsReadOnly) && Pinst.AsString() != (elemId).ToString())
                    {
                        Pinst.Set((elemId).ToString());
                    }
                    Parameter Pinst2 = instance.LookupParameter("Sub Quantity");
                    if (null != Pinst2 && !(Pinst2.IsReadOnly) && Pinst2.AsDouble() != num)
                    {
                        Pinst2.Set(num);
                    }
                    if (ptno != "")
                    {
                        Parameter p9 = instance.LookupParameter("ModelReference");
                        if (null != p9 && !(p9.IsReadOnly) && p9.AsString() != ptno)
                        {
                            p9.Set(ptno);
                        }
                    }                
                    if (SchIdx != "")
                    {
                        Parameter p12 = instance.LookupParameter("CADS_Index");
                        if (null != p12 && !(p12.IsReadOnly) && SchIdx != "" && p12.AsDouble() != Double.Parse(SchIdx))
                        {
                            p12.Set(Double.Parse(SchIdx));
                        }
                    }

                }



            }
        }

        public static void placedummiesORG(string plot, Document doc, int fact, ElementId spaceId, UIApplication uiapp, string PTNO, string SAP, string DESC, string CLIPS, string CLIPSQTY, string BANDING, string BANDINGQTY, string CATEGORY, string margin, int counter, XYZ Spaceip, int cnthowmany, double qty, string size, XmlDocument xmlDoc, string typ, string chIdx)
        {
            string nm = "";
            // Clips are used only when the clips-or-banding project parameter reads exactly 1 and
            // CLIPS is not the **INVALID** marker; otherwise banding is considered.
            string bdor = ExtCmd.ProjectParametersGet(uiapp, "Rallevan Clips_or_Banding");
            bool doclips = true;
            if (bdor != "1")
            {
                doclips = false;
            }
            if (CLIPS == "**INVALID**")
            {
                doclips = false;
            }

            // Seals are on when the gasket-seals project parameter is empty or 1, so an unset
            // parameter means seals; size 220x90 never gets a seal.
            string bdor1 = ExtCmd.ProjectParametersGet(uiapp, "Rallevan Gasket Seals");
            bool addseal = false;
            if (bdor1 == "" || bdor1 == "1")
            {
                addseal = true;
            }
            else
            {
                addseal = false;
            }
            if (size == "220x90")
            {
                addseal = false;
            }

            XmlNode itm = null; XmlNode catg0 = null;

            // List of elements found
            string catg = "";


            // Only the part before the first hyphen is used as the size, so A-B becomes A; a size
            // without a hyphen stays whole.
            string[] sizes = size.Split('-');
            size = sizes[0];


            // With seals the joining part comes from the Union Pipe to Pipe Self-Seal catalog,
            // otherwise from Connector; gsz takes that catalog's SchIdx and nm the item's PTNO.
            string gsz = "";
            if (addseal)
            {
                catg = "Union Pipe to Pipe Self-Seal";
                XmlNode xmlE = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + catg + "']" + "/item[@Size='" + size + "']");
                itm = xmlE;
                catg0 = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + catg + "']");
            }
            else
            {
                catg = "Connector";
                XmlNode xmlE = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + catg + "']" + "/item[@Size='" + size + "']");
                itm = xmlE;
                catg0 = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + catg + "']");

            }
            if (null != itm)
            {
                gsz = catg0.Attributes["SchIdx"].Value;
                nm = itm.Attributes["PTNO"].Value;
            }
            else
            {
                // A missing item shows a message, but placement continues without the joining part
                // and with an empty index.
                System.Windows.Forms.MessageBox.Show(catg + "\nSize - " + size + "\nNot found in XML.", "Pridara Error - Type name");
            }

            // Nothing is placed for zero pieces. Example with 4 pieces and CLIPSQTY 2: the part
            // and joining counters each get 4 and clips get 4 × 2 = 8; with banding and BANDINGQTY
            // 1.5 the band counter gets 4 × 1.5 × 2 = 12.
            if (cnthowmany > 0)
            {
                addHiddenConnFams(uiapp, spaceId, doc, "CADS_Evtenex_OtherCounter", cnthowmany, fact, "Space", PTNO, typ, plot, "", gsz);
                if (null != itm)
                {
                    addHiddenConnFams(uiapp, spaceId, doc, "CADS_Evtenex_OtherCounter", cnthowmany, fact, "Space", nm, catg, plot, "", gsz);
                }

                if (doclips)
                {

                    // A size containing x is treated as rectangular and gets the rectangular clip
                    // counter; any other size gets the round clip counter.
                    if (size.Contains('x'))
                    {
                        addClipFams(spaceId, doc, "CADS_Evtenex_RectangClipSubCounter", cnthowmany * Convert.ToDouble(CLIPSQTY), fact, "Space", CLIPS, plot, gsz);
                    }
                    else
                    {
                        addClipFams(spaceId, doc, "CADS_Evtenex_RoundClipSubCounter", cnthowmany * Convert.ToDouble(CLIPSQTY), fact, "Space", CLIPS, plot, gsz);
                    }

                }
                else
                {
                    if (Convert.ToDouble(BANDINGQTY) > 0)
                    {
                        addClipFams(spaceId, doc, "CADS_Evtenex_BandSubCounter", cnthowmany * Convert.ToDouble(BANDINGQTY) * Convert.ToDouble(CLIPSQTY), fact, "Space", BANDING, plot, gsz);
                    }
                }

            }
        }
        public static void placedummies2(string FamNm, string MVHRMark, ElementId MVHRid, Document doc, UIApplication uiapp, string PTNO, string DESC, string CATEGORY, int counter, XYZ MVHRip, double reqqty,int rolls)
        {

            // Z rises by 0.01 × counter, then bit grows by 0.01 and Z rises by bit × counter.
            // Example: counter 2 with bit 0.01 before the call gives +0.02, bit becomes 0.02,
            // +0.04, so the counter sits 0.06 ft above the unit.
            XYZ ip = new XYZ(MVHRip.X, MVHRip.Y, MVHRip.Z+(0.01) * counter);
            bit = bit + 0.01;
            ip = new XYZ(ip.X, ip.Y, ip.Z + (bit) * counter);

            FamilySymbol sym = null;
           
                string nm = FamNm;
                try
                {
                    // First throws when no symbol has the name FamNm; the empty catch leaves sym
                    // null and the family-based fallback below runs.
                    sym = new FilteredElementCollector(doc)
                                                .OfClass(typeof(FamilySymbol))
                        .Where(q => q.Name == nm)
                        .First<Element>() as FamilySymbol;
                }
                catch
                {

                }

            if (null != sym)
            {
                // An inactive symbol is activated and the document regenerated before the instance
                // is created, as NewFamilyInstance requires.
                if (!(sym.IsActive))
                {
                    sym.Activate();
                    doc.Regenerate();
                }
                FamilyInstance instance = doc.Create.NewFamilyInstance(ip, sym, doc.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                Parameter Pinst = null;
                Pinst = instance.LookupParameter("ParentElementId");
                // Each parameter is set only when the family has it and its value differs, so a
                // family lacking one parameter still gets the others.
                if (null != Pinst && Pinst.AsString() != (MVHRid).ToString())
                {

                    Pinst.Set((MVHRid).ToString());
                }
                // MVHR Mark carries the unit's Mark; Quantity then takes the whole-number count
                // rolls and Actual Quantity the unrounded total.
                Pinst = instance.LookupParameter("MVHR Mark");
                if (null != Pinst && Pinst.AsString() != MVHRMark)
                {
                    Pinst.Set(MVHRMark);
                }

                Pinst = instance.LookupParameter("Quantity");
                if (null != Pinst && Pinst.AsDouble() != rolls)
                {
                    Pinst.Set(rolls);
                }

                Pinst = instance.LookupParameter("Actual Quantity");
                if (null != Pinst && Pinst.AsDouble() != reqqty)
                {
                    Pinst.Set(reqqty);
                }

                Pinst = instance.LookupParameter("ModelReference");
                if (null != Pinst && Pinst.AsString() != PTNO)
                {
                    Pinst.Set(PTNO);
                }

                Pinst = instance.LookupParameter("ModelLabel");
                if (null != Pinst && Pinst.AsString() != DESC)
                {
                    Pinst.Set(DESC);
                }

                Pinst = instance.LookupParameter("Category");
                if (null != Pinst && Pinst.AsString() != CATEGORY)
                {
                    Pinst.Set(CATEGORY);
                }

            }
            else
            {
                // Fallback: the Family named FamNm is found and the method reports and returns
                // when it is missing, placing nothing; otherwise the first of its symbols also
                // named FamNm is used.
                FilteredElementCollector col = new FilteredElementCollector(doc)
                                                    .OfClass(typeof(Family));

                Family family = col.FirstOrDefault<Element>(e => e.Name.Equals(nm)) as Family;
                if (null == family)
                {
                    ExtApp.ErrorMsg("Cannot find " + nm + " Family.");
                    return;
                }

                List<ElementId> symbolIds = new List<ElementId>();

                FilteredElementCollector filter = new FilteredElementCollector(doc);
                filter.WherePasses(new FamilySymbolFilter(family.Id));
                foreach (Element q in filter.ToElements())
                {
                    if (q.Name == FamNm)
                    {
                        if (null != sym)
                        {
                            break;
                        }
                        sym = q as FamilySymbol;
                    }
                }

                // The parameters are written in the same order and under the same conditions as in
                // the branch above.
                FamilyInstance instance = doc.Create.NewFamilyInstance(ip, sym, doc.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                Parameter Pinst = null;
                Pinst = instance.LookupParameter("ParentElementId");
                if (null != Pinst && Pinst.AsString() != (MVHRid).ToString())
                {

                    Pinst.Set((MVHRid).ToString());



                }

                Pinst = instance.LookupParameter("MVHR Mark");
                if (null != Pinst && Pinst.AsString() != MVHRMark)
                {
                    Pinst.Set(MVHRMark);
                }

                Pinst = instance.LookupParameter("Quantity");
                if (null != Pinst && Pinst.AsDouble() != rolls)
                {
                    Pinst.Set(rolls);
                }

                Pinst = instance.LookupParameter("Actual Quantity");
                if (null != Pinst && Pinst.AsDouble() != reqqty)
                {
                    Pinst.Set(reqqty);
                }


                Pinst = instance.LookupParameter("ModelReference");
                if (null != Pinst && Pinst.AsString() != PTNO)
                {
                    Pinst.Set(PTNO);
                }
                Pinst = instance.LookupParameter("ModelLabel");
                if (null != Pinst && Pinst.AsString() != DESC)
                {
                    Pinst.Set(DESC);
                }
                Pinst = instance.LookupParameter("Category");
                if (null != Pinst && Pinst.AsString() != CATEGORY)
                {
                    Pinst.Set(CATEGORY);
                }

            }

        }

        public static void placedummies(string plot, Document doc, int fact, ElementId spaceId, UIApplication uiapp, string PTNO, string DESC, string CLIPS, string CLIPSQTY, string BANDING, string BANDINGQTY, string CATEGORY, string margin, int counter, XYZ Spaceip, int cnthowmany, double qty, string size, XmlDocument xmlDoc, string typ, string chIdx)
        {
            // Same steps and results as placedummiesORG, without its SAP argument: seal or
            // connector choice, part and joining counters, then clips or banding.
            string nm = "";
            string bdor = ExtCmd.ProjectParametersGet(uiapp, "Rallevan Clips_or_Banding");
            bool doclips = true;
            if (bdor != "1")
            {
                doclips = false;
            }
            if (CLIPS == "**INVALID**")
            {
                doclips = false;
            }

            string bdor1 = ExtCmd.ProjectParametersGet(uiapp, "Rallevan Gasket Seals");
            bool addseal = false;
            if (bdor1 == "" || bdor1 == "1")
            {
                addseal = true;
            }
            else
            {
                addseal = false;
            }
            // Size 220x90 never gets a seal, whatever the project parameter says.
            if (size == "220x90")
            {
                addseal = false;
            }

            XmlNode itm = null; XmlNode catg0 = null;

            // List of elements found
            string catg = "";


            string[] sizes = size.Split('-');
            size = sizes[0];


            string gsz = "";
            if (addseal)
            {
                catg = "Union Pipe to Pipe Self-Seal";
                XmlNode xmlE = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + catg + "']" + "/item[@Size='" + size + "']");
                itm = xmlE;
                catg0 = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + catg + "']");
            }
            else
            {
                catg = "Connector";
                XmlNode xmlE = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + catg + "']" + "/item[@Size='" + size + "']");
                itm = xmlE;
                catg0 = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name='" + catg + "']");

            }
            if (null != itm)
            {
                gsz = catg0.Attributes["SchIdx"].Value;
                nm = itm.Attributes["PTNO"].Value;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(catg + "\nSize - " + size + "\nNot found in XML.", "Pridara Error - Type name");
            }

            // Zero pieces place nothing; otherwise quantities multiply as in the worked example in
            // placedummiesORG.
            if (cnthowmany > 0)
            {
                addHiddenConnFams(uiapp, spaceId, doc, "CADS_Evtenex_OtherCounter", cnthowmany, fact, "Space", PTNO, typ, plot, "", gsz);
                if (null != itm)
                {
                    addHiddenConnFams(uiapp, spaceId, doc, "CADS_Evtenex_OtherCounter", cnthowmany, fact, "Space", nm, catg, plot, "",  gsz);
                }

                if (doclips)
                {

                    if (size.Contains('x'))
                    {
                        addClipFams(spaceId, doc, "CADS_Evtenex_RectangClipSubCounter", cnthowmany * Convert.ToDouble(CLIPSQTY), fact, "Space", CLIPS, plot, gsz);
                    }
                    else
                    {
                        addClipFams(spaceId, doc, "CADS_Evtenex_RoundClipSubCounter", cnthowmany * Convert.ToDouble(CLIPSQTY), fact, "Space", CLIPS, plot, gsz);
                    }

                }
                else
                {
                    if (Convert.ToDouble(BANDINGQTY) > 0)
                    {
                        addClipFams(spaceId, doc, "CADS_Evtenex_BandSubCounter", cnthowmany * Convert.ToDouble(BANDINGQTY) * Convert.ToDouble(CLIPSQTY), fact, "Space", BANDING, plot, gsz);
                    }
                }

            }
        }

        public static void deleteSpacerefs(ElementId elemId, Document doc)
        {
            // Deletes generic model instances tied to elemId that are also linked: ParentElementId
            // must equal elemId.ToString() and LinkedElementId must be non-empty. Deletion is
            // immediate, so the caller must have a transaction open.
            FilteredElementCollector col = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_GenericModel).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> col2 = col.Where(e => !(null == e.LookupParameter("ParentElementId")));
            Parameter p, p2;
            bool match = false;
            IList<ElementId> dids = new List<ElementId>();
            foreach (Element elem in col2)
            {
                p2 = elem.LookupParameter("LinkedElementId");
                if (null != p2 && p2.HasValue && p2.AsString() != "")
                {
                    match = true;
                }
                else
                {
                    match = false;
                }

                p = elem.LookupParameter("ParentElementId");
                // match is recomputed for every element, so one linked element never makes the
                // next one qualify.
                if (null != p && p.HasValue && p.AsString() == elemId.ToString() && match)
                {
                    dids.Add(elem.Id);
                }
            }
            doc.Delete(dids);
        }

        public static IList<ElementId> deleteCounters(Document doc)
        {
           
            // Only collects ids, leaving the deletion to the caller; Execute deletes them in its
            // cleanup transaction. Every generic model instance with a ParentElementId parameter
            // and the counter family's name is returned, for all units at once.
            IList<ElementId> dids = new List<ElementId>();
            FilteredElementCollector col2 = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_GenericModel).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> col1 = col2.Where(e => !(null == e.LookupParameter("ParentElementId")));
            foreach (Element elem in col1)
            {
                FamilyInstance elec = elem as FamilyInstance;
                if(elec.Name== "CADS_AirFlow_Counter")
                {
                    dids.Add(elem.Id);

                }
            }
            return dids;
        }
        public static void deleteLinkedrefs(ElementId elemId, Document doc)
        {
            // Deletes every generic model instance whose LinkedElementId text equals
            // elemId.ToString(), whatever its parent; needs an open transaction.
            Parameter p;
            IList<ElementId> dids = new List<ElementId>();
            FilteredElementCollector col = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_GenericModel).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> col2 = col.Where(e => !(null == e.LookupParameter("LinkedElementId")));
            foreach (Element elem in col2)
            {
                p = elem.LookupParameter("LinkedElementId");
                if (null != p && p.HasValue && p.AsString() == elemId.ToString())
                {
                    dids.Add(elem.Id);
                }
            }
            doc.Delete(dids);
        }

        public static void clearSpacerefs(Document doc)
        {
            // Blanks Plot_Number on duct fittings, duct accessories, generic models, mechanical
            // equipment and duct terminals where it is non-empty and writable; values already
            // empty are left untouched, and an open transaction is required.
            FilteredElementCollector col0 = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctFitting).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> controlltrs0 = col0.Where(e => !(null == e.LookupParameter("Plot_Number")));
            Parameter p;
            foreach (Element elem in controlltrs0)
            {
                p = elem.LookupParameter("Plot_Number");
                if (null != p && p.HasValue && !(p.IsReadOnly) && p.AsString() != "")
                {
                    p.Set("");
                }
            }
            FilteredElementCollector col = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctAccessory).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> controlltrs = col.Where(e => !(null == e.LookupParameter("Plot_Number")));
            foreach (Element elem in controlltrs)
            {
                p = elem.LookupParameter("Plot_Number");
                if (null != p && p.HasValue && !(p.IsReadOnly) && p.AsString() != "")
                {
                    p.Set("");
                }
            }
            FilteredElementCollector col2 = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_GenericModel).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> controlltrs2 = col2.Where(e => !(null == e.LookupParameter("Plot_Number")));
            foreach (Element elem in controlltrs2)
            {
                p = elem.LookupParameter("Plot_Number");
                if (null != p && p.HasValue && !(p.IsReadOnly) && p.AsString() != "")
                {
                    p.Set("");
                }
            }

            FilteredElementCollector col3 = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_MechanicalEquipment).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> controlltrs3 = col3.Where(e => !(null == e.LookupParameter("Plot_Number")));
            foreach (Element elem in controlltrs3)
            {
                p = elem.LookupParameter("Plot_Number");
                if (null != p && p.HasValue && !(p.IsReadOnly) && p.AsString() != "")
                {
                    p.Set("");
                }
            }
            FilteredElementCollector col4 = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctTerminal).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> controlltrs4 = col4.Where(e => !(null == e.LookupParameter("Plot_Number")));
            foreach (Element elem in controlltrs4)
            {
                p = elem.LookupParameter("Plot_Number");
                if (null != p && p.HasValue && !(p.IsReadOnly) && p.AsString() != "")
                {
                    p.Set("");
                }
            }
        }

        public static void clearGSealrefs(Document doc)
        {

            // Aligns GasketSeal with the gasket-seals project parameter on the same five
            // categories, for elements that have Plot_Number. Value 0 sets 0 where the display is
            // not No, value 1 sets 1 where it is not Yes; any other value, including empty,
            // changes nothing. The UI application comes from MyVars.singleton.
            var uiapp = MyVars.singleton.UIAPP;
            int sz = 0;
            string bdor = ExtCmd.ProjectParametersGet(uiapp, "Rallevan Gasket Seals");
            if (bdor == "1")
            {
                sz = 1;
            }
            FilteredElementCollector col1 = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctFitting).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> controlltrs3 = col1.Where(e => !(null == e.LookupParameter("Plot_Number")));
            foreach (Element elem in controlltrs3)
            {
                Parameter p = elem.LookupParameter("GasketSeal");

              
                // AsValueString gives the displayed Yes or No of the parameter, so a write happens
                // only when the display disagrees with the project setting.
                if (bdor == "0" && null != p && !(p.IsReadOnly) && p.HasValue && p.AsValueString() != "No")
                {
                    p.Set(0);
                }

                if (bdor == "1" && null != p && !(p.IsReadOnly) && p.HasValue && p.AsValueString() != "Yes")
                {
                    p.Set(1);
                }
            }

            FilteredElementCollector col2 = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctAccessory).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> controlltrs4 = col2.Where(e => !(null == e.LookupParameter("Plot_Number")));
           
            foreach (Element elem in controlltrs4)
            {
                Parameter p = elem.LookupParameter("GasketSeal");
               
                if (bdor == "0" && null != p && !(p.IsReadOnly) && p.HasValue && p.AsValueString() != "No")
                {
                    p.Set(0);
                }

                if (bdor == "1" && null != p && !(p.IsReadOnly) && p.HasValue && p.AsValueString() != "Yes")
                {
                    p.Set(1);
                }
            }
            FilteredElementCollector col3 = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_GenericModel).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> controlltrs5 = col3.Where(e => !(null == e.LookupParameter("Plot_Number")));          
            foreach (Element elem in controlltrs5)
            {
                Parameter p = elem.LookupParameter("GasketSeal");

                if (bdor == "0" && null != p && !(p.IsReadOnly) && p.HasValue && p.AsValueString() != "No")
                {
                    p.Set(0);
                }

                if (bdor == "1" && null != p && !(p.IsReadOnly) && p.HasValue && p.AsValueString() != "Yes")
                {
                    p.Set(1);
                }
            }
            FilteredElementCollector col4 = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_MechanicalEquipment).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> controlltrs0 = col4.Where(e => !(null == e.LookupParameter("Plot_Number")));
           
            foreach (Element elem in controlltrs0)
            {
                Parameter p = elem.LookupParameter("GasketSeal");
             
                if (bdor == "0" && null != p && !(p.IsReadOnly) && p.HasValue&& p.AsValueString() != "No")
                {
                    p.Set(0);
                }

                if (bdor == "1" && null != p && !(p.IsReadOnly) && p.HasValue && p.AsValueString() != "Yes")
                {
                    p.Set(1);
                }
            }
            FilteredElementCollector col5 = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_DuctTerminal).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> controlltrs6 = col5.Where(e => !(null == e.LookupParameter("Plot_Number")));
            foreach (Element elem in controlltrs6)
            {
                Parameter p = elem.LookupParameter("GasketSeal");
             
                if (bdor == "0" && null != p && !(p.IsReadOnly) && p.HasValue && p.AsValueString() != "No")
                {
                    p.Set(0);
                }

                if (bdor == "1" && null != p && !(p.IsReadOnly) && p.HasValue && p.AsValueString() != "Yes")
                {
                    p.Set(1);
                }
            }
        }

      

        public static IList<ElementId> getSpaceSubQtys(ElementId elemId, Document doc)
        {
            // Returns every generic model instance whose ParentElementId text equals
            // elemId.ToString(); an empty list when none matches.
            IList<ElementId> dids = new List<ElementId>();
            FilteredElementCollector col = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_GenericModel).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> qrys = col.Where(e => !(null == e.LookupParameter("ParentElementId")));
            Parameter p;
            foreach (Element elem in qrys)
            {
                FamilyInstance elec = elem as FamilyInstance;
                p = elem.LookupParameter("ParentElementId");
                if (null != p && p.HasValue && p.AsString() == elemId.ToString())
                {
                    dids.Add(elem.Id);
                }
            }
            return dids;
        }

        public static IList<ElementId> getCountersatLoc(ElementId elemId, Document doc, XYZ ip)
        {


            
            // Like getSpaceSubQtys but also requires the instance's point to lie within 0.011
            // internal units (feet) of ip; every candidate must have a point location, because its
            // Point is read without a check.
            IList<ElementId> dids = new List<ElementId>();
            FilteredElementCollector col = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_GenericModel).OfClass(typeof(FamilyInstance));
            IEnumerable<Element> qrys = col.Where(e => !(null == e.LookupParameter("ParentElementId")));
            Parameter p;
            foreach (Element elem in qrys)
            {
              
                FamilyInstance elec = elem as FamilyInstance;
               
                LocationPoint p1 = elem.Location as LocationPoint;
                XYZ ip1 = p1.Point;

                p = elem.LookupParameter("ParentElementId");
                if (null != p && p.HasValue && p.AsString() == elemId.ToString() && ip.DistanceTo(ip1) < 0.011)
                {
                    dids.Add(elem.Id);
                }
            }
            return dids;
        }

        private static DuctInsulation GetDuctInslationFromFamilyInstance(FamilyInstance fi)
        {
            // A null argument throws ArgumentNullException before any search.
            if (null == fi)
            {
                throw new ArgumentNullException("Family Instance");
            }

            Document doc = fi.Document;
            FilteredElementCollector collector
                     = new FilteredElementCollector(doc)
                       .OfClass(typeof(DuctInsulation));


            // Scans all duct insulation in the document; when several are hosted by fi the last in
            // collector order wins, and null is returned when none is.
            DuctInsulation DuctInslation = null;
            foreach (DuctInsulation e in collector)
            {
                if (e.HostElementId == fi.Id)
                {
                    DuctInslation = e;
                }
            }
            return DuctInslation;
        }

        private static DuctInsulation GetDuctInslationFromDuct(Duct duct)
        {
            if (null == duct)
            {
                throw new ArgumentNullException("duct");
            }

            Document doc = duct.Document;
            FilteredElementCollector collector
                     = new FilteredElementCollector(doc)
                       .OfClass(typeof(DuctInsulation));


            // Same scan for a duct host: the last matching insulation in collector order is
            // returned, or null.
            DuctInsulation ductInslation = null;
            foreach (DuctInsulation e in collector)
            {
                if (e.HostElementId == duct.Id)
                {
                    ductInslation = e;
                }
            }
            return ductInslation;
        }

        private static DuctInsulation GetDuctInslationFromFlexDuct(FlexDuct duct)
        {
            if (null == duct)
            {
                throw new ArgumentNullException("duct");
            }

            Document doc = duct.Document;
            FilteredElementCollector collector
                     = new FilteredElementCollector(doc)
                       .OfClass(typeof(DuctInsulation));


            // Same scan for a flex duct host, returning the last match or null.
            DuctInsulation ductInslation = null;
            foreach (DuctInsulation e in collector)
            {
                if (e.HostElementId == duct.Id)
                {
                    ductInslation = e;
                }
            }
            return ductInslation;
        }

        private static Autodesk.Revit.DB.Material GetMaterialFromDuctInsulation(
          DuctInsulation ductInsulation)
        {
            if (null == ductInsulation)
            {
                throw new ArgumentNullException("pipeInsulation");
            }

            Document doc = ductInsulation.Document;


            // Reads the Material parameter of the insulation's type and returns the material it
            // points to, or null when the type lacks the parameter or the id is not a material.
            DuctInsulationType pit = doc.GetElement(ductInsulation.GetTypeId()) as DuctInsulationType;
            Parameter materialPara = pit.LookupParameter("Material");

            return null == materialPara ? null : doc.GetElement(materialPara.AsElementId()) as Autodesk.Revit.DB.Material;
        }

        private static PipeInsulation GetPipeInslationFromPipe(Pipe pipe)
        {
            if (null == pipe)
            {
                throw new ArgumentNullException("pipe");
            }

            Document doc = pipe.Document;
            FilteredElementCollector collector
                     = new FilteredElementCollector(doc)
                       .OfClass(typeof(PipeInsulation));


            // Last pipe insulation hosted by the pipe in collector order, or null when none is
            // hosted.
            PipeInsulation pipeInslation = null;
            foreach (PipeInsulation e in collector)
            {
                if (e.HostElementId == pipe.Id)
                {
                    pipeInslation = e;
                }
            }
            return pipeInslation;
        }

        private static Autodesk.Revit.DB.Material GetMaterialFromPipeInsulation(
           PipeInsulation pipeInsulation)
        {
            if (null == pipeInsulation)
            {
                throw new ArgumentNullException("pipeInsulation");
            }

            Document doc = pipeInsulation.Document;


            // Material of the pipe insulation's type through its Material parameter, or null when
            // that parameter is missing.
            PipeInsulationType pit = doc.GetElement(pipeInsulation.GetTypeId()) as PipeInsulationType;
            Parameter materialPara = pit.LookupParameter("Material");

            return null == materialPara ? null : doc.GetElement(materialPara.AsElementId()) as Autodesk.Revit.DB.Material;
        }

        private static MEPSystem ExtractSystemFromConnectors(ConnectorSet connectors)
        {
            // Returns the duct or piping system with the most elements among those on the
            // connectors; ties keep the earlier one because the comparison is strict. Null for no
            // connectors or when no connector belongs to such a system.
            MEPSystem rtn = null;
            if (null == connectors || 0 == connectors.Size)
            {
                return null;
            }

            List<MEPSystem> systems = new List<MEPSystem>();

            foreach (Connector conn in connectors)
            {
                MEPSystem system = conn.MEPSystem;
                if (null == system)
                {
                    continue;
                }
                MechanicalSystem ductSystem = system as MechanicalSystem;


                if (null != ductSystem)
                {
                    systems.Add(system);
                    continue;
                }

                PipingSystem pipingSystem = system as PipingSystem;
                if (null != pipingSystem)
                {
                    systems.Add(system);
                    continue;
                }


            }
            int sysNum = systems.Count;
            if (0 != sysNum)
            {
                int maxConnector = 0;
                foreach (MEPSystem ss in systems)
                {

                    if (maxConnector < ss.Elements.Size)
                    {
                        rtn = ss;
                        maxConnector = ss.Elements.Size;
                    }
                }
            }
            return rtn;
        }

        private static List<MEPSystem> ExtractSystemFromConnectorsAll(ConnectorSet connectors)
        {
            // Returns every duct or piping system found on the connectors, one entry per
            // connector, so a system shared by two connectors appears twice; null for no
            // connectors, an empty list when none belongs to a system.
            MEPSystem rtn = null;
            if (null == connectors || 0 == connectors.Size)
            {
                return null;
            }

            List<MEPSystem> systems = new List<MEPSystem>();

            foreach (Connector conn in connectors)
            {
                MEPSystem system = conn.MEPSystem;
                if (null == system)
                {
                    continue;
                }
                MechanicalSystem ductSystem = system as MechanicalSystem;


                if (null != ductSystem)
                {
                    systems.Add(system);
                    continue;
                }

                PipingSystem pipingSystem = system as PipingSystem;
                if (null != pipingSystem)
                {
                    systems.Add(system);
                    continue;
                }

            }
            return systems;
        }
    }
}
