/*
 * Revit add-in entry point that builds an AirFlow ribbon panel on startup, registers four element
 * updaters for duct fittings, ducts, duct accessories and flex ducts, and unregisters them on
 * shutdown. It stores the UIControlledApplication in a static field before building the ribbon,
 * because the panel code reads it from there. An Idling handler keeps the current UIApplication on
 * a shared singleton for code that runs outside command context. A static helper loads any bundled
 * .rfa families that the document lacks and shows errors in a task dialog.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using Autodesk.Revit.Attributes;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using Autodesk.Revit.UI.Events;
using System.Linq;

namespace AirFlow
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]

    public class ExtApp : IExternalApplication
    {
        /// <summary>
        /// Set once in OnStartup. CreateRibbonPanel and the Idling subscription depend on it, so it
        /// must be assigned before either runs.
        /// </summary>
        public static UIControlledApplication _cachedUiCtrApp;

        /// <summary>
        /// Idling fires repeatedly while Revit is idle, so this overwrites the shared UIApplication
        /// each time. During Idling the sender is a UIApplication; if it were not, the cast would
        /// store null.
        /// </summary>
        public void idleHandler(Object sender, IdlingEventArgs e)
        {
            MyVars.singleton.UIAPP = sender as UIApplication;
        }

        /// <summary>
        /// Loads every .rfa file from the add-in's Resources\Dependent folder whose file name has
        /// no matching Family name in the document. For example, Clip.rfa is loaded only if the
        /// document has no family named "Clip". Directory.GetFiles throws if that folder is
        /// missing.
        /// </summary>
        public static bool CheckDependants(Document doc)
        {
            bool bl_LoadSuccessful = true;
            string s_curr = "";
            s_curr = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Assembly location can come back with a file-URI-style prefix; stripping it leaves a
            // plain directory path for Path.Combine.
            if (s_curr.StartsWith(@"file:\"))
            {
                s_curr = s_curr.Substring(@"file:\".Length);
            }

            string s_resPath = Path.Combine(s_curr, "Resources", "Dependent");
            string[] s_Families = Directory.GetFiles(s_resPath, "*.rfa");

            // The collector is filtered once and re-enumerated for each file by FirstOrDefault, so
            // each lookup scans all families in the document.
            FilteredElementCollector fec_Family = new FilteredElementCollector(doc);
            fec_Family.OfClass(typeof(Autodesk.Revit.DB.Family));

            SilentLoadOption SilentLoad = new SilentLoadOption();

            foreach (string s_curFamilyPath in s_Families)
            {

                string s_curFamilyName = Path.GetFileNameWithoutExtension(s_curFamilyPath);

                // Name matching uses ordinal, case-sensitive Equals, so a family differing only in
                // letter case counts as missing.
                Family f_cur = (fec_Family.FirstOrDefault(x => x.Name.Equals(s_curFamilyName))) as Family;
                if (f_cur == null)
                {
                    if (!File.Exists(s_curFamilyPath))
                    {
                        ErrorMsg(string.Format("Please ensure that the family file '{0}' exists in '{1}'.", s_curFamilyName, @"\Resources\Dependent\Families\"));
                        // The result becomes false only through this existence check. A failed
                        // LoadFamily call does not change it.
                        bl_LoadSuccessful = false;
                    }
                    // SilentLoadOption is passed to LoadFamily as its family-load options when a
                    // family is loaded.
                    doc.LoadFamily(s_curFamilyPath, SilentLoad, out f_cur);
                }

            }

            return bl_LoadSuccessful;
        }

        public static void ErrorMsg(string msg)
        {
            TaskDialog ds = new TaskDialog("AirFlow Application Error");
            ds.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
            ds.MainInstruction = msg;
            ds.Show();
        }

        /// <summary>
        /// Any exception while building the ribbon or registering updaters is shown in a message
        /// box, and Revit is told startup failed.
        /// </summary>
        public Result OnStartup(UIControlledApplication uiApp)
        {
            _cachedUiCtrApp = uiApp;

            try
            {
                RibbonPanel RP1 = CreateRibbonPanel();

                ElementUpdater1 EU1 = new ElementUpdater1(uiApp.ActiveAddInId);
                // Passing true registers each updater as optional, so documents can still open
                // without warnings when the updater is absent.
                UpdaterRegistry.RegisterUpdater(EU1, true);
                ElementCategoryFilter ECF1 = new ElementCategoryFilter(BuiltInCategory.OST_DuctFitting);
                // Each updater gets its own category filter. Its triggers are combined change
                // types: addition, geometry and "any". Ducts and flex ducts also react to
                // deletion.
                UpdaterRegistry.AddTrigger(EU1.GetUpdaterId(), ECF1, Element.GetChangeTypeElementAddition());
                UpdaterRegistry.AddTrigger(EU1.GetUpdaterId(), ECF1, Element.GetChangeTypeGeometry());
                UpdaterRegistry.AddTrigger(EU1.GetUpdaterId(), ECF1, Element.GetChangeTypeAny());

                ElementUpdater2 EU2 = new ElementUpdater2(uiApp.ActiveAddInId);
                UpdaterRegistry.RegisterUpdater(EU2, true);
                ElementCategoryFilter ECF2 = new ElementCategoryFilter(BuiltInCategory.OST_DuctCurves);
                UpdaterRegistry.AddTrigger(EU2.GetUpdaterId(), ECF2, Element.GetChangeTypeElementAddition());
                UpdaterRegistry.AddTrigger(EU2.GetUpdaterId(), ECF2, Element.GetChangeTypeElementDeletion());
                UpdaterRegistry.AddTrigger(EU2.GetUpdaterId(), ECF2, Element.GetChangeTypeGeometry());
                UpdaterRegistry.AddTrigger(EU2.GetUpdaterId(), ECF2, Element.GetChangeTypeAny());

                ElementUpdater3 EU3 = new ElementUpdater3(uiApp.ActiveAddInId);
                UpdaterRegistry.RegisterUpdater(EU3, true);
                ElementCategoryFilter ECF3 = new ElementCategoryFilter(BuiltInCategory.OST_DuctAccessory);
                UpdaterRegistry.AddTrigger(EU3.GetUpdaterId(), ECF3, Element.GetChangeTypeElementAddition());
                UpdaterRegistry.AddTrigger(EU3.GetUpdaterId(), ECF3, Element.GetChangeTypeGeometry());
                UpdaterRegistry.AddTrigger(EU3.GetUpdaterId(), ECF3, Element.GetChangeTypeAny());

                ElementUpdater4 EU4 = new ElementUpdater4(uiApp.ActiveAddInId);
                UpdaterRegistry.RegisterUpdater(EU4, true);
                ElementCategoryFilter ECF4 = new ElementCategoryFilter(BuiltInCategory.OST_FlexDuctCurves);
                UpdaterRegistry.AddTrigger(EU4.GetUpdaterId(), ECF4, Element.GetChangeTypeElementAddition());
                UpdaterRegistry.AddTrigger(EU4.GetUpdaterId(), ECF4, Element.GetChangeTypeElementDeletion());
                UpdaterRegistry.AddTrigger(EU4.GetUpdaterId(), ECF4, Element.GetChangeTypeGeometry());
                UpdaterRegistry.AddTrigger(EU4.GetUpdaterId(), ECF4, Element.GetChangeTypeAny());

                // Subscribed last, so a failure in updater registration leaves no Idling handler
                // attached.
                _cachedUiCtrApp.Idling += new EventHandler<IdlingEventArgs>(idleHandler);

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                return Result.Failed;
            }


        }

        /// <summary>
        /// Builds fresh updater instances only to read their ids. Unregistering works only if each
        /// new instance reports the same id that was registered at startup.
        /// </summary>
        public Result OnShutdown(UIControlledApplication uiApp)
        {
            try
            {
                UpdaterRegistry.UnregisterUpdater(new ElementUpdater1(uiApp.ActiveAddInId).GetUpdaterId());
                UpdaterRegistry.UnregisterUpdater(new ElementUpdater2(uiApp.ActiveAddInId).GetUpdaterId());
                UpdaterRegistry.UnregisterUpdater(new ElementUpdater3(uiApp.ActiveAddInId).GetUpdaterId());
                UpdaterRegistry.UnregisterUpdater(new ElementUpdater4(uiApp.ActiveAddInId).GetUpdaterId());

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.ToString());
                return Result.Failed;
            }

        }

        private RibbonPanel CreateRibbonPanel()
        {
            try
            {
                // CreateRibbonTab throws when the tab already exists. The empty catch lets a
                // second run, or another add-in sharing the "AirFlow" tab, continue and reuse it.
                _cachedUiCtrApp.CreateRibbonTab("AirFlow");
            }
            catch
            {
            }


            // A new GUID as the internal panel name avoids clashing with an existing panel on the
            // same tab. Name and Title are then set for identification and display.
            RibbonPanel RP_admin = _cachedUiCtrApp.CreateRibbonPanel("AirFlow", Guid.NewGuid().ToString());
            RP_admin.Name = "AirFlow_ExtApp";
            RP_admin.Title = "AirFlow";

            // The "\r\n" splits the button label onto two lines. The last argument is the full
            // class name of the command that the button runs from this same assembly.
            PushButtonData PBD_MVHRselected = new PushButtonData("AirFlowtest", "Schedule\r\nSelected MVHRs", Assembly.GetExecutingAssembly().Location, "AirFlow.ExtCmd3");
            PushButton BTN_MVHRselected = RP_admin.AddItem(PBD_MVHRselected) as PushButton;
            BTN_MVHRselected.ToolTip = "Create Schedule for selected MVHR";
            BTN_MVHRselected.LargeImage = BmpImageSource("AirFlow.Resources.MVHRSel32.bmp");
            BTN_MVHRselected.Image = BmpImageSource("AirFlow.Resources.MVHRSel16.bmp");


            PushButtonData PBD_MVHRall = new PushButtonData("AirFlowtest2", "Schedule\r\nAll MVHRs", Assembly.GetExecutingAssembly().Location, "AirFlow.ExtCmd4");
            PushButton BTN_MVHRall = RP_admin.AddItem(PBD_MVHRall) as PushButton;
            BTN_MVHRall.ToolTip = "Create schedule for All MVHRs";
            BTN_MVHRall.LargeImage = BmpImageSource("AirFlow.Resources.AllMVHR32.bmp");
            BTN_MVHRall.Image = BmpImageSource("AirFlow.Resources.AllMVHR16.bmp");

            PushButtonData PBD_brk = new PushButtonData("AirFlowAddBrks", "Add Clips\r\nto Duct", Assembly.GetExecutingAssembly().Location, "AirFlow.Command7");
            PushButton BTN_brk = RP_admin.AddItem(PBD_brk) as PushButton;
            BTN_brk.ToolTip = "Add Clips to Duct";
            BTN_brk.LargeImage = BmpImageSource("AirFlow.Resources.AddClip32.bmp");
            BTN_brk.Image = BmpImageSource("AirFlow.Resources.AddClip16.bmp");

            PushButtonData PBD_help = new PushButtonData("AirFlowHelp", "Help", Assembly.GetExecutingAssembly().Location, "AirFlow.Command6");
            PushButton BTN_help = RP_admin.AddItem(PBD_help) as PushButton;
            BTN_help.ToolTip = "Help";
            BTN_help.LargeImage = BmpImageSource("AirFlow.Resources.help.bmp");
            // The help button uses one bitmap for both the large and small image.
            BTN_help.Image = BmpImageSource("AirFlow.Resources.help.bmp");

            return RP_admin;
        }

        /// <summary>
        /// Reads a BMP embedded in this assembly under its manifest resource name (namespace plus
        /// folder plus file) and returns its first frame. BitmapCacheOption.Default decodes lazily
        /// from the stream, so the stream is left open rather than disposed here.
        /// </summary>
        private ImageSource BmpImageSource(string embeddedPath)
        {
            Stream stream = GetType().Assembly.GetManifestResourceStream(embeddedPath);
            BmpBitmapDecoder decoder = new BmpBitmapDecoder(
              stream,
              BitmapCreateOptions.PreservePixelFormat,
              BitmapCacheOption.Default);

            ImageSource source = decoder.Frames[0];
            return source;
        }
    }

}
