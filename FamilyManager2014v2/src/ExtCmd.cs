/*
 * Ribbon command that brings up the dockable pane registered at startup, looked up by the id
 * ExtApp stored in its static paneId.
 */
#region Namespaces
using System;
using System.Windows;


using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
#endregion

namespace FamilyManager2014v2
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class ExtCmd : IExternalCommand
    {
        /// <summary>
        /// The static accessors below read through this field, so they work only after Execute has
        /// run at least once, and they then reflect the latest call's data.
        /// </summary>
        public static ExternalCommandData _cachedCmdData;
        public static UIApplication CachedUiApp { get { return _cachedCmdData.Application; } }
        public static Autodesk.Revit.ApplicationServices.Application CachedApp { get { return CachedUiApp.Application; } }
        public static Document CachedDoc { get { return CachedUiApp.ActiveUIDocument.Document; } }

        public Result Execute(ExternalCommandData cmdData, ref string msg, ElementSet elemSet)
        {
            _cachedCmdData = cmdData;
            try
            {
                DockablePane myDockablePane = CachedUiApp.GetDockablePane(ExtApp.paneId);                
                if (myDockablePane != null)
                {
                    myDockablePane.Show();
                }
                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                // The full exception text goes back to Revit as the failure message.
                msg = ex.ToString();
                return Result.Failed;
            }
        }
    }
}
