/*
 * Revit external application that reads ribbon labels and settings from Resources\Settings.ini
 * beside the assembly at startup. It builds a ribbon panel with one or two buttons bound to ExtCmd
 * and ExtCmd99 and registers Page1 as a dockable pane. Settings go into the shared MyVars1
 * singleton, while the pane id and the controlled application are kept in statics that ExtCmd and
 * the ribbon code read later. An ExternalEvent wrapping a RequestHandler is passed to the pane so
 * its modeless UI can ask Revit to run work in a valid API context. An Idling handler captures the
 * UIApplication once Revit goes idle.
 */
#region Namespaces
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;
#endregion

namespace FamilyManager2014v2
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExtApp : IExternalApplication
    {

        MyVars1 _MyVars;
        public MyVars1 MyVars { get { return _MyVars; } set { _MyVars = value; } }

        /// <summary>
        /// Set first in OnStartup; CreateRibbonPanel reads it, so it must be assigned before that
        /// call.
        /// </summary>
        public static UIControlledApplication _cachedUiCtrApp;
        /// <summary>
        /// Generated fresh at each startup, so the pane's id changes between sessions; ExtCmd looks
        /// the pane up through this field.
        /// </summary>
        public static DockablePaneId paneId;

        /// <summary>
        /// Stores the command data in the shared static and reports success. If reading the active
        /// document throws, for example with no document open, it returns Failed with a fixed
        /// message.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(
        ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            _cachedCmdData = commandData;            
            try
            {
                Document _currentDoc = commandData.Application.ActiveUIDocument.Document;
                UIDocument _currentUiDoc = commandData.Application.ActiveUIDocument;                
                
                // Must return a value
                return Result.Succeeded;
            }
            catch
            {
                // Return a failure result
                message = "Unexpected Exception thrown."; return Result.Failed;
            }
        }

        /// <summary>
        /// Revit passes its UIApplication as the sender of Idling. It is stored only the first
        /// time, and later calls change nothing while the handler stays subscribed.
        /// </summary>
        public void idleHandler(object sender, Autodesk.Revit.UI.Events.IdlingEventArgs e)
        {
            // gets global connection UI application
            if (MyVars1.singleton.UIAPP == null)
            {
                var uiapp = sender as Autodesk.Revit.UI.UIApplication;
                MyVars1.singleton.UIAPP = uiapp;
            }
        }

        public static UIApplication _cachedUiApp;
        public static ExternalCommandData _cachedCmdData;

        public Result OnStartup(UIControlledApplication uiCApp)
        {
            // Cached before the ribbon is built because CreateRibbonPanel uses this static rather
            // than a parameter.
            _cachedUiCtrApp = uiCApp;
            // Starts with no selected type name; DialogTest writes the user's pick here.
            MyVars1.singleton.name = "";

            try
            {
                // Create the ribbon panel in "standard" way                
                RibbonPanel ribbonPanel = this.CreateRibbonPanel();

                // prepare parameters for this third party external command
                RequestHandler handler = new RequestHandler();

                // global variable hold on this external command (Ext class) connected with ribbon
                ExternalEvent exEvent = ExternalEvent.Create(handler);

                // create a dockable control for this test
                Page1 page = new Page1(exEvent, handler);

                // register the dockable pane for the control            
                // DockablePaneId has to be defined in startup class (ExtApp in this case)
                paneId = new DockablePaneId(Guid.NewGuid());
                // Registration takes the fresh GUID, the pane title and the WPF page that supplies
                // the pane's content.
                uiCApp.RegisterDockablePane(paneId, "Family Manager v2", page);

                uiCApp.Idling += new EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs>(this.idleHandler);

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // Any failure during startup is shown with its full text, and Revit is told the
                // add-in failed to start.
                System.Windows.MessageBox.Show(ex.ToString());
                return Result.Failed;
            }
        }

        public Result OnShutdown(UIControlledApplication uiApp)
        {
            try
            {
                // Returns Succeeded without further work.
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.ToString());
                return Result.Failed;
            }
        }

        /// <summary>
        /// Reads every label and setting before touching the ribbon, so MyVars1 holds ImgType,
        /// DocType, HideMnu and FamilyPathSet even if ribbon creation then throws.
        /// </summary>
        RibbonPanel CreateRibbonPanel()
        {
            string path = _InstallPath();           
            Inifile ini = new Inifile(path + @"\Resources\Settings.ini");
            string tabname = ini.IniReadValue("Names", "Tab");
            string title  = ini.IniReadValue("Names", "Title");
            string button0 = ini.IniReadValue("Names", "Button0");
            string button2 = ini.IniReadValue("Names", "Button2");
            string tooltip0 = ini.IniReadValue("Names", "Button0desc");
            string tooltip2 = ini.IniReadValue("Names", "Button2desc");
            string single = ini.IniReadValue("Settings", "Single");
            MyVars1.singleton.ImagType = ini.IniReadValue("Settings", "ImgType");            
            MyVars1.singleton.DocType = ini.IniReadValue("Settings", "DocType");
            MyVars1.singleton.HideMnu = ini.IniReadValue("Settings", "HideMnu");
            // set a family path
            if (ini.IniReadValue("Settings", "FamilyPathSet") == "")
            {
                // An empty FamilyPathSet entry means the install folder is used as the family
                // path.
                MyVars1.singleton.FamilyPathSet = path;
            }
            else
            {
                MyVars1.singleton.FamilyPathSet = ini.IniReadValue("Settings", "FamilyPathSet");
            }

            // Create the Ribbon panel
            // Ribbon tab Name
            try
            {
                 // CreateRibbonTab throws when a tab with this name already exists, for instance
                 // one made by another add-in. The empty catch lets the panel go onto that
                 // existing tab.
                 _cachedUiCtrApp.CreateRibbonTab(tabname);
            }
            catch
            {
 
            }  
            // The panel gets a new unique id as its name
            RibbonPanel ribbonPanel = _cachedUiCtrApp.CreateRibbonPanel(tabname, Guid.NewGuid().ToString());

            // Set the panel Internal name
            ribbonPanel.Name = "Pridara_FamilyManager2014v2_ExtApp";

            // Set the panel Name that will be shown in UI
            ribbonPanel.Title = title;

            // Add a new Push Button to the Panel
            if (single == "True")
            {
                // The comparison is exact and case-sensitive: only Single=True gives one button,
                // while "true", an empty entry or any other value takes the two-button branch
                // below. Revit resolves the class name inside the assembly file at
                // Assembly.Location.
                PushButtonData buttonData = new PushButtonData(button0,            // Internal name for the PushButton                                    
                                                               button0,            // Name on PushButton
                                                               MethodBase.GetCurrentMethod().DeclaringType.Assembly.Location,
                                                               "FamilyManager2014v2." + "ExtCmd");

                // AddItem returns a RibbonItem, so the cast recovers the PushButton needed to set
                // ToolTip and LargeImage.
                PushButton pushButton = ribbonPanel.AddItem(buttonData) as PushButton;

                // Set tooltip
                pushButton.ToolTip = tooltip0;

                pushButton.LargeImage = PngImageSourceFromFile("Family Manager.png",path);
            }
            else
            {
                
                PushButtonData buttonData = new PushButtonData(button0,            // Internal name for the PushButton                                    
                                                               button0,            // Name on PushButton
                                                               MethodBase.GetCurrentMethod().DeclaringType.Assembly.Location,
                                                               "FamilyManager2014v2." + "ExtCmd");

                PushButton pushButton = ribbonPanel.AddItem(buttonData) as PushButton;

                // Set tooltip
                pushButton.ToolTip = tooltip0;
                
                pushButton.LargeImage = PngImageSourceFromFile("Family Manager.png", path);

                // Add a new 2nd Push Button to the Panel

                PushButtonData buttonData2 = new PushButtonData(button2,            // Internal name for the PushButton                                    
                                                                button2,            // Name on PushButton
                                                                MethodBase.GetCurrentMethod().DeclaringType.Assembly.Location,
                                                                "FamilyManager2014v2." + "ExtCmd99");

                // The second button runs ExtCmd99 and uses a BMP icon, read with
                // BmpImageSourceFromFile rather than the PNG loader.
                PushButton pushButton2 = ribbonPanel.AddItem(buttonData2) as PushButton;

                // Set tooltip
                pushButton2.ToolTip = tooltip2;

                // ImageSource
                pushButton2.LargeImage = BmpImageSourceFromFile("ExtCmd232x32.bmp",path);

            }

            return ribbonPanel;
        }

        // Loads a bmp image embedded as a resource of this assembly.
        System.Windows.Media.ImageSource BmpImageSource(string embeddedPath)
        {
            // embeddedPath must be the full manifest resource name; for an unknown name the stream
            // is null and the decoder constructor throws.
            System.IO.Stream stream = GetType().Assembly.GetManifestResourceStream(embeddedPath);

            BmpBitmapDecoder bmpDecoder = new BmpBitmapDecoder(
              stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);

            ImageSource source = bmpDecoder.Frames[0];

            return source;
        }

        // Loads a bmp file from the Resources folder.
        System.Windows.Media.ImageSource BmpImageSourceFromFile(string sSrcFile, string inipath)
        {
            using System.IO.Stream stream = System.IO.File.Open(inipath + @"\Resources\" + sSrcFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);

            // OnLoad decodes the whole image now, so the using declaration can close the file when
            // the method returns without emptying the returned frame.
            BmpBitmapDecoder bmpDecoder = new BmpBitmapDecoder(
              stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);            

            ImageSource source = bmpDecoder.Frames[0];

            return source;
        }

        System.Windows.Media.ImageSource PngImageSourceFromFile(string sSrcFile, string inipath)
        {
            using System.IO.Stream stream = System.IO.File.Open(inipath + @"\Resources\" + sSrcFile, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None);

            // BitmapDecoder.Create chooses the decoder from the file's content, and OnLoad reads
            // the image fully before the stream is disposed at method exit.
            var bmpDecoder = BitmapDecoder.Create(
               stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
 
            var bitmapFrame = bmpDecoder.Frames.First();
            // Freezing makes the frame immutable, so threads other than the one that loaded it can
            // use it.
            bitmapFrame.Freeze();
 
            return bitmapFrame;
        }

        public static String _InstallPath()
        {
            string path = "";
            // CodeBase is a file URI; after GetDirectoryName it reads like file:\C:\Addins\FM, and
            // stripping the prefix leaves C:\Addins\FM. A result without that prefix is returned
            // as it is.
            path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            if (path.StartsWith(@"file:\"))
                path = path.Substring(@"file:\".Length);
            return path;     
        }
    }
}
