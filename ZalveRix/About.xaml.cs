using System;
using System.Resources;
using System.Windows;
using Melmevo.AssemblyInformation;
using Melmevo.ModuleDefinitions;
using Melmevo.Comms.ModuleLowLevel;

namespace ZalveRix
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public About()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="unitInfo">The unit information</param>
        public About(UnitInformation unitInfo)
        {
            InitializeComponent();
            // The title joins the "About" resource with the main window title.
            Title = string.Format("{0} {1}", Application.Current.Resources["About"], Application.Current.MainWindow.Title);

            product.Text = Application.Current.MainWindow.Title;
            version.Text = AssemblyInformation.Version;
            company.Text = AssemblyInformation.CopyRightInformation;

            // If no module matches the model number, the panel is still shown but its unit fields
            // are not set here.
            if ((unitInfo != null) && (unitInfo.ModelNumber != null))
            {
                unitInformation.Visibility = Visibility.Visible;
                // There is no break, so if several modules share the model number the last match
                // sets the fields.
                foreach (var unitModule in ModuleList.Unit)
                {
                    if (unitModule.ModelNumber == unitInfo.ModelNumber)
                    {
                        unitType.Text = string.Format("{0} {1}", Application.Current.Resources["UnitType"], unitModule.MelmevoName);
                        // The serial number is cast to int and zero-padded to six digits, so 42
                        // shows as "000042".
                        unitSerialNumber.Text = string.Format("{0} {1}", Application.Current.Resources["UnitSerialNumber"], ((int)unitInfo.SerialNumber).ToString("000000"));

                        // A version of 0.0.0 counts as unknown, so the line is hidden.
                        if ((unitInfo.Major == 0) && (unitInfo.Minor == 0) && (unitInfo.Build == 0))
                        {
                            unitFirmwareVersion.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            unitFirmwareVersion.Text = string.Format("{0} {1}.{2} {3} {4}", Application.Current.Resources["UnitFirmwareVersion"], unitInfo.Major, unitInfo.Minor, Application.Current.Resources["Build"], unitInfo.Build);
                        }

                        if (string.IsNullOrEmpty(unitInfo.FirmwareString))
                        {
                            unitFirmwareString.Text = string.Empty;
                        }
                        else
                        {
                            unitFirmwareString.Text = string.Format("{0} {1}", Application.Current.Resources["UnitFirmwareDetails"], unitInfo.FirmwareString);
                        }
                    }
                }
            }
            else
            {
                // With no unit shown, the product text moves 50 units down and its other margins
                // stay the same.
                product.Margin = new Thickness(product.Margin.Left, product.Margin.Top + 50, product.Margin.Right, product.Margin.Bottom);
            }
        }
    }
}
