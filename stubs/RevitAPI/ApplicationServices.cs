// Stand-in for Autodesk Revit's API (Revit cannot be had here): the application.
namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        /// <summary>opens a model file of the stand-in's own (see DB/StandInFile.cs)</summary>
        public Autodesk.Revit.DB.Document OpenDocumentFile(string modelPathName)
        {
            return Autodesk.Revit.DB.StandInFile.LoadModel(this, modelPathName);
        }
    }
}
