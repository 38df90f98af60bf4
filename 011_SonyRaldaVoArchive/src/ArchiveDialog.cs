/*
 * Hosts the archive wizard in a navigation window and owns the ArchiveChoices that every page
 * shares. The constructor loads saved settings from VegasArchive.settings, seeds the choices with
 * the current project's file name and any preset archive type, and navigates to WizardStart. With
 * a preset type it wraps the single page, otherwise the type-selection page. When the wizard ends,
 * wizardReturn stores the chosen folder as LastFolder on finish and sets DialogResult, which
 * ArchiveCommand reads. The window also gets a title-bar context-help button whose click opens
 * Vegas help.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using System.IO;     // Path
using Sony.Vegas;
using Sony.RaldaVo.Archive;

using System.Windows.Interop;     // WindowInteropHelper
using System.Runtime.InteropServices;   // windows API: PInvoke

namespace Sony.RaldaVo.Archive
{
    /// <summary>
    /// Interaction logic for ArchiveDialog.xaml
    /// </summary>
    public partial class ArchiveDialog : NavigationWindow
    {
        private ArchiveChoices choices;
        #region Help
        const UInt32 WS_EX_CONTEXTHELP = 0x400;
        const Int32 GWL_EXSTYLE = (-20);
        const int WM_SYSCOMMAND = 0x0112;
        const int SC_CONTEXTHELP = 0xF180;
        const uint IDH_IDD_EXPORT_OTHER = 0x15FE2; // all the "other" rendering formats map to this topic.  

        [DllImport("user32.dll")]
        extern static UInt32 GetWindowLong(IntPtr hwnd, Int32 index);

        [DllImport("user32.dll")]
        extern static Int32 SetWindowLong(IntPtr hwnd, Int32 index, UInt32 newStyle);



        /// <summary>
        /// The window handle exists only from OnSourceInitialized onward. So this is where
        /// WS_EX_CONTEXTHELP is added to the extended style and the message hook is installed.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            UInt32 oldStyle = GetWindowLong(hwnd, GWL_EXSTYLE);
            UInt32 newStyle = oldStyle | WS_EX_CONTEXTHELP;
            SetWindowLong(hwnd, GWL_EXSTYLE, newStyle);
            ((HwndSource)PresentationSource.FromVisual(this)).AddHook(new HwndSourceHook(HelpHook));
        }

        private IntPtr HelpHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Win32 reserves the low four bits of a WM_SYSCOMMAND code, so they are masked off
            // before the comparison. Setting handled skips the default context-help processing.
            if ((msg == WM_SYSCOMMAND) && ((((int)(long)wParam) & 0xFFF0) == SC_CONTEXTHELP)) // ContextHelp Button clicked
            {
                ShowHelp();
                handled = true;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Uses the default topic unless the chosen type implements IArchiveTypeHelpProvider, in
        /// which case that type's HelpID is shown. It returns the help call's result.
        /// </summary>
        public int ShowHelp()
        {
            uint helpId = IDH_IDD_EXPORT_OTHER;
            if (choices.ArchiveType != null)
            {
                IArchiveTypeHelpProvider provider = choices.ArchiveType as IArchiveTypeHelpProvider;
                if (provider != null)
                {
                    helpId = provider.HelpID;
                }
            }
            IntPtr hwnd = new WindowInteropHelper(this).Handle;
            return Sony.Vegas.Vegas.COM.ShowHelp(hwnd, helpId);
        }


#endregion //Help

        public ArchiveChoices Choices { get { return choices; } }
        
        public ArchiveDialog(String projectFileName, IArchiveType archiveType)
            : this(projectFileName, null, archiveType)
        {
        }

        public ArchiveDialog(String oldProjectFileName, Vegas.Project project, IArchiveType archiveType)
        {

            Sony.Vegas.Vegas vegas;

            // Settings live in local application data. With a project given, the Vegas-specific
            // data path replaces it, and any failure there keeps the default. The two-argument
            // constructor passes a null project and skips the lookup.
            String appSettingsFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (project != null)
            {
                try
                {
                    vegas = (Sony.Vegas.Vegas)DomainManager.VegasDomainManager.GetVegas();
                    appSettingsFolder = vegas.GetApplicationDataPath(Environment.SpecialFolder.LocalApplicationData);
                }
                catch (Exception) { }
            }


            String fileName = Path.Combine(appSettingsFolder, "VegasArchive.settings");
            XmlSettings settings = new XmlSettings(fileName);
            try
            {
                settings.Load();
            }
            catch (Exception) { } // OK if it fails to load
            choices = new ArchiveChoices(settings);
            choices.Project = project;
            if (oldProjectFileName != null && !"".Equals(oldProjectFileName))
            {
                // Keeps the folder chosen by ArchiveChoices but takes the file name from the
                // current project. For example, a default of "D:\Archives\<default name>" with
                // project "C:\Work\Show.veg" gives "D:\Archives\Show.veg".
                choices.ProjectFile = Path.Combine(Path.GetDirectoryName(choices.ProjectFile),
                    Path.GetFileName(oldProjectFileName));
            }
            if (archiveType != null)
            {
                choices.ArchiveType = archiveType;
                // InitialConform lets the preset type adjust the choices before any page is built
                // from them.
                archiveType.InitialConform(choices);
            }


            // Pages move through their own Back, Forward and Stop commands, so the window's
            // navigation bar is hidden.
            ShowsNavigationUI = false;

           
            InitializeComponent();

            WizardBase content;
            if (archiveType != null)
                content = new ArchiveDialogSinglePage(choices);
            else
                content = new ArchiveDialogTypePage(choices);


            var start = new WizardStart(choices, content);
            start.End += wizardReturn;
            Navigate(start);

        }

        private void wizardReturn(object sender, Result result)
        {
            if (result == Result.Finished)
            {
                try
                {
                    XmlSettings settings = this.choices.Settings;
                    // LastFolder is saved only for a finished wizard with a backing file. Save
                    // errors are swallowed so that DialogResult below is still set.
                    if (settings != null && settings.SettingsFile != null)
                    {
                        settings.SetString("LastFolder", Path.GetDirectoryName(choices.ProjectFile));
                        settings.Save();
                    }
                }
                catch (Exception) { } // OK if it fails to save
            }
            // Set only if not already set: true exactly when the wizard finished.
            if (!this.DialogResult.HasValue)
                this.DialogResult = (result == Result.Finished);

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
