/*
 * Lets the user commit a bit timing row from the results grid to the view model, either by
 * double-clicking the grid or by pressing OK. Both paths go through AcceptChanges, which closes
 * the window only when a row is selected and the panel's data context is a
 * SetCanBaudRateViewModel; otherwise the dialog stays open. The radio buttons write the sample
 * count straight into that view model.
 */
namespace CAN02
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Melmevo.WPF.Controls;
   
    /// <summary>
    /// Interaction logic for SetCanBaudRate.xaml
    /// </summary>
    public partial class SetCanBaudRate : Window
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="SetCanBaudRate"/> class.
        /// </summary>
        public SetCanBaudRate()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods

        #region event handlers

        /// <summary>
        /// Double-clicking behaves like OK, so a double-click with no selected row does nothing.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this.AcceptChanges();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.AcceptChanges();
        }

        /// <summary>
        /// The checked radio button chooses the number of samples.
        /// </summary>
        private void NumberOfSamplesRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ((SetCanBaudRateViewModel)this.mainPanel.DataContext).NumberOfSamples = (sender == this.threeSamplesRadioButton) ? NumberOfSamples.Three : NumberOfSamples.One;
        }
        #endregion

        #region Private methods

        private void AcceptChanges()
        {
            // If an item is selected
            if (this.resultsDataGrid.SelectedItem != null)
            {
                // Get viewmodel
                var viewModel = this.mainPanel.DataContext as SetCanBaudRateViewModel;

                // A selected item that is not a BitTimingSetting is ignored.
                BitTimingSetting bitTimingSetting = this.resultsDataGrid.SelectedItem as BitTimingSetting;
                if (viewModel != null && bitTimingSetting != null)
                {
                    // Set settings
                    viewModel.SetBaudRate(bitTimingSetting);

                    // The caller's ShowDialog call then returns true.
                    this.DialogResult = true;
                    this.Close();
                }
            }
        }
        #endregion
        #endregion
    }
}
