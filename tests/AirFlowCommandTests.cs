/*
 * Runs the AirFlow commands against a model opened through AirFlowModel and checks what they leave
 * behind: counter instances, the active view, the exported workbook, placed clips and printed
 * dialog text. Each test queues any picks first, then runs a command and reads the results back.
 * Counters() turns each placed counter into mark, part number and quantity, so the expected lists
 * fix both what was counted and the order in which the counters are collected. Picks that a
 * command's filter refuses are passed over, and the next queued pick is used.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AirFlow;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using OfficeOpenXml;
using Xunit;

namespace Tests
{
    public class AirFlowCommandTests
    {
        [Fact]
        public void ScheduleSelectedMvhrCountsItsNetworkAndWritesTheSchedule()
        {
            // The default model is copied into a fresh temporary folder, so the workbook this run
            // writes lands beside that copy.
            AirFlowModel m = new AirFlowModel();
            m.Pick(102, 40, -5, 0);     // a unit whose maker is not given: refused by the filter
            m.Pick(100, 0, 0, 0);       // its drain is a piping system beside its duct system

            // Run fails the test itself if the command hands back a message, so only the result
            // needs checking here.
            Assert.Equal(Result.Succeeded, m.Run(new ExtCmd3()));
            List<string> counters = m.Counters();
            // The comparison is element by element, so the order of the counters matters as much
            // as their content.
            Assert.Equal(new[]
            {
                "M1 90000801 1",    // the MVHR's control
                "M1 Unknown 4",     // fittings still without a part number
                "M1 90000481 1",    // two clips: one pack of ten
                "M1 90000101 1",    // semi-rigid duct and its bend, 3.9 m: one 10 m coil
                "M1 90000206 2",    // insulated rigid duct, 7 m and 10 %: two 3 m lengths,
                "M1 90000204 2",    // two 1 m lengths
                "M1 90000210 3",    // and a connector for each length cut
                "M1 90000203 1",    // wrapped rigid duct, 2.2 m: one 3 m length,
                "M1 90000702 1",    // its wrap
                "M1 90000710 1",    // and tape
                "M1 90000251 1",    // flexible duct, 10 m: one length and no coupler
            }, counters);
            // The command is expected to leave the schedule view active.
            Assert.Equal("AirFlow Schedule", m.Doc.ActiveView.Name);

            // The workbook is looked for beside the opened copy and is named by the document
            // title, a space and the schedule name.
            string xlsx = Path.Combine(Path.GetDirectoryName(m.Doc.PathName), "AirFlowTest AirFlow Schedule.xlsx");
            using (ExcelPackage package = new ExcelPackage(new FileInfo(xlsx)))
            {
                ExcelWorksheet ws = package.Workbook.Worksheets["AirFlow Schedule"];
                Assert.Equal(new[] { "MVHR Mark", "ModelReference", "ModelLabel", "Category", "Quantity", "Actual Quantity" }, Enumerable.Range(1, 6).Select(c => ws.Cells[1, c].Text));
                // There is one header row plus one row per counter, so 11 counters end the sheet
                // on row 12.
                Assert.Equal(counters.Count + 1, ws.Dimension.End.Row);
                // Row 6 holds the fifth counter, the insulated rigid duct: 2 lengths ordered, and
                // an Actual Quantity of 7.7, which is the 7 m run plus 10 %.
                Assert.Equal(new[] { "M1", "90000206", "Round 125mm insulated rigid duct 3m", "Duct", "2", "7.7" }, Enumerable.Range(1, 6).Select(c => ws.Cells[6, c].Text));
            }
        }

        [Fact]
        public void ScheduleAllMvhrsTakesEveryAirFlowMvhrAndReplacesTheLastCounters()
        {
            AirFlowModel m = new AirFlowModel();

            // The command runs twice, and the count must still be 14 rather than doubled, so the
            // second run replaces the first run's counters.
            Assert.Equal(Result.Succeeded, m.Run(new ExtCmd4()));
            Assert.Equal(Result.Succeeded, m.Run(new ExtCmd4()));
            List<string> counters = m.Counters();
            Assert.Equal(14, counters.Count);
            // the oval duct of M2, 25 m and 10 %: a 20 m coil, a 10 m coil and one coupler
            Assert.Equal(new[] { "M2 90000105 1", "M2 90000104 1", "M2 90000120 1" }, counters.Where(c => c.StartsWith("M2")));
            // No counter carries the mark X1, so that unit is left out of the schedule.
            Assert.DoesNotContain(counters, c => c.StartsWith("X1"));
        }

        [Fact]
        public void GetequipRoundsARestNearerTheLongerLengthUpToIt()
        {
            // This minimal model holds one MVHR, mark M1, on system 50. The system's only member
            // is a 125 mm round rigid duct from x 0 to 16.4042 ft, which is 5 m.
            AirFlowModel m = new AirFlowModel("<model><family name=\"M\" category=\"OST_MechanicalEquipment\"><type name=\"T\">"
                + "<param name=\"Manufacturer\" value=\"AIRFLOW\"/></type><param name=\"Mark\" value=\"M1\"/></family>"
                + "<instance id=\"100\" family=\"M\" x=\"0\" y=\"0\" z=\"0\" systems=\"50\"/>"
                + "<duct id=\"200\" type=\"CADS_AIRFLOWdev_Round_Rigid\" size=\"125ø\" x1=\"0\" y1=\"0\" z1=\"0\" x2=\"16.4042\" y2=\"0\" z2=\"0\"/>"
                + "<system id=\"50\" name=\"S\" members=\"200\"/></model>");
            // The document is prepared before getequip is called directly, outside any command.
            ExtApp.CheckDependants(m.Doc);

            // The run needs 5.5 m. One 3 m length leaves 2.5 m, which is 0.5 from 3 m and 1.5 from
            // 1 m, so a second 3 m length is taken. That gives 2 lengths and 1 connector, one
            // fewer than the lengths, as with the 4 lengths and 3 connectors in the first test.
            Assert.True(ExtCmd3.getequip(new ElementId(100), m.Doc, m.UiApp));
            // 5 m and 10 %: one 3 m length, and the rest of 2.5 m is nearer 3 m than 1 m
            Assert.Equal(new[] { "M1 90000203 2", "M1 90000210 1" }, m.Counters());
        }

        [Fact]
        public void AddClipsPlacesAClipOnEachPickedDuctAndBendUntilEsc()
        {
            AirFlowModel m = new AirFlowModel();
            m.Pick(200, 4, 0.3, 1);     // the duct, 2.02 ft from its start
            m.Pick(500, 1, 1, 4);       // a control: refused by the filter
            m.Pick(205, 12.7, 0.3, 1);  // the bend, half way round

            // One run consumes all three picks, and only two clips result because the control is
            // refused.
            Assert.Equal(Result.Succeeded, m.Run(new Command7()));
            // Ids above 401 leave out the clips 400 and 401 from the model file, keeping only
            // those placed by this run.
            FamilyInstance[] clips = new FilteredElementCollector(m.Doc).OfCategory(BuiltInCategory.OST_DuctAccessory).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(e => e.Id.IntegerValue > 401).ToArray();
            Assert.Equal(2, clips.Length);

            // The duct starts at (2, 0, 1) and runs along x. The expected offset is the straight
            // distance from that start to the pick, √4.09 ≈ 2.02 ft, because the pick lies 0.3 ft
            // off the axis.
            double offset = new XYZ(2, 0, 1).DistanceTo(new XYZ(4, 0.3, 1));
            Assert.Equal(offset, clips[0].LookupParameter("EndOffset").AsDouble(), 9);
            Assert.Equal("duct-200", clips[0].LookupParameter("ParentElementIdFlue").AsString());
            // The clip sits on the duct axis at that distance from the start, not at the picked
            // point itself.
            Assert.Equal(0, ((LocationPoint)clips[0].Location).Point.DistanceTo(new XYZ(2 + offset, 0, 1)), 6);
            // The clip's X basis follows the duct direction.
            Assert.Equal(0, clips[0].GetTransform().BasisX.DistanceTo(XYZ.BasisX), 6);

            // On the bend, EndOffset is 0.5, matching the pick made half way round.
            Assert.Equal(0.5, clips[1].LookupParameter("EndOffset").AsDouble(), 9);
            // The bend is recorded by its UniqueId, whereas the duct's parent value above is the
            // string "duct-200".
            Assert.Equal(m[205].UniqueId, clips[1].LookupParameter("ParentElementIdFlue").AsString());
            // The expected point lies 1 ft from (12, 1, 1), at 12 + √0.5 and 1 − √0.5. The X basis
            // is expected along (1, 1, 0) normalised, square to that radius.
            Assert.Equal(0, ((LocationPoint)clips[1].Location).Point.DistanceTo(new XYZ(12 + System.Math.Sqrt(0.5), 1 - System.Math.Sqrt(0.5), 1)), 6);
            Assert.Equal(0, clips[1].GetTransform().BasisX.DistanceTo(new XYZ(1, 1, 0).Normalize()), 6);
        }

        [Fact]
        public void AddClipsUndoesAClipThatFailsAndEnds()
        {
            AirFlowModel m = new AirFlowModel();
            m.Pick(200, 12, 0, 1);      // the far end of the duct, where no clip can be turned
            m.Pick(200, 4, 0.3, 1);

            // The first pick cannot take a clip, so the run prints the error and stops before the
            // second pick, yet still returns Succeeded.
            Assert.Equal(Result.Succeeded, m.Run(new Command7()));
            Assert.Contains("Curve length is too small", m.Printed);
            Func<int> clips = () => new FilteredElementCollector(m.Doc).OfCategory(BuiltInCategory.OST_DuctAccessory).OfClass(typeof(FamilyInstance)).Count(e => e.Id.IntegerValue > 401);
            // No clip is left, so the clip that failed was undone rather than kept.
            Assert.Equal(0, clips());

            // The second pick stays queued, so a second run places exactly one clip from it.
            Assert.Equal(Result.Succeeded, m.Run(new Command7()));
            Assert.Equal(1, clips());
        }

        [Fact]
        public void HelpOpensTheGuideBesideTheAddInOrSaysItIsMissing()
        {
            // The guide is expected under Resources beside the assembly that holds Command6.
            string help = Path.Combine(Path.GetDirectoryName(typeof(Command6).Assembly.Location), "Resources", "help.xps");
            AirFlowModel m = new AirFlowModel();
            string message = "";
            // Execute is called directly instead of through Run, so neither the message nor the
            // result is checked on this first call.
            m.Printing(() => new Command6().Execute(new ExternalCommandData(m.UiApp), ref message, new ElementSet()));
            Assert.DoesNotContain("Not found", m.Printed);

            // Moving the file aside makes it missing. The finally block moves it back even if the
            // assertion fails, so later tests still find it.
            File.Move(help, help + ".away");
            try
            {
                Assert.Equal(Result.Succeeded, m.Run(new Command6()));
            }
            finally
            {
                File.Move(help + ".away", help);
            }
            // The printed text names the full path followed by "Not found."
            Assert.Contains(help + " Not found.", m.Printed);
        }

        [Fact]
        public void CommandsNeedAirFlowDefaultsAProjectAndAPick()
        {
            // The raw model text is read so that one binding can be cut out of it.
            string model = File.ReadAllText(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Data", "AirFlowTest.rvt"));
            // Without the AirflowSpec binding, each of the three commands is expected to fail.
            AirFlowModel bare = new AirFlowModel(model.Replace("<binding name=\"AirflowSpec\"/>", ""));
            Assert.Equal(Result.Failed, bare.Run(new ExtCmd3()));
            Assert.Equal(Result.Failed, bare.Run(new ExtCmd4()));
            Assert.Equal(Result.Failed, bare.Run(new Command7()));
            // Printed gathers the output of all three runs, so three lines with the defaults
            // message are expected, one per failed run.
            Assert.Equal(3, bare.Printed.Split('\n').Count(l => l.Contains("does not contain AirFlow defaults")));

            // This family document has the binding and the schedule view, and the command still
            // fails because it runs only in a project.
            AirFlowModel family = new AirFlowModel("<family category=\"OST_GenericModel\"><binding name=\"AirflowSpec\"/><view id=\"1\" name=\"AirFlow Schedule\" schedule=\"true\"/></family>");
            Assert.Equal(Result.Failed, family.Run(new ExtCmd3()));
            Assert.Contains("only be used in a project", family.Printed);

            // With the full model and no picks queued, the command fails and places no counter.
            AirFlowModel nothingPicked = new AirFlowModel();
            Assert.Equal(Result.Failed, nothingPicked.Run(new ExtCmd3()));
            Assert.Contains("No Valid MVHRs selected.", nothingPicked.Printed);
            Assert.Empty(nothingPicked.Counters());
        }
    }
}
