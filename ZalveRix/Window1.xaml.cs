/*
 * Main window that reads the connected module's identity when it loads, waits for the
 * supported-modules check to finish, then has the module's library loaded and, once found, hosts
 * that library's control and its menu items. The port, the protocol and unitInfo are handed on to
 * that control, so unitInfo must be read in Window_Loaded before either later handler uses it.
 * Progress events from the hosted module drive the status bar, and the not supported, not found
 * and no internet cases each end in an information box.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using HelperClasses;
using Melmevo.Comms.ModuleLowLevel;

namespace ZalveRix
{
    /// <summary>
    /// Interaction logic for Window1.xaml, the main window
    /// </summary>
    public partial class Window1
    {
        #region Fields

        /// <summary>
        /// One protocol is used both to read the identity and by the hosted control, so both speak
        /// to the module the same way.
        /// </summary>
        private const COMPort.ProtocolTypes ProtocolType = COMPort.ProtocolTypes.Standard;

        private readonly COMPort comPort = new COMPort();

        private UnitInformation unitInfo;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public Window1()
        {
            InitializeComponent();
            // Attached in the constructor, before Window_Loaded starts any loading, so the handler
            // is in place whenever the event is raised.
            ExternalDLL.RequiredDLLFound += ExternalDLL_RequiredDLLFound;
        }

        #endregion

        #region Event handlers

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            unitInfo = comPort.GetUnitInformation(ProtocolType);
            // The check's own handler is subscribed first, so SupportedModules.xml is up to date
            // before the plug-in is looked for.
            Internet.CheckSupportedModulesXMLIsUpToDate();
            Internet.FileDownloader.RunWorkerCompleted += FileDownloader_SupportedModulesChecked;
        }

        private void FileDownloader_SupportedModulesChecked(object sender, RunWorkerCompletedEventArgs e)
        {
            // Detaching at once means later completed downloads do not load the module library
            // again.
            Internet.FileDownloader.RunWorkerCompleted -= FileDownloader_SupportedModulesChecked;
            ExternalDLL.LoadModuleDLL(unitInfo);
        }

        private void ExternalDLL_RequiredDLLFound(object sender, RequiredDLLEventArgs e)
        {
            string message = null;
            switch (e.Status)
            {
                case RequiredDLLEventArgs.dllStatus.Found:
                    UserControl control = ExternalDLL.GetUserControl(e.RequiredDLL, unitInfo, ProtocolType, comPort);
                    IMelmevoModule module = control as IMelmevoModule;
                    // A control that does not implement IMelmevoModule is neither shown nor
                    // reported, since message stays null.
                    if (module != null)
                    {
                        moduleContent.Content = control;
                        module.AddMenuItems(mainMenu, 0);
                        module.ProgressUpdated += Module_ProgressUpdated;
                        module.ProgressComplete += Module_ProgressComplete;
                    }
                    break;
                case RequiredDLLEventArgs.dllStatus.NotSupported:
                    message = "The connected module is not supported.";
                    break;
                case RequiredDLLEventArgs.dllStatus.NotFound:
                    message = "The connected module's library could not be found.";
                    break;
                case RequiredDLLEventArgs.dllStatus.InternetUnavailable:
                    message = "The connected module's library could not be updated: no internet connection is available.";
                    break;
            }
            // Found and any unlisted status leave message null, so no box appears; the message
            // text serves as the resource key for the shown text.
            if (message != null)
            {
                MessageBox.Show(this, (string)Application.Current.Resources[message], (string)Application.Current.Resources["Information"], MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void Module_ProgressUpdated(object sender, ProgressUpdatedEventArgs e)
        {
            statusTextBlock.Text = e.ProgressText;
            statusProgressBar.Value = e.PercentDone;
        }

        private void Module_ProgressComplete(object sender, EventArgs e)
        {
            statusTextBlock.Text = string.Empty;
            // Resetting the bar lets the next operation start from empty.
            statusProgressBar.Value = 0;
        }

        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            About about = new About(unitInfo);
            about.Owner = this;
            about.ShowDialog();
        }

        #endregion
    }
}
