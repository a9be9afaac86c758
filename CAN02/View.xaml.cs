namespace CAN02
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for CAN02_View.xaml
    /// </summary>
    public partial class View : UserControl
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="View"/> class.
        /// </summary>
        public View()
        {
            this.InitializeComponent();
        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// Sends the whole current selection rather than the change in e, so the view model always
        /// holds the full set. It is skipped when DataContext is not an
        /// IncomingChannelListViewModel.
        /// </summary>
        private void OnIncomingChannelsSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Click on the listbox to update the view model
            var incomingChannelListViewModel = this.DataContext as IncomingChannelListViewModel;
            if (incomingChannelListViewModel == null)
            {
                return;
            }

            incomingChannelListViewModel.SelectedChannels = this.incomingChannelsListBox.SelectedItems;
        }
        #endregion
    }
}
