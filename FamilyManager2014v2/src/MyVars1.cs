using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace FamilyManager2014v2
{
    public class MyVars1
    {
        /// <summary>
        /// One shared instance holds state that Page1 sets and other code reads. Every field starts
        /// null except FamilyNameIniPath and Types.
        /// </summary>
        public static MyVars1 singleton = new MyVars1();

        public Autodesk.Revit.UI.UIApplication UIAPP
        {
            get { return uiapp; }
            set { uiapp = value; }
        }
        Autodesk.Revit.UI.UIApplication uiapp;

        public Autodesk.Revit.UI.ExternalCommandData COMMANDDATA
        {
            get { return commanddata; }
            set { commanddata = value; }
        }
        Autodesk.Revit.UI.ExternalCommandData commanddata;

        public Autodesk.Revit.DB.Document doc
        {
            get { return document; }
            set { document = value; }
        }
        Autodesk.Revit.DB.Document document;

        // the family type picked in DialogTest
        public string name
        {
            get { return typename; }
            set { typename = value; }
        }
        string typename;

        // from Settings.ini
        public string ImagType
        {
            // This is appended straight to a family's path without its extension to find its
            // image.
            get { return imagtype; }
            set { imagtype = value; }
        }
        string imagtype;

        /// <summary>
        /// This is appended to the family path, and it is also looked up as an extension key under
        /// HKEY_CLASSES_ROOT.
        /// </summary>
        public string DocType
        {
            get { return doctype; }
            set { doctype = value; }
        }
        string doctype;

        /// <summary>
        /// Only the exact string "true" hides the menu.
        /// </summary>
        public string HideMnu
        {
            get { return hidemnu; }
            set { hidemnu = value; }
        }
        string hidemnu;

        /// <summary>
        /// This is the root folder of the tree, saved under [Settings] FamilyPathSet by the folder
        /// dialog.
        /// </summary>
        public string FamilyPathSet
        {
            get { return familypathset; }
            set { familypathset = value; }
        }
        string familypathset;

        // the folder whose Resources\Settings.ini gives the branding
        public string FamilyNameIniPath
        {
            get { return familynameinipath; }
            set { familynameinipath = value; }
        }
        string familynameinipath = "";

        // the family clicked in Page1
        public string _family_folder
        {
            get { return familyfolder1; }
            set { familyfolder1 = value; }
        }
        string familyfolder1;

        public string _family_path
        {
            // Page1 stores the family name here, the same value as FamilyName.
            get { return familypath1; }
            set { familypath1 = value; }
        }
        string familypath1;

        public string FamilyName
        {
            get { return familyname; }
            set { familyname = value; }
        }
        string familyname;

        public string FamilyPath
        {
            // Page1 stores the folder here, the same value as _family_folder.
            get { return familypath; }
            set { familypath = value; }
        }
        string familypath;

        // the family file (.rfa)
        public string FamilyFolder
        {
            get { return familyfolder; }
            set { familyfolder = value; }
        }
        string familyfolder;

        // where DialogTest is shown
        public System.Drawing.Point mPoint
        {
            get { return mpoint; }
            set { mpoint = value; }
        }
        System.Drawing.Point mpoint;

        // the type names of the family being placed
        public List<String> Types
        {
            get { return types; }
            set { types = value; }
        }
        /// <summary>
        /// This starts as an empty list rather than null.
        /// </summary>
        List<String> types = new List<String>();
    }
}
