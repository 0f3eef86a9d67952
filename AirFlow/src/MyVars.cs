/*
 * Holds one shared instance, singleton, carrying a UIApplication reference and four integers
 * reached through lef, rig, top and bot; each property just reads and writes its own backing field
 * with no checks.
 */
using Autodesk.Revit;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI.Selection;





namespace AirFlow
{
    public class MyVars
    {


        /// <summary>
        /// Created when the class is first used, so singleton is non-null; its members stay null or
        /// zero until set.
        /// </summary>
        public static MyVars singleton = new MyVars();

        public Autodesk.Revit.UI.UIApplication UIAPP
        {
            get { return uiapp; }
            set { uiapp = value; }
        }
        Autodesk.Revit.UI.UIApplication uiapp;


        public int lef
        {
            get { return left; }
            set { left = value; }
        }
        int left;
        public int rig
        {
            get { return right; }
            set { right = value; }
        }
        int right;


        public int top
        {
            get { return tope; }
            set { tope = value; }
        }
        int tope;

        public int bot
        {
            get { return bote; }
            set { bote = value; }
        }
        int bote;
    }



}
