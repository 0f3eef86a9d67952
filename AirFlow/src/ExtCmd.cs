using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace AirFlow
{
    public class ExtCmd
    {
        /// <summary>
        /// Modal warning dialog with a title chosen by the caller.
        /// </summary>
        public static void errorbox(string message, string title)
        {
            TaskDialog ds = new TaskDialog(title);
            ds.MainIcon = TaskDialogIcon.TaskDialogIconWarning;
            ds.MainInstruction = message;
            ds.Show();
        }

        /// <summary>
        /// the value of a project information parameter as text, "" where there is none
        /// </summary>
        public static string ProjectParametersGet(UIApplication uiapp, string name)
        {
            Parameter p = uiapp.ActiveUIDocument.Document.ProjectInformation.LookupParameter(name);
            if (null == p || !p.HasValue)
            {
                return "";
            }
            if (p.StorageType == StorageType.String)
            {
                return p.AsString();
            }
            // Yes/No parameters have integer storage, so they come back as "1" or "0"; callers
            // compare against "1".
            if (p.StorageType == StorageType.Integer)
            {
                return p.AsInteger().ToString();
            }
            return p.AsValueString();
        }
    }
}
