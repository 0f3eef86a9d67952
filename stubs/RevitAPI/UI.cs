// Stand-in for Autodesk Revit's UI API (Revit cannot be had here): the application and document the host hands
// to add-ins, commands, dialogs (printed), the ribbon, dockable panes and external events.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result
    {
        Failed = -1,
        Succeeded = 0,
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }

        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        /// <summary>the host's application, which external events run with</summary>
        internal static UIApplication Host;

        public UIApplication(Autodesk.Revit.ApplicationServices.Application application)
        {
            Application = application;
            Host = this;
        }

        public Autodesk.Revit.ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; private set; }

        public UIDocument OpenAndActivateDocument(string fileName)
        {
            ActiveUIDocument = new UIDocument(Application.OpenDocumentFile(fileName));
            return ActiveUIDocument;
        }

        public DockablePane GetDockablePane(DockablePaneId id)
        {
            return DockablePane.Registered.ContainsKey(id.Guid) ? DockablePane.Registered[id.Guid] : null;
        }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Autodesk.Revit.UI.Selection.Selection(this);
        }

        public Document Document { get; }
        public Autodesk.Revit.UI.Selection.Selection Selection { get; }
        public View ActiveView { get { return Document.ActiveView; } set { Document.ActiveView = value; } }

        /// <summary>places instances of the symbol at the user's next picked points until the user cancels (ESC)</summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            if (!familySymbol.IsActive)
            {
                familySymbol.Activate();
            }
            while (true)
            {
                Reference pick = Selection.NextPick(null);
                Document.Create.NewFamilyInstance(pick.GlobalPoint, familySymbol, Document.ActiveView, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
            }
        }
    }

    public enum TaskDialogIcon
    {
        TaskDialogIconWarning = 1,
    }

    public enum TaskDialogResult
    {
        Close = 8,
    }

    /// <summary>a dialog box; here it prints its title and text</summary>
    public class TaskDialog
    {
        public TaskDialog(string title) { Title = title; }

        public string Title { get; }
        public string MainInstruction { get; set; }
        public TaskDialogIcon MainIcon { get; set; }

        public TaskDialogResult Show()
        {
            // Only the title and main instruction are printed and Close is always returned; Revit
            // shows a modal dialog and returns the button the user chose.
            Console.WriteLine("[TaskDialog] " + Title + ": " + MainInstruction);
            return TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            return new TaskDialog(title) { MainInstruction = mainInstruction }.Show();
        }
    }

    public class UIControlledApplication
    {
        internal readonly HashSet<string> Tabs = new HashSet<string>();

        public UIControlledApplication(AddInId activeAddInId) { ActiveAddInId = activeAddInId; }

        public AddInId ActiveAddInId { get; }

        /// <summary>
        /// Nothing in this stub raises Idling, while Revit raises it whenever it is idle.
        /// </summary>
        public event EventHandler<Autodesk.Revit.UI.Events.IdlingEventArgs> Idling;

        public void CreateRibbonTab(string tabName)
        {
            if (!Tabs.Add(tabName))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The tab " + tabName + " already exists.");
            }
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            // The tab name is ignored; Revit throws an ArgumentException when the tab does not
            // exist or already has a panel of that name.
            return new RibbonPanel { Name = panelName };
        }

        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
        {
            DockablePaneProviderData data = new DockablePaneProviderData();
            provider.SetupDockablePane(data);
            // The title and the control the provider sets are not used; Revit shows the control in
            // a pane captioned with the title.
            DockablePane.Registered[id.Guid] = new DockablePane();
        }
    }

    public class RibbonItemData
    {
    }

    public class PushButtonData : RibbonItemData
    {
        /// <summary>
        /// The arguments are dropped; Revit's button runs the named class from the named assembly
        /// and shows the text.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className) { }
    }

    public class RibbonItem
    {
        public string ToolTip { get; set; }
    }

    public class PushButton : RibbonItem
    {
        public System.Windows.Media.ImageSource Image { get; set; }
        public System.Windows.Media.ImageSource LargeImage { get; set; }
    }

    public class RibbonPanel
    {
        public string Name { get; set; }
        public string Title { get; set; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            return new PushButton();
        }
    }

    public class DockablePaneId
    {
        public DockablePaneId(Guid guid) { Guid = guid; }

        public Guid Guid { get; }
    }

    public enum DockPosition
    {
        Tabbed = 5,
    }

    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; }
        public DockablePaneId TabBehind { get; set; }
    }

    public class DockablePaneProviderData
    {
        public System.Windows.FrameworkElement FrameworkElement { get; set; }
        public DockablePaneState InitialState { get; set; } = new DockablePaneState();
    }

    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    public class DockablePane
    {
        internal static readonly Dictionary<Guid, DockablePane> Registered = new Dictionary<Guid, DockablePane>();

        /// <summary>
        /// Empty here; Revit shows the pane.
        /// </summary>
        public void Show() { }
    }

    public enum ExternalEventRequest
    {
        Accepted = 0,
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    /// <summary>an event an add-in raises from a modeless window; the host runs its handler with its application</summary>
    public class ExternalEvent
    {
        readonly IExternalEventHandler handler;

        ExternalEvent(IExternalEventHandler handler) { this.handler = handler; }

        public static ExternalEvent Create(IExternalEventHandler handler) { return new ExternalEvent(handler); }

        public ExternalEventRequest Raise()
        {
            // The handler runs at once, inside Raise; Revit only queues the request and calls the
            // handler later, when it can accept API calls.
            handler.Execute(UIApplication.Host);
            return ExternalEventRequest.Accepted;
        }
    }
}

namespace Autodesk.Revit.UI.DockablePanes
{
    public static class BuiltInDockablePanes
    {
        public static DockablePaneId PropertiesPalette { get; } = new DockablePaneId(new Guid("b9aad1a8-1c34-4ab9-8e45-c6a3b8bd4d5b"));
    }
}

namespace Autodesk.Revit.UI.Events
{
    public class IdlingEventArgs : EventArgs
    {
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType
    {
        Element = 1,
    }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    /// <summary>the user's picks: the host lists them (an element and a point) before it runs the command</summary>
    public class Selection
    {
        readonly UIDocument uiDocument;

        internal Selection(UIDocument uiDocument) { this.uiDocument = uiDocument; }

        /// <summary>the picks still to come; when none is left the user has pressed ESC</summary>
        public Queue<Reference> Picks { get; } = new Queue<Reference>();

        /// <summary>the next pick that the filter allows; those it refuses are passed over</summary>
        internal Reference NextPick(ISelectionFilter filter)
        {
            while (Picks.Count > 0)
            {
                Reference pick = Picks.Dequeue();
                Element e = uiDocument.Document.GetElement(pick);
                if (filter == null || (e != null && filter.AllowElement(e)))
                {
                    return pick;
                }
            }
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
        }

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            return NextPick(selectionFilter);
        }

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            List<Reference> picks = new List<Reference> { NextPick(selectionFilter) };
            while (Picks.Count > 0)
            {
                try
                {
                    picks.Add(NextPick(selectionFilter));
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                }
            }
            return picks;
        }
    }
}
