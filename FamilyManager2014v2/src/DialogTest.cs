/*
 * A borderless WinForms picker that lists the type names in MyVars1.singleton.Types and returns
 * the one the user clicks by writing it to MyVars1.singleton.name, then closes. The constructor
 * caches the Revit application, the active document and a SelectionFilter. The caller reads the
 * chosen name after the form closes and sets its Location, since the start position is manual.
 */
#region Using Directives
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

// using statements
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
#endregion

namespace FamilyManager2014v2
{
    public class DialogTest : System.Windows.Forms.Form
    {
        private ListBox listBox1;

        UIApplication mUiApplication;
        UIDocument mUiDocument;
        Document mDocument;
        SelectionFilter mSelectionFilter;

        string _CommandToLaunch;
        public String CommandToLaunch
        {
            get { return _CommandToLaunch; }
            set { _CommandToLaunch = value; }
        }

        public void LaunchCommand()
        {
            String cmd = CommandToLaunch;
            if (cmd != null && cmd != "")
            {                
            }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Constructor ... Extended with Revit UI Application and Document
        /// </summary>
        /// <param name="UiApp"> Passed from Revit</param> 
        public DialogTest(UIApplication UiApp)
        {
            this.InitializeComponent();

            this.mUiApplication = UiApp;
            // Needs an open document: with no active UI document this dereference throws and the
            // form is never built.
            this.mUiDocument = mUiApplication.ActiveUIDocument;
            this.mDocument = mUiDocument.Document;
            this.mSelectionFilter = new SelectionFilter();            

            // Initialize Command item with empty string
            this.CommandToLaunch = "";
        }


        /// <summary>
        /// Runs on every load, so the list mirrors the current contents of Types; a name that
        /// appears twice in Types is listed twice.
        /// </summary>
        private void DialogTest_Load(object sender, EventArgs e)
        {
            // Clear the list .. if it already had something in it
            this.listBox1.Items.Clear();
            foreach (String name in MyVars1.singleton.Types)
            {
                listBox1.Items.Add(name); 
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // When disposing is false (the finalizer path) only the base class cleanup runs.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Fires on the first change of selection, so a single click both picks and closes; the
        /// stored name is the item's display text.
        /// </summary>
        private void listBox1_SelectedIndexChanged_1(object sender, EventArgs e)
        {
            MyVars1.singleton.name = listBox1.GetItemText(listBox1.SelectedItem);
            this.Close();
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.listBox1 = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // listBox1
            // 
            this.listBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.listBox1.FormattingEnabled = true;
            this.listBox1.Location = new System.Drawing.Point(0, 0);
            this.listBox1.Name = "listBox1";
            this.listBox1.Size = new System.Drawing.Size(147, 147);
            this.listBox1.TabIndex = 3;
            this.listBox1.SelectedIndexChanged += new System.EventHandler(this.listBox1_SelectedIndexChanged_1);
            // 
            // DialogTest
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(150, 150);
            this.Controls.Add(this.listBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "DialogTest";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Select Type";
            this.Load += new System.EventHandler(this.DialogTest_Load);
            this.ResumeLayout(false);

        }        
        #endregion
    }
}
