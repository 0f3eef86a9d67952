/*
 * Runs each AirFlow updater once on the default model with chosen added or modified element ids,
 * then checks the part numbers, catalogue values, clips and insulation it leaves. Execute is
 * called directly, so no updater is registered. An empty Printed shows that no dialog was raised.
 * The ids refer to elements of the model file: 200 is a duct carrying clips 400 and 401, 205 to
 * 208 are bends and fittings, 203 and 204 are a flexible duct and bend, and 210 is a duct marked
 * DeleteLater.
 */
using System;
using System.Linq;
using AirFlow;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Xunit;

namespace Tests
{
    public class AirFlowUpdaterTests
    {
        /// <summary>
        /// A fresh GUID is made per run. The updaters here are only constructed with it, never
        /// registered.
        /// </summary>
        static readonly AddInId AddIn = new AddInId(Guid.NewGuid());

        /// <summary>the clips of duct 200 other than those of the model file, of clip 400's own type</summary>
        static FamilyInstance[] NewClips(AirFlowModel m)
        {
            // Clips are found by the instance name "Insulated" and the duct accessory category.
            // Ids above 500 leave out 400, 401 and the rest of the model file.
            return m.Instances("Insulated").Where(e => e.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctAccessory && e.Id.IntegerValue > 500).ToArray();
        }

        [Fact]
        public void FittingUpdaterSetsPartNumbersAndTheCatalogueValues()
        {
            AirFlowModel m = new AirFlowModel();
            // 205 is passed along with the others to show that a semi-rigid bend is passed over
            // while 206, 207 and 208 are filled from the catalogue.
            m.Update(new ElementUpdater1(AddIn), added: new[] { 205, 206, 207, 208 });

            Assert.Equal("", m.Printed);
            // Text reads numbers formatted, so GasketSeal comes back as "1" and Socket Length as
            // "40 mm".
            Assert.Equal(new[] { "90000401", "Round T-piece 125/125/75mm", "T-pieces", "1", "40 mm" },
                new[] { "ModelReference", "ModelLabel", "Category", "GasketSeal", "Socket Length" }.Select(n => AirFlowModel.Text(m[206], n)));
            Assert.Equal("90000301", AirFlowModel.Text(m[207], "ModelReference"));
            Assert.Equal(new[] { "90000501", "0", "30 mm" }, new[] { "ModelReference", "GasketSeal", "Socket Length" }.Select(n => AirFlowModel.Text(m[208], n)));
            // a semi-rigid bend is counted as duct, so it gets no part number of its own
            Assert.Equal("", AirFlowModel.Text(m[205], "ModelReference"));
        }

        [Fact]
        public void InsulatedFittingTakesTheInsulatedCatalogue()
        {
            AirFlowModel m = new AirFlowModel();
            // Adds 25 mm of insulation, converted to feet (304.8 mm each), with type id 5 before
            // the update. This turns 207's part number from 90000301 into 90000302.
            DuctInsulation.Create(m.Doc, new ElementId(207), new ElementId(5), 25 / 304.8);
            m.Update(new ElementUpdater1(AddIn), added: new[] { 207 });

            Assert.Equal("90000302", AirFlowModel.Text(m[207], "ModelReference"));
        }

        [Fact]
        public void AccessoryUpdaterMovesAClipOntoItsMovedDuct()
        {
            AirFlowModel m = new AirFlowModel();
            // The duct is first moved 1 ft up, and then clip 400 on it is reported as modified.
            m[200].Location.Move(new XYZ(0, 0, 1));
            m.Update(new ElementUpdater3(AddIn), modified: new[] { 400 });

            // The old clip is deleted and a new one is made, rather than the old one being moved
            // in place.
            Assert.Null(m[400]);
            FamilyInstance clip = Assert.Single(NewClips(m));
            // The offset is measured from the duct's moved start (2, 0, 2) to (5, 0, 1), giving
            // √10 ≈ 3.16 ft, and the new clip sits that far along the raised axis.
            double offset = new XYZ(2, 0, 2).DistanceTo(new XYZ(5, 0, 1));
            Assert.Equal(offset, clip.LookupParameter("EndOffset").AsDouble(), 9);
            Assert.Equal(0, ((LocationPoint)clip.Location).Point.DistanceTo(new XYZ(2 + offset, 0, 2)), 9);
            Assert.Equal("duct-200", clip.LookupParameter("ParentElementIdFlue").AsString());
        }

        [Fact]
        public void DuctUpdaterReplacesTheDuctsClipsAndRemovesThoseMarkedDeleteLater()
        {
            AirFlowModel m = new AirFlowModel();
            // Only the duct is reported, yet both of its clips are replaced by one new clip, and
            // duct 210 is removed as well.
            m.Update(new ElementUpdater2(AddIn), modified: new[] { 200 });

            Assert.Equal("", m.Printed);
            Assert.Null(m[400]);
            Assert.Null(m[401]);
            Assert.Null(m[210]);    // a duct marked DeleteLater
            FamilyInstance clip = Assert.Single(NewClips(m));
            // An EndOffset of 3 ft from the duct start at x 2 gives the point (5, 0, 1) on the
            // axis.
            Assert.Equal(3, clip.LookupParameter("EndOffset").AsDouble(), 9);
            Assert.Equal(0, ((LocationPoint)clip.Location).Point.DistanceTo(new XYZ(5, 0, 1)), 9);
            // the families the commands place are loaded
            Assert.NotNull(Command7.FindElementByName(m.Doc, typeof(Family), "CADS_AirFlow_Counter"));
        }

        [Fact]
        public void FlexDuctUpdaterInsulatesTheFlexibleDuctAndNumbersTheFlexibleBend()
        {
            AirFlowModel m = new AirFlowModel();
            // Both ids are passed as added: the flexible duct 203 gets insulation, a part number
            // and a label, and the bend 204 gets its own part number and label.
            m.Update(new ElementUpdater4(AddIn), added: new[] { 203, 204 });

            Assert.Equal("", m.Printed);
            // Single finds the one insulation hosted by 203 and fails the test if there is none or
            // more than one.
            DuctInsulation insulation = new FilteredElementCollector(m.Doc).OfClass(typeof(DuctInsulation)).Cast<DuctInsulation>().Single(i => i.HostElementId.IntegerValue == 203);
            Assert.Equal("Airflow Aluminium Insulation", insulation.Name);
            Assert.Equal("90000252", AirFlowModel.Text(m[203], "ModelReference"));
            Assert.Equal("Airflex 102mm insulated aluminium flexible duct 10m", AirFlowModel.Text(m[203], "ModelLabel"));
            Assert.Equal("90000261", AirFlowModel.Text(m[204], "ModelReference"));
            Assert.Equal("204 x 60 Flexible Horizontal Bend", AirFlowModel.Text(m[204], "ModelLabel"));
        }
    }
}
