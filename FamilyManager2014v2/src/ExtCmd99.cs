/*
 * Ribbon command that publishes the current Revit application, its command data and the active
 * document through the shared MyVars1 singleton so other code can reach them.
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
    public class ExtCmd99 : IExternalCommand
    {
        /// <summary>
        /// Private, unlike the field in ExtCmd; the public accessors below throw until Execute has
        /// run once.
        /// </summary>
        static ExternalCommandData cachedCmdData;
        public static UIApplication CachedUiApp { get { return cachedCmdData.Application; } }
        public static Autodesk.Revit.ApplicationServices.Application CachedApp { get { return CachedUiApp.Application; } }
        public static Document CachedDoc { get { return CachedUiApp.ActiveUIDocument.Document; } }

        public Result Execute(ExternalCommandData cmdData, ref string msg, ElementSet elemSet)
        {
            cachedCmdData = cmdData;
            try
            {
                MyVars1.singleton.UIAPP = cachedCmdData.Application;
                MyVars1.singleton.COMMANDDATA = cachedCmdData;
                // With no document open this line throws, leaving UIAPP and COMMANDDATA already
                // updated but doc unchanged, and the command fails with the exception text.
                MyVars1.singleton.doc = cachedCmdData.Application.ActiveUIDocument.Document;

                return Result.Succeeded;
            }
            catch (Exception ex)
            {
                msg = ex.ToString();
                return Result.Failed;
            }
        }
    }
}
