/*
 * Passes every added element id, and then every modified element id, to
 * ElementUpdater1.stuffitfitting, then regenerates the document once. Unlike the duct updaters, it
 * neither checks for an active view nor calls ExtApp.CheckDependants. It has no Count guard, so an
 * empty collection just skips its loop.
 */
using System;
using System.Collections.Generic;


using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

using System.Windows;
using System.Windows.Interop;

using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Windows.Forms;


namespace AirFlow
{
    public class ElementUpdater3 : IUpdater
    {
        AddInId mAddinId;
        UpdaterId mUpdaterId;
        public ElementUpdater3(AddInId id)
        {
            this.mAddinId = id;
            // This fixed Guid, with the add-in id, gives the updater an identity distinct from the
            // other updaters' Guids.
            this.mUpdaterId = new UpdaterId(mAddinId, new System.Guid("df78783a-6a39-478a-9577-a038aebbe174"));
        }



        public void Execute(UpdaterData data)
        {
            Document doc = data.GetDocument();


            ICollection<ElementId> eid = data.GetAddedElementIds();



            foreach (ElementId id in eid)
            {


                ElementUpdater1.stuffitfitting(id, doc);







            }

            eid = data.GetModifiedElementIds();

            // Modified ids get only stuffitfitting; there is no Command7.UpdateclipsReal pass
            // here.
            foreach (ElementId id in eid)
            {


                ElementUpdater1.stuffitfitting(id, doc);



            }









            doc.Regenerate();



        }

        public string GetAdditionalInformation()
        {
            String Addinfo = "ElementUpdater3";
            return Addinfo;
        }

        public ChangePriority GetChangePriority()
        {
            ChangePriority cp = ChangePriority.MEPAccessoriesFittingsSegmentsWires;
            return cp;
        }

        public UpdaterId GetUpdaterId()
        {
            UpdaterId uid = this.mUpdaterId;
            return uid;
        }

        public string GetUpdaterName()
        {
            String Addinfo = "ElementUpdater3";
            return Addinfo;
        }





    }
}
