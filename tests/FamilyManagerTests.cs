/*
 * Tests the FamilyManager add-in's Select request, its INI helper and its second command against a
 * model folder made for each test. OpenModel writes a one-view model and a Desk family file side
 * by side, opens the model and points the shared MyVars1.singleton at the family. Every test
 * therefore relies on that static state being set again before it runs. Click queues points as
 * picks, then makes and executes a Select request through a new RequestHandler.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using FamilyManager2014v2;
using Xunit;

namespace Tests
{
    public class FamilyManagerTests
    {
        /// <summary>a model with one view and, beside it, the family Desk with one type</summary>
        static UIApplication OpenModel()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "model.rvt"), "<model><view id=\"1\" name=\"Level 1\" active=\"true\"/></model>");
            File.WriteAllText(Path.Combine(dir, "Desk.rfa"), "<family category=\"OST_GenericModel\"><type name=\"Desk\"/></family>");
            UIApplication uiapp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            uiapp.OpenAndActivateDocument(Path.Combine(dir, "model.rvt"));
            // These settings sit on a static singleton that each test overwrites. The assembly's
            // disabled parallel runs keep tests from clashing over it.
            MyVars1.singleton.FamilyName = "Desk";
            MyVars1.singleton.FamilyFolder = Path.Combine(dir, "Desk.rfa");
            return uiapp;
        }

        static void Click(UIApplication uiapp, params XYZ[] picks)
        {
            foreach (XYZ p in picks)
            {
                // The references carry no element, only a point.
                uiapp.ActiveUIDocument.Selection.Picks.Enqueue(new Reference(null) { GlobalPoint = p });
            }
            // A new handler is made per click, so the request is made and executed within one
            // call.
            RequestHandler handler = new RequestHandler();
            handler.Request.Make(RequestId.Select);
            handler.Execute(uiapp);
        }

        [Fact]
        public void SelectLoadsTheFamilyOnceAndPlacesAtThePickedPoint()
        {
            UIApplication uiapp = OpenModel();
            Document doc = uiapp.ActiveUIDocument.Document;
            // Two clicks must load the family only once and place one desk at each point. A second
            // load would show up as a second Family.
            Click(uiapp, new XYZ(1, 2, 0));
            Click(uiapp, new XYZ(3, 4, 0));

            Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(Family)));
            // Types is expected to list the single type name of the loaded family.
            Assert.Equal(new[] { "Desk" }, MyVars1.singleton.Types);
            XYZ[] placed = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Select(e => ((LocationPoint)e.Location).Point).ToArray();
            Assert.Equal(2, placed.Length);
            // The instances are compared in the order they were placed.
            Assert.True(placed[0].IsAlmostEqualTo(new XYZ(1, 2, 0)) && placed[1].IsAlmostEqualTo(new XYZ(3, 4, 0)));
        }

        [Fact]
        public void SelectOfAFamilyFileThatCannotBeLoadedPlacesNothing()
        {
            UIApplication uiapp = OpenModel();
            // Missing.rfa is never written, so the family cannot be loaded and the test expects no
            // instance to be placed.
            MyVars1.singleton.FamilyFolder = Path.Combine(Path.GetDirectoryName(uiapp.ActiveUIDocument.Document.PathName), "Missing.rfa");
            MyVars1.singleton.FamilyName = "Missing";
            Click(uiapp, new XYZ(1, 2, 0));

            Assert.Empty(new FilteredElementCollector(uiapp.ActiveUIDocument.Document).OfClass(typeof(FamilyInstance)));
        }

        [Fact]
        public void IniWriteValueChangesOneKeyAndKeepsTheRest()
        {
            string path = Path.GetTempFileName();
            // The file has two sections, and FamilyPathSet has an empty value.
            File.WriteAllText(path, "[Settings]\nImgType=.png\nFamilyPathSet=\n\n[Branding]\nPhone=123\n");
            Inifile ini = new Inifile(path);
            // The three writes overwrite an existing key, add a new key to an existing section,
            // and add a section not yet in the file.
            ini.IniWriteValue("Settings", "FamilyPathSet", "/families");
            ini.IniWriteValue("Settings", "HideMnu", "true");
            ini.IniWriteValue("Names", "Tab", "Families");

            Assert.Equal("/families", ini.IniReadValue("Settings", "FamilyPathSet"));
            Assert.Equal("true", ini.IniReadValue("Settings", "HideMnu"));
            Assert.Equal("Families", ini.IniReadValue("Names", "Tab"));
            // Untouched keys in both existing sections survive the writes.
            Assert.Equal(".png", ini.IniReadValue("Settings", "ImgType"));
            Assert.Equal("123", ini.IniReadValue("Branding", "Phone"));
            // A missing key reads as an empty string.
            Assert.Equal("", ini.IniReadValue("Branding", "Website"));
        }

        [Fact]
        public void SecondButtonConnectsToTheActiveDocument()
        {
            UIApplication uiapp = OpenModel();
            string msg = "";
            // ExtCmd99 is expected to store the UIApplication and its active document on the
            // singleton. Assert.Same checks that these are the very same instances.
            Assert.Equal(Result.Succeeded, new ExtCmd99().Execute(new ExternalCommandData(uiapp), ref msg, new ElementSet()));
            Assert.Same(uiapp, MyVars1.singleton.UIAPP);
            Assert.Same(uiapp.ActiveUIDocument.Document, MyVars1.singleton.doc);
        }
    }
}
