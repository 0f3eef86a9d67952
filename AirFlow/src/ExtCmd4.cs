/*
 * Finds mechanical equipment family instances that carry a "Plot Main Unit Driver" parameter and
 * whose Manufacturer contains "AIRFLOW", prepares each one in the model and hands them to the
 * export. Execute runs its checks in order: the "AirflowSpec" parameter binding, that the document
 * is a project and not a family, and that the "AirFlow Schedule" view exists. It then loads
 * AirFlow.xml from the add-in folder and commits a cleanup transaction. Next it commits one
 * transaction with a sub-transaction per unit calling ExtCmd3.getequip, and finally calls
 * ExtCmd5.MakeXLS. The static Cached* properties read the command data that Execute stores, so
 * they only work after Execute has run.
 */
#region Namespaces
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Attributes;
#endregion // Namespaces

namespace AirFlow
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExtCmd4 : IExternalCommand
    {
        #region Member fields
        /// <summary>
        /// Set on every Execute; until the first run it is null, so reading any Cached* property
        /// before then throws a NullReferenceException.
        /// </summary>
        static ExternalCommandData _cachedCmdData;

        /// <summary>
        /// Execute resets this to 0.01 on each run, so a value changed during an earlier run does
        /// not carry over.
        /// </summary>
        private static double bit = 0.01;

        #region Persistent data
               /// <summary>
        /// Return the connector wire class and category
        /// filtered element collector.
        /// </summary>
        static FilteredElementCollector GetConnectorElements(
          Document doc,
          bool include_wires)
        {
            // Only one category is listed, so the OR filter built from this array matches just
            // mechanical equipment.
            BuiltInCategory[] bics = new BuiltInCategory[]
             {
                BuiltInCategory.OST_MechanicalEquipment
            };

            // The list capacity is sized from the array, one category filter per entry.
            IList<ElementFilter> filters
              = new List<ElementFilter>(
                bics.Count<BuiltInCategory>());

            foreach (BuiltInCategory bic in bics)
            {
                filters.Add(new ElementCategoryFilter(bic));
            }

            LogicalOrFilter category_filter = new LogicalOrFilter(filters);

            // Requiring FamilyInstance as well as the category drops family types, which share the
            // category but are FamilySymbol elements.
            LogicalAndFilter delem_filter
              = new LogicalAndFilter(
                category_filter,
                new ElementClassFilter(
                  typeof(FamilyInstance)));

            // Six is only an initial capacity; at most three filters are added below.
            IList<ElementFilter> delem_or_wire_filters
              = new List<ElementFilter>(6);

            // The first filter is for ducts.

            delem_or_wire_filters.Add(new ElementClassFilter(
              typeof(Duct)));

            // The second filter is for wires if they have been requested.

            if (include_wires)
            {
                delem_or_wire_filters.Add(
                  new ElementClassFilter(
                    typeof(Wire)));
            }

            // The third filter only allows mechanical equipment family instances.

            delem_or_wire_filters.Add(delem_filter);

            // Now we build the full filter from all the accepted
            // category, class, logical and etc. filters.

            LogicalOrFilter delem_or_wire_filter
              = new LogicalOrFilter(
                delem_or_wire_filters);

            // The collector yields ducts, optionally wires, and mechanical equipment instances,
            // all in one pass over the document.
            FilteredElementCollector collector
              = new FilteredElementCollector(doc);

            // WherePasses narrows this same collector, so returning it keeps the combined filter
            // applied.
            collector.WherePasses(delem_or_wire_filter);

            return collector;
        }
        #endregion // Options

        /// <summary>
        /// Return the cached active UIApplication.
        /// </summary>
        public static UIApplication CachedUiApp
        {
            // Each cached property reads through to the command data of the most recent Execute
            // call.
            get { return _cachedCmdData.Application; }
        }
        /// <summary>
        /// Return the cached Application.
        /// </summary>
        public static Autodesk.Revit.ApplicationServices.Application CachedApp
        {
            get { return CachedUiApp.Application; }
        }
        /// <summary>
        /// Return the cached active Document.
        /// </summary>
        public static Document CachedDoc
        {
            get { return CachedUiApp.ActiveUIDocument.Document; }
        }

        #endregion



        #region CreateLogicAndFilterSpaces
        private ICollection<Element> CreateLogicAndFilterSpaces(Document document)
        {
            ElementCategoryFilter SpacesFilter = new ElementCategoryFilter(BuiltInCategory.OST_MEPSpaces);
            FilteredElementCollector SpacesCollector = new FilteredElementCollector(document);
            // No class filter is used, so every element in the MEP Spaces category is returned.
            ICollection<Element> Spaces = SpacesCollector.WherePasses(SpacesFilter).ToElements();

            return Spaces;
        }
        #endregion

        #region CreateLogicAndFilterMVHR
        private ICollection<Element> CreateLogicAndFilterMVHR(Document document)
        {
            ElementCategoryFilter EquipFilter = new ElementCategoryFilter(BuiltInCategory.OST_MechanicalEquipment);
            FilteredElementCollector EquipCollector = new FilteredElementCollector(document);
            // The category filter alone also returns FamilySymbol types in this category; the
            // FamilyInstance cast below skips them.
            ICollection<Element> Equip = EquipCollector.WherePasses(EquipFilter).ToElements();

            ICollection<Element> OurMVHRs = new List<Element>();

            foreach (Element elem in Equip)
            {
                FamilyInstance fi = elem as FamilyInstance;
                if(null != fi)
                {
                    FamilySymbol symbol = fi.Symbol;
                    // first check instance
                    Parameter p = fi.LookupParameter("Plot Main Unit Driver");
                    if (null == p) p = symbol.LookupParameter("Plot Main Unit Driver");
                    Parameter q = fi.LookupParameter("Manufacturer");
                    if (null == q) q = symbol.LookupParameter("Manufacturer");

                    // Only the presence of "Plot Main Unit Driver" is required, not its value.
                    // Manufacturer is upper-cased before the substring test, so "AirFlow" in any
                    // casing matches, while a null string is rejected.
                    if (p != null && q != null && q.AsString() != null && q.AsString().ToUpper().Contains("AIRFLOW"))
                       {
                       OurMVHRs.Add(elem);
                       }
                }
            }
            // Returns an empty list rather than null when nothing matches.
            return OurMVHRs;
        }
        #endregion // CreateLogicAndFilterMVHR
        public Result Execute(
          ExternalCommandData cmdData,
          ref string msg,
          ElementSet elemSet)
        {
            // Resetting shared state and caching the command data come first, so helpers that use
            // the Cached* properties see this run's document.
            ExtCmd4.bit = 0.01;
            _cachedCmdData = cmdData;

            UIApplication uiapp = cmdData.Application;
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;

            try 
              {
                // Check to see that there are default Parameters in the project and that these apply to AirFlow                         
                BindingMap parameterMap = doc.ParameterBindings;                        
                // A null binding for "AirflowSpec" is taken to mean the project defaults were
                // never transferred, and the command stops before touching the model.
                if (Command7.GetBinding(parameterMap, "AirflowSpec") == null) 
                  {                                
                  ExtApp.ErrorMsg("Current Project does not contain AirFlow defaults." + System.Environment.NewLine + "Please run Transfer Project Standards.");                                 
                  return Result.Failed;                             
                  }                                        

                if (null == doc)
                  {
                      ExtCmd.errorbox("There's no active document in Revit.", "AirFlow Error");
                      return Result.Failed;                                
                  }      
                  
               // Error if trying to run from Family Document
                if(doc.IsFamilyDocument)
                  {         
                    ExtCmd.errorbox("This command can only be used in a project, not in a family file.", "AirFlow Error");
                    return Result.Failed;                                
                  }     
                 
                
                // Error if schedule is not there!
                Autodesk.Revit.DB.View Schedule = ExtCmd3.GetNamedView(doc, "AirFlow Schedule");
                if ((null == Schedule))                          
                  {
                      ExtCmd.errorbox("The schedule 'AirFlow Parts' does not exist in this project.", "AirFlow Error");
                      return Result.Failed;                         
                  }        



                //Check model for MVHR
                 ICollection<Element> OurMVHRs = CreateLogicAndFilterMVHR(doc);
                                
               // An empty result still enters this branch: the config is loaded and both
               // transactions run, but MakeXLS is skipped and the command reports success.
               if (OurMVHRs != null)
                 {
                 XmlDocument xDoc = new XmlDocument();
                 xDoc.XmlResolver = null;
                 string configFile = "";
                 // The config file is looked for next to the executing assembly; the Replace
                 // strips a "file:\" prefix if the path carries one.
                 string applicationFolder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                 configFile = System.IO.Path.Combine(applicationFolder, "AirFlow.xml");
                 configFile = configFile.Replace("file:\\", "");
                 // A missing config aborts with a message before any transaction starts, so the
                 // model is left unchanged.
                 if (File.Exists(configFile))
                     {
                     xDoc.Load(configFile);
                     }
                 else
                     {
                     MessageBox.Show(configFile + " not found - Aborting.");
                     return Result.Failed;
                     }



                 IList<ElementId> ids = new List<ElementId>();
                 using Transaction t1 = new Transaction(doc, "Cleanup before create Schedule");                            
                 // Cleanup is committed before the per-unit work, so counters deleted here are
                 // gone before getequip runs.
                 t1.Start();                                                           //  Start the 1st transaction
                 
                 ExtApp.CheckDependants(doc);
                 
                 ids = ExtCmd3.deleteCounters(doc);
                 if (ids.Count > 0)
                     {
                     // Delete is only called when there is something to remove.
                     doc.Delete(ids);
                     }
                 // Regenerating inside the transaction lets later steps see the model after the
                 // deletions.
                 doc.Regenerate();
                 
                 t1.Commit();                                                          //  Commit the 1st transaction
                 t1.Dispose();

                 using Transaction st = new Transaction(doc, "Auto-select all MVHRs to Export");
                 
                 st.Start();       
                 
                 // Each unit gets its own sub-transaction inside the outer transaction. If
                 // getequip throws, the exception reaches the catch below, and the using
                 // declarations dispose the open transactions without committing them.
                 foreach(Element mvhr in OurMVHRs)
                 {
                 ElementId id = mvhr.Id;
                 using SubTransaction s = new SubTransaction(doc);
                 s.Start();
                 ExtCmd3.getequip(id, doc, cmdData.Application);
                 doc.Regenerate();
                 s.Commit();
                 s.Dispose();
                 }  
                 st.Commit();
                 st.Dispose();
                
                 if (OurMVHRs.Count > 0)
                  {
                  // MakeXLS runs after both transactions have committed; a false result fails the
                  // command.
                  bool isOK = ExtCmd5.MakeXLS(cmdData.Application, doc, uidoc); // create schedule

                  if (isOK == false) return Result.Failed;
                  }
                 }
               else
                 {
                  return Result.Failed;
                 }
             }
              
                 
            catch (Exception ex)
            {
                // The full exception text goes back through msg, which Revit can show to the user.
                msg = ex.ToString();
                return Result.Failed;
            }
            return Result.Succeeded;
        }

        #region SelectionFilter
        /// <summary>
        /// Selection filter that accepts MEP spaces and only instance references.
        /// </summary>
        public class SelectionFilter : ISelectionFilter
        {

            public bool AllowElement(Element elem)
                {
                // Elements of the Space class are accepted directly.
                if (elem is Space)
                {
                return true;
                }
                else if(null != elem.Category && elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_MEPSpaces)
                {
                return true;
                }
                else
                {
                return false;
                }
                }

                public bool AllowReference(Reference refer, XYZ pos)
                {
                    // Any reference whose type is not instance is rejected, whatever element it
                    // belongs to.
                    if (refer.ElementReferenceType == ElementReferenceType.REFERENCE_TYPE_INSTANCE)
                    {
                    return true;
                    }
                else
                    {
                    return false;
                    }
                }

        }
        #endregion        
    }
}
