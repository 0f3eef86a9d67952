/*
 * Revit command that opens the add-in's help document, looked up in a Resources folder beside the
 * running assembly. It reports a missing file through ExtCmd5.ErrorMsg and turns exceptions into a
 * failed result.
 */
namespace AirFlow
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using System;

    /// <summary>
    /// The command never changes the model, so it opens no transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual), Regeneration(RegenerationOption.Manual), Journaling(JournalingMode.NoCommandData)]
    public class Command6 : IExternalCommand
    {
        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            Result result;
            try
            {
                string directoryName = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                // Strips a leading file-URI prefix so the path combined below is a plain file
                // path.
                if (directoryName.StartsWith(@"file:\"))
                {
                    directoryName = directoryName.Substring(@"file:\".Length);
                }
                string helpPath = System.IO.Path.Combine(directoryName, "Resources", "help.xps");
                System.IO.FileInfo info = new System.IO.FileInfo(helpPath);
                if (info.Exists)
                {
                    System.Diagnostics.Process.Start(helpPath);
                }
                else
                {
                    ExtCmd5.ErrorMsg(helpPath + " Not found.");
                }
                // A missing help file still counts as success.
                result = Result.Succeeded;
            }
            catch (Exception exception)
            {
                // Any exception's text is passed back to Revit through message with a Failed
                // result.
                message = exception.Message;
                result = Result.Failed;
            }
            return result;
        }
    }
}
