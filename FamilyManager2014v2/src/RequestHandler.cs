#region Namespaces
using System;
using System.Linq;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
#endregion

namespace FamilyManager2014v2
{
    /// <summary>
    /// runs in Revit's context the requests Page1 raises through its ExternalEvent
    /// </summary>
    public class RequestHandler : IExternalEventHandler
    {
        private Request m_request = new Request();

        public Request Request
        {
            get { return m_request; }
        }

        public String GetName()
        {
            return "Family Manager v2";
        }

        public void Execute(UIApplication uiapp)
        {
            switch (Request.Take())
            {
                case RequestId.None:
                    {
                        return;
                    }
                case RequestId.Select:
                    {
                        PlaceFamily(uiapp);
                        break;
                    }
            }
        }

        /// <summary>
        /// loads the clicked family (once), lets the user pick a type where it has several, and places it
        /// </summary>
        void PlaceFamily(UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
            FamilySymbol symbol;

            using (Transaction tx = new Transaction(doc, "Load Family"))
            {
                tx.Start();

                Family family = new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>()
                    .FirstOrDefault(f => f.Name == MyVars1.singleton.FamilyName);
                if (family == null && !doc.LoadFamily(MyVars1.singleton.FamilyFolder, out family))
                {
                    TaskDialog.Show("Error", "File " + MyVars1.singleton.FamilyFolder + " could not be loaded.");
                    return;
                }

                FamilySymbol[] symbols = family.GetFamilySymbolIds().Select(id => doc.GetElement(id) as FamilySymbol).ToArray();
                MyVars1.singleton.Types = symbols.Select(s => s.Name).ToList();

                if (symbols.Length > 1)
                {
                    DialogTest dialog = new DialogTest(uiapp);
                    dialog.Location = MyVars1.singleton.mPoint;
                    dialog.ShowDialog();
                    symbol = symbols.First(s => s.Name == MyVars1.singleton.name);
                }
                else
                {
                    symbol = symbols[0];
                }

                tx.Commit();
            }

            try
            {
                uiapp.ActiveUIDocument.PromptForFamilyInstancePlacement(symbol);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // the user pressed ESC to end the placing
            }
        }
    }
}
