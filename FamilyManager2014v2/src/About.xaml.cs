/*
 * Fills the About window from the Branding section of a Settings.ini found under a Resources
 * folder. It also shows a company logo and, when present, an About.rtf text, and opens the website
 * link with the system's default handler. The base folder is the family path held in the shared
 * MyVars1 singleton, or the add-in's install folder when that is empty.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;


namespace FamilyManager2014v2
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link's address to the shell, which opens it with the default program for
            // that kind of URI.
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }

        public About()
        {
            InitializeComponent();
            string path;
            // An empty FamilyNameIniPath falls back to the folder that holds the add-in assembly.
            if (MyVars1.singleton.FamilyNameIniPath != "")
            {
                path = MyVars1.singleton.FamilyNameIniPath;
            }
            else
            {
                path = ExtApp._InstallPath();
            }
            Inifile ini = new Inifile(path + @"\Resources\Settings.ini");
            company.Text = ini.IniReadValue("Branding", "CompanyName");
            Address1.Text = ini.IniReadValue("Branding", "Address1");
            Address2.Text = ini.IniReadValue("Branding", "Address2");
            Address3.Text = ini.IniReadValue("Branding", "Address3");
            Telephone.Text = "Telephone: " + ini.IniReadValue("Branding", "Phone");
            string website = ini.IniReadValue("Branding", "Website");
            // new Uri throws on an empty string, so a blank Website entry leaves the link with no
            // target while its text shows blank.
            if (website != "")
            {
                hyp.NavigateUri = new Uri(website);
            }
            hyptxt.Text = website;
            string logopath = path + @"\Resources\companylogo.png";
            imgTitle.Source = new BitmapImage(new Uri(logopath));
            // The RTF body is optional; without the file the rich text box keeps its existing
            // content.
            if (System.IO.File.Exists(path + @"\Resources\About.rtf"))
            {
                TextRange range;
                System.IO.FileStream fStream;
                range = new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd);
                using (fStream = new System.IO.FileStream(path + @"\Resources\About.rtf", System.IO.FileMode.OpenOrCreate))
                {
                    range.Load(fStream, DataFormats.Rtf);
                }
            }            
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
