/*
 * Handles Revit updater calls for added and modified elements by running stuffitduct on each one.
 * stuffitduct reloads AirFlow.xml from the assembly's folder. It adds or strips an "Insulated "
 * prefix on the element's type name, depending on whether any DuctInsulation in the document is
 * hosted on it. It then looks up a catalog item by that name and the size as rewritten by
 * SORTSIZE. Modified elements also go through Command7.UpdateclipsReal, and Execute ends with one
 * document regeneration.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

using System.Windows;
using System.Windows.Interop;

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;


namespace AirFlow
{
    public class ElementUpdater2 : IUpdater
    {

        AddInId mAddinId;
        UpdaterId mUpdaterId;
        public ElementUpdater2(AddInId id)
        {
            this.mAddinId = id;
            // The Guid combined with the add-in id is the identity GetUpdaterId returns; Revit
            // keys the updater by this pair, so changing the Guid makes it a different updater.
            this.mUpdaterId = new UpdaterId(mAddinId, new System.Guid("df78983a-6a39-478a-9577-b238aebbe164"));
        }

        public void Execute(UpdaterData data)
        {
            Document doc = data.GetDocument();
            // Without an active view the call returns before ExtApp.CheckDependants or any element
            // processing runs.
            if (doc.ActiveView == null)
            {
                return;
            }

            ExtApp.CheckDependants(doc);
            ICollection<ElementId> eid = data.GetAddedElementIds();


            if (eid.Count > 0)
            {
                foreach (ElementId id in eid)
                {


                    ElementUpdater2.stuffitduct(id, doc);



                }

            }


            // Modified elements get the same stuffitduct pass as added ones, followed by
            // Command7.UpdateclipsReal, in that order per element.
            eid = data.GetModifiedElementIds();

            if (eid.Count > 0)
            {
                foreach (ElementId id in eid)
                {
                    ElementUpdater2.stuffitduct(id, doc);
                    Command7.UpdateclipsReal(id, doc);






                }
            }





            // One regeneration after all elements are handled rather than one per element.
            doc.Regenerate();


        }

        public string GetAdditionalInformation()
        {
            String Addinfo = "ElementUpdater2";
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
            String Addinfo = "ElementUpdater2";
            return Addinfo;
        }

        /// <summary>
        /// Rewrites substrings only: every "ø" becomes "D" and the listed dimension pairs are
        /// reordered so the larger value leads. For example, "60x204" becomes "204x60" and "ø160"
        /// becomes "D160"; any other size passes through unchanged.
        /// </summary>
        public static String SORTSIZE(String size)
        {

            size = size.Replace("ø", "D");
            size = size.Replace("60x204", "204x60");
            size = size.Replace("90x220", "220x90");
            size = size.Replace("54x110", "110x54");
            size = size.Replace("51/115", "115/51");
            return size;


        }

        public static void stuffitduct(ElementId id, Document doc)
        {


            XmlDocument xmlDoc = new XmlDocument();
            String xmlpath = "";
            String ExecutingPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            xmlpath = Path.Combine(ExecutingPath, "AirFlow.xml");
            // Removes a "file:\" prefix, if present, so File.Exists receives a plain path.
            xmlpath = xmlpath.Replace(@"file:\", "");

            // The XML is read from disk on every call, so once per element; when the file is
            // missing a message box appears and the element is left untouched.
            if (System.IO.File.Exists(xmlpath))
            {
                xmlDoc.Load(xmlpath);
            }
            else
            {
                System.Windows.Forms.MessageBox.Show(xmlpath + " not found - Aborting.");
                return;
            }

            Element element = doc.GetElement(id);
            string newname = element.Name;
            string pno = "Unknown";
            string desc = "Unknown";
            string unit = "n/a";
            string schix = "";
            bool foundtype = false;
            Parameter mref = element.LookupParameter("ModelReference");
            Parameter mlabel = element.LookupParameter("ModelLabel");


            // Elements lacking a ModelReference parameter, or whose parameter is read-only, are
            // skipped with no message.
            if (mref != null)
            {





                if (!mref.IsReadOnly)
                {


                    Element elementType = element.Document.GetElement(element.GetTypeId());

                    //Get Value of a specific parameter from the element:

                    string size = element.get_Parameter(BuiltInParameter.RBS_CALCULATED_SIZE).AsString();

                    // foundtype becomes true when any DuctInsulation in the document is hosted on
                    // this element; every insulation is scanned, with no early exit.
                    FilteredElementCollector collector = new FilteredElementCollector(doc).OfClass(typeof(DuctInsulation));
                    foreach (DuctInsulation wallInsulation in collector)
                    {


                        if (wallInsulation.HostElementId == element.Id)
                        {
                            foundtype = true;
                        }


                    }
                    // Names over 10 characters lose a leading "Insulated " when uninsulated, and
                    // gain it when insulated and missing it. Names of 10 characters or fewer are
                    // always prefixed when insulated and left alone otherwise. For example, an
                    // insulated "Rect Duct" becomes "Insulated Rect Duct".
                    if (foundtype == false)
                    {

                        if (newname.Length > 10)
                        {
                            if (newname.Substring(0, 10) == "Insulated ")
                            {
                                newname = newname.Substring(10, newname.Length - 10);
                            }


                        }
                    }
                    else
                    {
                        if (newname.Length > 10)
                        {
                            if (newname.Substring(0, 10) != "Insulated ")
                            {
                                newname = "Insulated " + newname;
                            }


                        }
                        else
                        {
                            newname = "Insulated " + newname;
                        }
                    }

                    size = ElementUpdater2.SORTSIZE(size);

                    // The catalog is matched by its name attribute, and the item under it by its
                    // Size attribute, using the adjusted name and the SORTSIZE result.
                    XmlNode Categories = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name=\"" + newname + "\"]");

                    XmlNode itemNode = xmlDoc.DocumentElement.SelectSingleNode("//catalogs/catalog[@name=\"" + newname + "\"]/item[@Size='" + size + "']");





                    // A non-null itemNode lies under the same catalog path, so Categories is
                    // non-null here too.
                    if (itemNode != null)
                    {
                        schix = Categories.Attributes["SchIdx"].Value;

                    }
                    else
                    {
                        // The message shows the adjusted name and size that were searched for,
                        // with the element's own name in the title.
                        System.Windows.Forms.MessageBox.Show("Type name - " + newname + "\nSize - " + size + "\nNot found in XML.", "Pridara Error - " + element.Name);
                    }



                }
            }
        }
    }
}
