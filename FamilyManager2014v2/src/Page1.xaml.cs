/*
 * Provides a dockable Revit pane that browses a folder tree of .rfa family files and passes the
 * chosen family to Revit through an external event. On load, the tree is filled with top-level
 * subfolders that hold at least one .rfa somewhere beneath them. Each node gets a placeholder
 * child, and expanding a node replaces the placeholder with its own qualifying subfolders.
 * Selecting a node records the folder in selectedFolder, applies branding and settings from the
 * nearest Settings.ini up the path, and rebuilds the Items list shown in the list box. Clicking an
 * entry writes names and paths into the shared MyVars1.singleton object and raises the external
 * event with a Select request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Reflection;
using Autodesk.Revit.UI;
using System.Collections;
using System.IO;


using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Analysis;

using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows;


namespace FamilyManager2014v2
{
    /// <summary>
    /// Interaction logic for Page1.xaml
    /// </summary>

    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public partial class Page1 : Page, IDockablePaneProvider
    {

        /// <summary>
        /// The handler and the event come from the constructor and are used as a pair by
        /// MakeRequest. The handler receives the request id and the event is then raised.
        /// </summary>
        private RequestHandler m_Handler1;
        private ExternalEvent m_ExEvent1;

        public string SelectedImagePath { get; set; }

        public List<Item> Items { get; set; }

        /// <summary>
        /// The request is stored first and the event raised second, so the value is already in
        /// place when Revit services the event. Raise only queues the event and does not run the
        /// handler inside this call.
        /// </summary>
        void MakeRequest(RequestId request)
        {
            m_Handler1.Request.Make(request);
            m_ExEvent1.Raise();
        }

        /// <summary>
        /// This single shared placeholder is added as the only child of every unfilled folder node
        /// so that WPF draws an expander. folder_Expanded recognises it by comparing against this
        /// value, which is null.
        /// </summary>
        object dummyNode = null;
        /// <summary>
        /// Holds the full path of the folder last selected in the tree. It stays empty until a
        /// selection is made, and the listing, filter and click handlers build their paths from it.
        /// </summary>
        string selectedFolder = "";

        // ctor
        //
        public Page1(ExternalEvent exEvent, RequestHandler handler)
        {
            this.InitializeComponent();
            m_Handler1 = handler;
            m_ExEvent1 = exEvent;
        }

        // IDockablePaneProvider

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            // Revit hosts this page itself as the pane content. The pane starts tabbed behind the
            // Properties palette.
            data.FrameworkElement = this;

            // initialize with default settings
            data.InitialState.DockPosition = DockPosition.Tabbed;
            data.InitialState.TabBehind = Autodesk.Revit.UI.DockablePanes.BuiltInDockablePanes.PropertiesPalette;
        }

        /// <summary>
        /// state data from Browse dialog
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PaneInfoButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// open a dlg box to browse folder and change default path
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem1_Click(object sender, RoutedEventArgs e)
        {
            // The dialog opens at the current family root. The chosen path is then stored in the
            // singleton and under Settings/FamilyPathSet in the Settings.ini in the install
            // folder's Resources directory.
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            folderBrowserDialog.Description = "Select Families folder";
            folderBrowserDialog.SelectedPath = MyVars1.singleton.FamilyPathSet;
            System.Windows.Forms.DialogResult result = folderBrowserDialog.ShowDialog();

            string inipath = _InstallPath();
            Inifile ini = new Inifile(inipath + "\\Resources\\Settings.ini");

            MyVars1.singleton.FamilyPathSet = folderBrowserDialog.SelectedPath;
            ini.IniWriteValue("Settings", "FamilyPathSet", folderBrowserDialog.SelectedPath);

            // The tree is only filled in FamilyManager2014v2_Loaded while it is empty, so the new
            // root takes effect on the next start.
            TaskDialog.Show("Family Manager v2", "Please restart Revit to use selected folder.");
        }

        #region this puts a watch cursor on the screen until the file is loaded

        public void DozeOff()
        {
            EnableCommands(false);
        }

        /// <summary>
        /// This only swaps this page's cursor between Arrow and Wait. No control is enabled or
        /// disabled.
        /// </summary>
        public void EnableCommands(bool status)
        {
            if (status)
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
            }
            else
            {
                this.Cursor = System.Windows.Input.Cursors.Wait;
            }
        }

        public void WakeUp()
        {
            EnableCommands(true);
        }

        #endregion

        /// <summary>
        /// About box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem2_Click(object sender, RoutedEventArgs e)
        {
#region Mouse point code - createas the Form (About) and then moves if to the new point and shows it
            // The About window opens with its top-left corner at the mouse position. The position
            // is also stored in the singleton's mPoint, overwriting the value a family click left
            // there.
            MyVars1.singleton.mPoint = System.Windows.Forms.Cursor.Position;
            About about = new About();
            about.Left = MyVars1.singleton.mPoint.X;
            about.Top = MyVars1.singleton.mPoint.Y;
            about.Show();
            #endregion
        }

        /// <summary>
        /// This runs on every load of the page. Items is reset each time, but the tree is filled
        /// only while it is empty, so a reload does not duplicate folders.
        /// </summary>
        void FamilyManager2014v2_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            Items = new List<Item>();

            if (treeView1.Items.Count == 0)
            {
                // list all the top level folders, skipping any that contain no family files

                string[] top_folders = Directory.GetDirectories(MyVars1.singleton.FamilyPathSet + "\\");


                // Each top folder is searched recursively for *.rfa before it is added. For
                // example, with root C:\Fam holding Doors (A.rfa in a subfolder) and an empty
                // Misc, only Doors is listed.
                for (int t = 0; t < top_folders.Length; t++)
                {
                    string subject = top_folders[t];

                    // Create a sub node
                    TreeViewItem folderTreeNode = new TreeViewItem();
                    // Header is the last path segment, e.g. Doors from C:\Fam\Doors. Tag keeps the
                    // full path, which GetFullPath later returns as the selected folder.
                    folderTreeNode.Header = subject.Substring(subject.LastIndexOf("\\") + 1);
                    folderTreeNode.Tag = subject;
                    folderTreeNode.ToolTip = subject;
                    folderTreeNode.FontWeight = FontWeights.Normal;
                    // The placeholder makes the node expandable before its subfolders have been
                    // read.
                    folderTreeNode.Items.Add(dummyNode);
                    folderTreeNode.Expanded += new RoutedEventHandler(folder_Expanded);

                    List<string> filesA = new List<string>();
                    filesA.AddRange(Directory.GetFiles(subject, "*.rfa", SearchOption.AllDirectories));

                    if (filesA.Count != 0)
                    {
                        // Finally add the node to tree
                        treeView1.Items.Add(folderTreeNode);
                    }
                }
            }


            // get the branding

            string ass_path = _InstallPath();

            // Until a folder is picked, branding comes from the install folder's Settings.ini and
            // FamilyNameIniPath points at the install folder. chkbranding replaces both when a
            // folder's own Settings.ini is found.
            MyVars1.singleton.FamilyNameIniPath = ass_path;

            Inifile ini = new Inifile(ass_path + "\\Resources\\Settings.ini");

            company.Text = ini.IniReadValue("Branding", "CompanyName");
            Address1.Text = ini.IniReadValue("Branding", "Address1");
            Address2.Text = ini.IniReadValue("Branding", "Address2");
            Address3.Text = ini.IniReadValue("Branding", "Address3");
            Telephone.Text = "Telephone: " + ini.IniReadValue("Branding", "Phone");

            string website = ini.IniReadValue("Branding", "Website");

            // new Uri throws on an empty string, so the link target is only set when a website is
            // configured. The visible text is set either way.
            if (website != "")
            {
                hyp.NavigateUri = new Uri(website);
            }
            hyptxt.Text = website;

            string logopath = ass_path + "\\Resources\\companylogo.png";
            imgTitle.Source = new BitmapImage(new Uri(logopath));

            // The flag is compared with the exact lowercase string true. Any other value,
            // including empty, leaves the menu as it is.
            if (MyVars1.singleton.HideMnu == "true")
            {
                Mnu.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// This expands every top-level node whose container has already been generated.
        /// ContainerFromItem returns null for items without a container, and those are skipped.
        /// Each expansion triggers folder_Expanded, which fills the children.
        /// </summary>
        void ExpandFirstNodeTree()
        {
            foreach (var item in treeView1.Items)
            {
                TreeViewItem treeItem = treeView1.ItemContainerGenerator.ContainerFromItem(item) as TreeViewItem;
                if (treeItem != null)
                {
                    treeItem.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// The stream is decoded with System.Drawing, a same-size thumbnail is re-encoded as PNG
        /// into a memory stream, and that stream is loaded into a WPF BitmapImage. Both GDI+ images
        /// are disposed when the method returns, while the BitmapImage keeps the separate PNG
        /// stream.
        /// </summary>
        public static BitmapImage returnImage(System.IO.Stream iconStream)
        {
            using System.Drawing.Bitmap img = new System.Drawing.Bitmap(iconStream);
            using System.Drawing.Image img1 = img.GetThumbnailImage(img.Width, img.Height, null, IntPtr.Zero);

            BitmapImage ic1 = new BitmapImage();
            ic1.BeginInit();
            ic1.StreamSource = ConvertImageToMemoryStream(img1);
            ic1.CreateOptions = System.Windows.Media.Imaging.BitmapCreateOptions.PreservePixelFormat;
            ic1.EndInit();

            return ic1;
        }

        /// <summary>
        /// The image is encoded as PNG into a new stream, and ownership of that stream passes to
        /// the caller.
        /// </summary>
        public static System.IO.MemoryStream ConvertImageToMemoryStream(System.Drawing.Image img)
        {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
            return ms;
        }


        /// <summary>
        /// This walks the tree depth-first, appending a folder's files and then recursing into each
        /// subfolder, all into the same caller-owned list. An exception is shown in a message box
        /// and ends that level only. Files added before it stay in the list, and outer levels
        /// continue with their next subfolder.
        /// </summary>
        internal static void EnumerateFiles(string sFullPath, List<FileInfo> fileInfoList)
        {
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(sFullPath);
                FileInfo[] files = dirInfo.GetFiles();


                foreach (FileInfo fileInfo in files)
                {
                    fileInfoList.Add(fileInfo);
                }

                DirectoryInfo[] nestedDirInfo = dirInfo.GetDirectories();
                if (nestedDirInfo != null && nestedDirInfo.Length >= 1)
                {
                    foreach (DirectoryInfo nestedDirsInfo in nestedDirInfo)
                    {
                        EnumerateFiles(nestedDirsInfo.FullName, fileInfoList);
                    }
                }
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.ToString());
            }
        }

        /// <summary>
        /// A file matches when fileExt occurs anywhere in its full path, not only at the end, so
        /// .xml also matches C:\a.xml.bak. An error in one folder is shown, and the matches
        /// gathered so far are still returned.
        /// </summary>
        public static List<string> GetXMLFiles(string fileExt, string dir)
        {
            // Process the list of files found in the directory.
            string targetDirectory = dir;

            List<string> xmlFiles = new List<string>();

            try
            {
                string[] filePaths = System.IO.Directory.GetFiles(targetDirectory);

                foreach (string fileName in filePaths)
                {

                    if (fileName.Contains(fileExt))
                    {
                        xmlFiles.Add(fileName);
                    }
                }

                string[] subdirectoryEntries = System.IO.Directory.GetDirectories(targetDirectory);
                foreach (string subdirectory in subdirectoryEntries)
                {

                    xmlFiles.AddRange(GetXMLFiles(fileExt, subdirectory));
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

            return xmlFiles;
        }

        //check to see if there are any files in this folder and if there are then indicate this in the TreeView
        private bool FileExistsRecursive(string dir, string fileType)
        {
            // Process the list of files found in the directory.
            string targetDirectory = dir;     

            // A folder's own files are checked before its subfolders, and the search stops at the
            // first substring match. There is no exception handling, so an unreadable folder
            // throws to the caller.
            string[] filePaths = System.IO.Directory.GetFiles(targetDirectory);

            foreach (string fileName in filePaths)
            {
                if (fileName.Contains(fileType))
                {
                    return true;
                }
            }

            string[] subdirectoryEntries = System.IO.Directory.GetDirectories(targetDirectory);
            foreach (string subdirectory in subdirectoryEntries)
            {
                if (FileExistsRecursive(subdirectory, fileType))
                {
                    return true;
                }
            }

            return false;
        }

        void folder_Expanded(object sender, RoutedEventArgs e)
        {
            TreeViewItem item = (TreeViewItem)sender;

            // Children are filled only on the first expansion, which is detected by a lone
            // placeholder child. If no subfolder qualifies, the node is left empty, and later
            // expansions do nothing.
            if (item.Items.Count == 1 && item.Items[0] == dummyNode)
            {
                item.Items.Clear();
                try
                {
                    DirectoryInfo expandedDir = new DirectoryInfo(item.Tag.ToString());
                    DirectoryInfo[] subDirs = expandedDir.GetDirectories();
                    IEnumerable<string> oS = subDirs.Select(r => r.Name);
                    // Subfolders are ordered by their first character only, and OrderBy is stable.
                    // For example, Beams, Arches, Bolts becomes Arches, Beams, Bolts, with the two
                    // B names kept in GetDirectories order.
                    List<string> orderedSubs = oS.OrderBy(r => r[0]).ToList();

                    foreach (string subject in orderedSubs)
                    {
                        // Create a sub node
                        TreeViewItem folderTreeNode = new TreeViewItem();
                        // A directory name holds no backslash, so LastIndexOf returns -1 and the
                        // whole name is used. Unlike top-level nodes, these nodes get no ToolTip.
                        folderTreeNode.Header = subject.Substring(subject.LastIndexOf("\\") + 1);                        
                        folderTreeNode.Tag = item.Tag.ToString() + "\\" + subject;
                        folderTreeNode.FontWeight = FontWeights.Normal;
                        folderTreeNode.Items.Add(dummyNode);
                        folderTreeNode.Expanded += new RoutedEventHandler(folder_Expanded);

                        List<string> files = new List<string>();
                        // Each child folder is searched recursively for *.rfa, so branches without
                        // families are left out, the same rule as on load.
                        files.AddRange(Directory.GetFiles(item.Tag.ToString()+ "\\" + subject, "*.rfa", SearchOption.AllDirectories));

                        if (files.Count != 0)
                        {
                            // Finally add the node to tree
                            item.Items.Add(folderTreeNode);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure such as an unreadable folder stops the filling at that point. The
                    // placeholder is already removed, and any nodes added before the failure
                    // remain.
                    System.Windows.MessageBox.Show(ex.Message);
                }
            }
        }
  
        /// <summary>
        /// This walks up the visual tree from the item's parent and returns the first TreeViewItem
        /// found, or null at the root. The starting item itself is never returned.
        /// </summary>
        private static TreeViewItem GetParentItem(TreeViewItem item)
        {
            DependencyObject dep = System.Windows.Media.VisualTreeHelper.GetParent(item);
         
            while (dep != null)
            {
                if (dep is TreeViewItem)
                {
                    return (TreeViewItem)dep;
                }

                dep = System.Windows.Media.VisualTreeHelper.GetParent(dep);
            }
            return null;
        }

        public string GetFullPath(TreeViewItem node)
        {
            if (node == null)
            {
                throw new ArgumentNullException();
            }
            
            // Tag holds the full folder path set when the node was created. Convert.ToString turns
            // a null Tag into an empty string, which callers treat as no folder.
            string fullPath = System.Convert.ToString(node.Tag); 

            return fullPath;
        }

        /// <summary>
        /// selects the directory from the tree to get the folder
        /// also get branding
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// 

        private void treeView1_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // When the clear-filter box is ticked, the filter is wiped before the new folder is
            // listed, so every family in that folder is shown.
            if (ClearFlt.IsChecked == true && ClearFlt.IsChecked != null)
            {
                Filt.Text = "";
            }

            TreeView tree = (TreeView)sender;
            // If the selection is cleared, SelectedItem is null and GetFullPath throws
            // ArgumentNullException.
            TreeViewItem temp = (TreeViewItem)tree.SelectedItem;

            selectedFolder = GetFullPath(temp);

            if (selectedFolder != "")
            {
                // Branding is applied before the listing because the listing reads ImagType and
                // DocType, which chkbranding may change.
                chkbranding(selectedFolder);
                string Filttxt = Filt.Text;
                // The listing reads only the files directly in this folder, not its subfolders.
                FileExistsRFARecursive(selectedFolder + "\\", ".rfa", Filttxt);
            }
        }

        internal string Reverse(string input)
        {

            if (input == null) throw new ArgumentNullException("input");
            // This reverses UTF-16 text while keeping each surrogate pair in high-then-low order.
            // For example, a, X, b, where X is a pair, becomes b, X, a. A lone surrogate is copied
            // as a single char.
            char[] chars = new char[input.Length];
            // Iterate through UTF-32 codepoints (scalar values, presented as ints) to preserve surrogate pairs
            for (int rtlIdx = 0, ltrIdx = input.Length - 1; rtlIdx < input.Length;)
            {
                if ((input[ltrIdx] >= '\uDC00' && input[ltrIdx] <= '\uDFFF') && (ltrIdx > 0 && input[ltrIdx - 1] >= '\uD800' && input[ltrIdx - 1] <= '\uDBFF'))
                {
                    // If the current char is a low surrogate and the previous char is a high surrogate, add them together in LTR order.
                    // Otherwise the surrogate pair will be reversed and produce two separate invalid sequences.
                    chars[rtlIdx + 1] = input[ltrIdx];
                    // Both halves of the pair fill two slots, so both indices move one extra step
                    // here besides the usual step below.
                    chars[rtlIdx] = input[ltrIdx - 1];
                    rtlIdx++;
                    ltrIdx--;
                }
                else
                {
                    chars[rtlIdx] = input[ltrIdx];
                }
                rtlIdx++;
                ltrIdx--;
            }
            return new string(chars);
        }

        //get the company branding from the Settings.ini file if it has been created
        //uses the String split function to find the name of the last folder in the path
        //so that you can find the branding and use it for the GUI
        private void chkbranding(string selectedFolder)
        {

            //create a flag so that it does not keep getting the inifile if it is found
            //use the backslash as the delimiter

            string[] names = selectedFolder.Split(Path.DirectorySeparatorChar);

                // Successively shorter prefixes of the path are tried, longest first, until one
                // holds Resources\Settings.ini. For C:\Fam\Doors\Steel the tries are
                // C:\Fam\Doors\Steel, then C:\Fam\Doors, then C:\Fam, then C:.
                int len = names.Length;
                bool keepgoing = true;
                string tmp = "";

                while (keepgoing && len > 0)
                {
                    tmp = "";

                    // Each pass rebuilds the prefix from empty and joins the first len segments
                    // with backslashes.
                    for (int i = 0; i < len; i++)
                        if (tmp == "")
                        {
                            tmp = names[i];

                        }
                        else
                        {
                            tmp = tmp + "\\" + names[i];
                        }
                    // The break ends the search, and keepgoing being false then marks tmp as the
                    // folder that holds the settings.
                    if (System.IO.File.Exists(tmp + "\\Resources\\Settings.ini"))
                    {
                        keepgoing = false;
                        break;
                    }
                    else
                    {
                        len = len - 1;
                    }
                }

                //read the ini file if it exists

                if (!keepgoing)
                {
                    // Settings found here override the current branding and update the singleton's
                    // image extension, document extension, menu flag and settings folder. If
                    // nothing is found along the path, the values from load or from the previous
                    // selection stay.
                    Inifile ini = new Inifile(tmp + "\\Resources\\Settings.ini");
                    company.Text = ini.IniReadValue("Branding", "CompanyName");
                    Address1.Text = ini.IniReadValue("Branding", "Address1");
                    Address2.Text = ini.IniReadValue("Branding", "Address2");
                    Address3.Text = ini.IniReadValue("Branding", "Address3");
                    Telephone.Text = "Telephone: " + ini.IniReadValue("Branding", "Phone");

                    // These values are appended directly to file paths without an extension in
                    // FileExistsRFARecursive. With .png, for example, the thumbnail for Door.rfa
                    // is looked up as Door.png.
                    string ext = ini.IniReadValue("Settings", "ImgType");
                    string ext2 = ini.IniReadValue("Settings", "DocType");
                    string hideMnu = ini.IniReadValue("Settings", "HideMnu");

                    string website = ini.IniReadValue("Branding", "Website");

                    if (website != "")
                    {
                        hyp.NavigateUri = new Uri(website);
                    }
                    hyptxt.Text = website;

                    MyVars1.singleton.HideMnu = hideMnu;
                    MyVars1.singleton.ImagType = ext;
                    MyVars1.singleton.DocType = ext2;
                    MyVars1.singleton.FamilyNameIniPath = tmp;

                    string logopath = tmp + "\\Resources\\companylogo.png";
                    imgTitle.Source = new BitmapImage(new Uri(logopath));

                    // Unlike on load, the menu is also made visible again when the flag is not
                    // true, so moving to a folder with different settings can restore it.
                    if (MyVars1.singleton.HideMnu == "true")
                    {
                        Mnu.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        Mnu.Visibility = Visibility.Visible;
                    }
                }
        }

        //Mouse hover display StackPanel is the parent
        private void stackpanel_MouseLeave(object sender, MouseEventArgs e)
        {
            System.Windows.Input.Mouse.OverrideCursor = null;
        }

        private void stackpanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // OverrideCursor applies to the whole application, which is why stackpanel_MouseLeave
            // clears it again.
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Hand;
        }

        //Mouse single left click display StackPanel is the parent
        //left mouse is for opening a selected family
        private void ImageName_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //sender is StackPanel so we need to get the Children - which is the txtblk inside the stk - see XAML

            UIElementCollection mine = ((StackPanel)sender).Children;
            // The name comes from the last TextBlock child of the clicked StackPanel. If there is
            // none, it stays empty.
            string familyName = "";

            foreach (UIElement itm in mine)
            {
                if (itm is TextBlock)
                {
                    TextBlock txtblk = itm as TextBlock;
                    familyName = txtblk.Text;
                }
            }

            //if there is a .rnm file beside the family, e.g. Beam Name.rnm,
            //read the family name from it and use that instead

            if (File.Exists(selectedFolder + "\\" + familyName + ".rnm"))
            {
                // Only the first line of the .rnm file is used, and it replaces the displayed
                // name. ReadLine returns null for an empty file.
                using (StreamReader sr = new StreamReader(selectedFolder + "\\" + familyName + ".rnm"))
                {
                    familyName = sr.ReadLine();
                    sr.DiscardBufferedData();
                    sr.Close();
                }
            }

            // All of these are set before MakeRequest, so they already hold this click's values
            // when the external event is serviced. As assigned here, FamilyFolder holds the .rfa
            // file path and FamilyPath holds the folder.
            MyVars1.singleton._family_folder = selectedFolder;
            MyVars1.singleton._family_path = familyName;

            MyVars1.singleton.FamilyName = familyName;
            MyVars1.singleton.FamilyPath = selectedFolder;
            MyVars1.singleton.FamilyFolder = selectedFolder + "\\" + familyName + ".rfa";
            MyVars1.singleton.mPoint = System.Windows.Forms.Cursor.Position;

            MakeRequest(RequestId.Select);
        }

        //Mouse single right click display StackPanel is the parent
        //right mouse opens the info document of the family
        private void ImageName_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The document path is the displayed name plus DocType, and no .rnm replacement is
            // applied on this path.
            UIElementCollection mine = ((StackPanel)sender).Children;
            string familyName = "";

            foreach (UIElement itm in mine)
            {
                if (itm is TextBlock)
                {
                    TextBlock txtblk = itm as TextBlock;
                    familyName = txtblk.Text;
                }
            }

            // The association is checked before the file, so a missing association and a missing
            // document produce different messages.
            FileAssociationInfo fileAssociation = new FileAssociationInfo(MyVars1.singleton.DocType);

            if (fileAssociation.Exists)
            {
                string fl = selectedFolder + "\\" + familyName + MyVars1.singleton.DocType;

                if (File.Exists(fl))
                {
                    System.Diagnostics.Process.Start(fl);
                }
                else
                {
                    TaskDialog.Show("Error", "File " + fl + " not found.");
                } 
            }
            else
            {
                TaskDialog.Show("Error", "No association for file type " + MyVars1.singleton.DocType);
            }
        }

        /// <summary>
        /// get the path to resources
        /// </summary>
        /// <returns></returns>

        private string _InstallPath()
        {
            string _path = "";
            _path = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);

            if (_path.StartsWith(@"file:\"))
            {
                _path = _path.Substring(@"file:\".Length);
            }

            return _path;

        }

        /// <summary>
        /// filter the list box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // This reapplies the current filter text to the selected folder. With no folder
            // selected, nothing happens.
            if (selectedFolder != "")
            {
                string Filttxt = Filt.Text;
                FileExistsRFARecursive(selectedFolder + "\\", ".rfa", Filttxt);
            }
        }

        /// <summary>
        /// check the folder for the Forma icons and then display them
        /// Ver 2.2 check that image is blank for rvt.htm .rtf in IMGTYP
        /// </summary>
        /// <param name="dir"></param>
        private void FileExistsRFARecursive(string dir, string fileType, string Filttxt)
        {
            // Process the list of files found in the directory.
            string targetDirectory = dir;

            // The list is built from the files directly in dir whose path contains fileType, and
            // it is bound to the list box. Icons that every family shares come from the install
            // folder's Resources.
            string ass_path = _InstallPath();

            string toolTipMsg = "";

            // A new list replaces the old one on every call, so the previous results are dropped
            // even when nothing matches.
            Items = new List<Item>();

            string[] filePaths = System.IO.Directory.GetFiles(targetDirectory);

            foreach (string fileName in filePaths)
            {
                //seatch file type only ie .rfa in our case
                if (fileName.Contains(fileType))
                {
                    if (Filttxt == "")
                    {
                        //knows this is the rvt family path not the filter
                        //test to see if this file has one of the .rnm files associated with it
                        string fileFullNameNoExt = Path.GetFileNameWithoutExtension(fileName);
                        string filepath1 = Path.GetDirectoryName(fileName) + "\\" + fileFullNameNoExt;

                        //test for various images
                        string tt1 = "";
                        string tt2 = "";
                        // The thumbnail is the sibling file with the ImagType extension, or
                        // missing.png if there is none. The info icon and the two-line tooltip
                        // appear only when a DocType document sits beside the family, e.g.
                        // Door.pdf next to Door.rfa when DocType is .pdf.
                        if (File.Exists(filepath1 + MyVars1.singleton.ImagType))
                        {
                            tt1 = filepath1 + MyVars1.singleton.ImagType;
                        }
                        else
                        {
                            tt1 = ass_path + "\\Resources\\missing.png";
                        }

                        if (File.Exists(filepath1 + MyVars1.singleton.DocType))
                        {
                            tt2 = ass_path + "\\Resources\\info.png";

                            toolTipMsg = "Left click to place" + Environment.NewLine + "Right click for info";
                        }
                        else
                        {
                            tt2 = ass_path + "\\Resources\\blank.png";

                            toolTipMsg = "Left click to place";
                        }

                        //test if there is a name to use other than filter
                        if (File.Exists(filepath1 + ".snm"))
                        {
                            // The first line of a matching .snm file becomes the displayed name,
                            // and that name is what the click handlers later read back.
                            using (StreamReader sr = new StreamReader(filepath1 + ".snm"))
                            {
                                fileFullNameNoExt = sr.ReadLine();
                                sr.DiscardBufferedData();
                                sr.Close();                            
                            }
                        }

                        Item item = new Item();
                        item.Name = fileFullNameNoExt;
                        item.Tip = toolTipMsg;
                        item.PictureID = tt1;
                        item.PictureIDover = tt2;
                        Items.Add(item);
                    }
                    else
                    {
                        //filtered list from Button_click
                        if (fileName.ToLower().Contains(Filttxt.ToLower()))
                        {
                            //knows this is the rvt family path not the filter
                            //test to see if this file has one of the .rnm files associated with it
                            string fileFullNameNoExt = Path.GetFileNameWithoutExtension(fileName);
                            // This branch is reached only when the full lowercased path contains
                            // the lowercased filter. A filter matching a folder name therefore
                            // lists every family in that folder, e.g. door matches
                            // C:\Fam\Doors\A.rfa.
                            string filepath1 = Path.GetDirectoryName(fileName) + "\\" + fileFullNameNoExt;

                            //test for various images
                            string tt1 = "";
                            string tt2 = "";

                            if (File.Exists(filepath1 + MyVars1.singleton.ImagType))
                            {
                                tt1 = filepath1 + MyVars1.singleton.ImagType;
                            }
                            else
                            {
                                tt1 = ass_path + "\\Resources\\missing.png";
                            }

                            if (File.Exists(filepath1 + MyVars1.singleton.DocType))
                            {

                                tt2 = ass_path + "\\Resources\\info.png";

                                toolTipMsg = "Left click to place" + Environment.NewLine + "Right click for info";
                            }
                            else
                            {

                                tt2 = ass_path + "\\Resources\\blank.png";

                                toolTipMsg = "Left click to place";
                            }

                            // Unlike the unfiltered branch, no .snm name is applied, so filtered
                            // entries show the file name.
                            Item item = new Item();
                            item.Name = fileFullNameNoExt;
                            item.Tip = toolTipMsg;
                            item.PictureID = tt1;
                            item.PictureIDover = tt2;
                            Items.Add(item);
                        }

                    }
                }
            }

            // List<T> raises no change notifications, so the list is bound only once it is
            // complete, and Refresh redraws the list box from it.
            ListBoxConverter.ItemsSource = Items;
            ListBoxConverter.Items.Refresh();

        }

        //get the hyperlink website to open

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link is opened through the shell, so it goes to the default handler for its
            // scheme.
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// clear the filter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // This clears the filter and relists the whole folder. With no folder selected, the
            // filter text is left unchanged.
            if (selectedFolder != "")
            {
                Filt.Text = "";
                string Filttxt = Filt.Text;
                FileExistsRFARecursive(selectedFolder + "\\", ".rfa", Filttxt);
            }
        }

        #region simulate key hits for autoloader
        /// <summary>
        /// This posts each character of a string as a key-down and key-up message pair to the
        /// current process's main window. PostMessage only queues the messages, so they are handled
        /// after control returns to the message loop.
        /// </summary>
        public class Press
        {

            private enum KEYBOARD_MSG : UInt32
            {
                WM_KEYDOWN = 0x0100,
                WM_KEYUP = 0x0101
            }

            private enum WH_KEYBOARD_LPARAM : UInt32
            {
                KEYDOWN = 0x00000001,
                KEYUP = 0xC0000001
            }

            /// <summary>
            /// Only VKEY_TO_SCANCODE from this map is used.
            /// </summary>
            private enum MVK_MAP_TYPE : UInt32
            {
                VKEY_TO_SCANCODE = 0x00,
                SCANCODE_TO_VKEY = 0x01,
                VKEY_TO_CHAR = 0x02,
                SCANCODE_TO_LR_VKEY = 0x03
            }

            [DllImport("USER32.DLL", CharSet = CharSet.Auto)]
            public static extern bool PostMessage(IntPtr hWnd, UInt32 msg, UInt32 wParam, UInt32 lParam);

            // Statics

            [DllImport("user32.dll")]
            static extern UInt32 MapVirtualKey(UInt32 uCode, UInt32 uMapType);

            static void OneKey(IntPtr handle, Char letter)
            {
                // The char value is used directly as the virtual-key code, which equals the
                // character code for A to Z and 0 to 9.
                UInt32 scan = MapVirtualKey(letter, (UInt32)(MVK_MAP_TYPE.VKEY_TO_SCANCODE));
                // The scan code is shifted into bits 16 to 23 of lParam and combined with the flag
                // value for the down or up message.
                UInt32 key_Down = (UInt32)(WH_KEYBOARD_LPARAM.KEYDOWN) | (scan << 16);
                UInt32 key_Up = (UInt32)(WH_KEYBOARD_LPARAM.KEYUP) | (scan << 16);
                PostMessage(handle, (UInt32)KEYBOARD_MSG.WM_KEYDOWN, letter, key_Down);
                PostMessage(handle, (UInt32)KEYBOARD_MSG.WM_KEYUP, letter, key_Up);
            }

            public static void Keys(string command)
            {
                IntPtr ptr;

                // The target is the main window of the current process, and characters are posted
                // in string order.
                ptr = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;

                foreach (char letter in command)
                {
                    OneKey(ptr, letter);
                }
            } 
        #endregion
        }

    }
}
