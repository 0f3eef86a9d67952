/*
 * Gives each test its own copy of the model in a new temporary folder, opened and made active
 * through a new UIApplication. It wraps the ways the tests drive the add-in: queued picks, command
 * runs, updater runs, and reading back counters and parameter text. Printing swaps Console.Out for
 * the length of a call and appends whatever was written to Printed, so one instance gathers the
 * dialog text of every call made through it. Console.Out belongs to the whole process, which is
 * one reason the assembly turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>opens a copy of Data/AirFlowTest.rvt in its own folder and runs AirFlow's parts on it as Revit does</summary>
    public class AirFlowModel
    {
        public readonly UIApplication UiApp;
        public readonly Document Doc;
        /// <summary>
        /// Printed grows across calls and is never cleared, so assertions see everything printed
        /// since the model was opened.
        /// </summary>
        public string Printed = "";

        /// <summary>
        /// With no argument, the default Data/AirFlowTest.rvt text is copied. A given string is
        /// written as the file content instead.
        /// </summary>
        public AirFlowModel(string model = null)
        {
            // A random folder keeps each instance's file, and any workbook exported beside it,
            // apart from other tests.
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, "AirFlowTest.rvt");
            File.WriteAllText(path, model ?? File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "AirFlowTest.rvt")));
            UiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            Doc = UiApp.OpenAndActivateDocument(path).Document;
        }

        /// <summary>
        /// GetElement gives null for an id that no longer exists, which the updater tests use to
        /// check deletions.
        /// </summary>
        public Element this[int id] { get { return Doc.GetElement(new ElementId(id)); } }

        /// <summary>
        /// Queues a reference to the element together with the point it was picked at, for the next
        /// command to take.
        /// </summary>
        public void Pick(int id, double x, double y, double z)
        {
            UiApp.ActiveUIDocument.Selection.Picks.Enqueue(new Reference(this[id]) { GlobalPoint = new XYZ(x, y, z) });
        }

        /// <summary>runs what the action runs, keeping what it printed (the task dialogs)</summary>
        public T Printing<T>(Func<T> action)
        {
            TextWriter console = Console.Out;
            StringWriter writer = new StringWriter();
            Console.SetOut(writer);
            try
            {
                return action();
            }
            finally
            {
                // The console is restored in finally, so even an action that throws leaves it as
                // it was and still has its partial output recorded.
                Console.SetOut(console);
                Printed += writer.ToString();
            }
        }

        public Result Run(IExternalCommand command)
        {
            string message = "";
            Result result = Printing(() => command.Execute(new ExternalCommandData(UiApp), ref message, new ElementSet()));
            // Any message handed back by a command fails the test, whatever the result.
            Assert.Equal("", message);
            return result;
        }

        /// <summary>
        /// Builds UpdaterData from id lists, with null read as empty. The deleted list is always
        /// empty.
        /// </summary>
        public void Update(IUpdater updater, int[] added = null, int[] modified = null)
        {
            Func<int[], ICollection<ElementId>> ids = a => (a ?? new int[0]).Select(i => new ElementId(i)).ToList();
            // Printing needs a return value, so the updater call is wrapped to return 0.
            Printing(() => { updater.Execute(new UpdaterData(Doc, ids(added), ids(null), ids(modified))); return 0; });
        }

        public List<FamilyInstance> Instances(string name)
        {
            return new FilteredElementCollector(Doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(e => e.Name == name).ToList();
        }

        public static string Text(Element e, string name)
        {
            Parameter p = e.LookupParameter(name);
            // String parameters are read as stored. Other parameters go through AsValueString, so
            // numbers come back formatted with units, such as "40 mm".
            return p.StorageType == StorageType.String ? p.AsString() : p.AsValueString();
        }

        /// <summary>the counters placed, as "MVHR Mark ModelReference Quantity"</summary>
        public List<string> Counters()
        {
            // The order follows the collector's order of the counter instances.
            return Instances("CADS_AirFlow_Counter").Select(c => Text(c, "MVHR Mark") + " " + Text(c, "ModelReference") + " " + Text(c, "Quantity")).ToList();
        }
    }
}
