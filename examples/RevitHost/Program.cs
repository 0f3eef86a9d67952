// Plays Revit's part on the stand-in (stubs/RevitAPI): opens a model file, runs one command, updater,
// external application or external event named on the command line, with the picks given there, then prints
// what the add-in reported and the elements it added, changed or deleted.
//
//   RevitHost <model.rvt> <Namespace.Class> [--pick ID@X,Y,Z | --pick ID | --pick @X,Y,Z]...
//             [--added IDS] [--modified IDS] [--deleted IDS] [--folder DIR --family NAME]
//
// Points are in feet. A command runs as Revit runs it (Execute); an updater runs with the added, modified and
// deleted element ids given; an external application is started and stopped. Family Manager's RequestHandler
// runs as a left click on the family NAME in the folder DIR raises it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        /// <summary>
        /// Add-in classes are looked up only in these two assemblies, in this order, and the first
        /// assembly that holds the named type wins.
        /// </summary>
        static readonly System.Reflection.Assembly[] AddIns = { typeof(AirFlow.ExtApp).Assembly, typeof(FamilyManager2014v2.ExtApp).Assembly };

        static List<ElementId> Ids(Dictionary<string, List<string>> options, string name)
        {
            // Each occurrence of the option may carry comma-separated ids, and all occurrences are
            // joined: "--added 5,7 --added 9" gives 5, 7 and 9. A missing option gives an empty
            // list, and a piece that is not an integer throws FormatException.
            return options.ContainsKey(name) ? options[name].SelectMany(s => s.Split(',')).Select(s => new ElementId(int.Parse(s))).ToList() : new List<ElementId>();
        }

        static XYZ Point(string text)
        {
            // X,Y,Z in feet, read with the invariant culture, so "1.5,0,3" means 1.5 on any
            // locale; fewer than three numbers throws, and any beyond three are ignored.
            double[] v = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new XYZ(v[0], v[1], v[2]);
        }

        /// <summary>every element as a line of text: its class, name, place and parameters</summary>
        static Dictionary<int, string> Snapshot(Document doc)
        {
            // Keyed by integer id, so the snapshots taken before and after the add-in can be
            // compared id by id.
            return new FilteredElementCollector(doc).ToDictionary(e => e.Id.IntegerValue, Describe);
        }

        /// <summary>
        /// This text is what Main compares, so a change in name, location point, curve ends, an
        /// instance's facing or any shown parameter value marks the element as changed. Facing is
        /// the X axis of the instance transform, so a rotation in place still counts.
        /// </summary>
        static string Describe(Element e)
        {
            string place = "";
            if (e.Location is LocationPoint)
            {
                place = " at " + ((LocationPoint)e.Location).Point;
            }
            else if (e.Location is LocationCurve)
            {
                Curve c = ((LocationCurve)e.Location).Curve;
                place = " from " + c.GetEndPoint(0) + " to " + c.GetEndPoint(1);
            }
            FamilyInstance fi = e as FamilyInstance;
            if (fi != null)
            {
                place += " facing " + fi.GetTransform().BasisX;
            }
            string values = string.Join("; ", e.GetOrderedParameters().Select(p => p.Definition.Name + "=" + (p.AsValueString() ?? "")));
            return e.GetType().Name + " '" + e.Name + "'" + place + (values == "" ? "" : ": " + values);
        }

        public static int Main(string[] args)
        {
            // Exit code 2 means bad arguments or an unknown class; any run that reaches the add-in
            // returns 0, whatever the add-in reports.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: RevitHost <model.rvt> <Namespace.Class> [--pick ID@X,Y,Z]... [--added IDS] [--modified IDS] [--deleted IDS] [--folder DIR --family NAME]");
                return 2;
            }
            Dictionary<string, List<string>> options = new Dictionary<string, List<string>>();
            // Arguments after the model and the class are read as name/value pairs, so "--pick 5
            // --pick 7" gives --pick → [5, 7]. A last argument without a value is dropped, and
            // names are not checked, so a misspelt option is ignored.
            for (int i = 2; i + 1 < args.Length; i += 2)
            {
                if (!options.ContainsKey(args[i]))
                {
                    options[args[i]] = new List<string>();
                }
                options[args[i]].Add(args[i + 1]);
            }

            UIApplication uiapp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
            UIDocument uidoc = uiapp.OpenAndActivateDocument(System.IO.Path.GetFullPath(args[0]));
            Document doc = uidoc.Document;
            // Picks are enqueued in command-line order, so they come out in that order.
            foreach (string pick in options.ContainsKey("--pick") ? options["--pick"] : new List<string>())
            {
                string[] parts = pick.Split('@');
                // "@X,Y,Z" has an empty id, which gives a reference to no element
                // (InvalidElementId) at that point.
                Element e = parts[0] == "" ? null : doc.GetElement(new ElementId(int.Parse(parts[0])));
                Reference r = new Reference(e);
                // Without a point, the element's own location point is used, so a bare ID must
                // name an existing element that is placed by a point.
                r.GlobalPoint = parts.Length > 1 ? Point(parts[1]) : ((LocationPoint)e.Location).Point;
                uidoc.Selection.Picks.Enqueue(r);
            }

            // GetType gives null when an assembly lacks the name, so the full name with its
            // namespace is needed.
            Type type = AddIns.Select(a => a.GetType(args[1])).FirstOrDefault(t => t != null);
            if (type == null)
            {
                Console.WriteLine("No class " + args[1] + " in the add-ins.");
                return 2;
            }
            AddInId addInId = new AddInId(new Guid("0f1e2d3c-4b5a-6978-8796-a5b4c3d2e1f0"));
            // Taken before construction, so whatever the add-in's constructor changes is reported
            // too.
            Dictionary<int, string> before = Snapshot(doc);
            // A constructor that takes an AddInId is used when there is one; otherwise the
            // parameterless one is used.
            object addIn = type.GetConstructor(new[] { typeof(AddInId) }) != null ? Activator.CreateInstance(type, addInId) : Activator.CreateInstance(type);

            // The checks run in this order, so a class that implements several of these interfaces
            // runs only as the first one that matches.
            if (addIn is IExternalCommand)
            {
                string message = "";
                Result result = ((IExternalCommand)addIn).Execute(new ExternalCommandData(uiapp), ref message, new ElementSet());
                Console.WriteLine("Result: " + result + (message == "" ? "" : ", message: " + message));
            }
            else if (addIn is IUpdater)
            {
                ((IUpdater)addIn).Execute(new UpdaterData(doc, Ids(options, "--added"), Ids(options, "--deleted"), Ids(options, "--modified")));
                Console.WriteLine("Updater " + ((IUpdater)addIn).GetUpdaterName() + " ran.");
            }
            else if (addIn is IExternalApplication)
            {
                UIControlledApplication app = new UIControlledApplication(addInId);
                Console.WriteLine("OnStartup: " + ((IExternalApplication)addIn).OnStartup(app));
                // Listed between startup and shutdown, so it shows what the registry held after
                // OnStartup, with the change types each updater was given.
                foreach (KeyValuePair<Guid, KeyValuePair<IUpdater, List<KeyValuePair<ElementFilter, ChangeType>>>> u in UpdaterRegistry.Updaters)
                {
                    Console.WriteLine("Updater " + u.Value.Key.GetUpdaterName() + ": " + string.Join(", ", u.Value.Value.Select(t => t.Value)));
                }
                Console.WriteLine("OnShutdown: " + ((IExternalApplication)addIn).OnShutdown(app));
            }
            else if (addIn is FamilyManager2014v2.RequestHandler)
            {
                // as Page1.ImageName_MouseLeftButtonDown and MakeRequest
                FamilyManager2014v2.RequestHandler handler = (FamilyManager2014v2.RequestHandler)addIn;
                FamilyManager2014v2.MyVars1 vars = FamilyManager2014v2.MyVars1.singleton;
                // Both --folder and --family must be given, or the lookup throws
                // KeyNotFoundException. With "--folder fam --family Fan", _family_folder and
                // FamilyPath get the full path of fam, _family_path and FamilyName get "Fan", and
                // FamilyFolder gets that path joined with "Fan.rfa".
                vars._family_folder = vars.FamilyPath = System.IO.Path.GetFullPath(options["--folder"][0]);
                vars._family_path = vars.FamilyName = options["--family"][0];
                vars.FamilyFolder = System.IO.Path.Combine(vars.FamilyPath, vars.FamilyName + ".rfa");
                handler.Request.Make(FamilyManager2014v2.RequestId.Select);
                ExternalEvent.Create(handler).Raise();
            }

            Dictionary<int, string> after = Snapshot(doc);
            // Added and changed elements print in the order of the after snapshot, changed ones
            // with their new text. Deleted ids follow, with their old text, since they no longer
            // exist.
            foreach (KeyValuePair<int, string> e in after)
            {
                if (!before.ContainsKey(e.Key))
                {
                    Console.WriteLine("added " + e.Key + ": " + e.Value);
                }
                else if (before[e.Key] != e.Value)
                {
                    Console.WriteLine("changed " + e.Key + ": " + e.Value);
                }
            }
            foreach (int id in before.Keys.Where(id => !after.ContainsKey(id)))
            {
                Console.WriteLine("deleted " + id + ": " + before[id]);
            }
            if (doc.ActiveView != null)
            {
                Console.WriteLine("active view: " + doc.ActiveView.Name);
            }
            return 0;
        }
    }
}
