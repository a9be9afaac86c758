/*
 * Module entry control. It builds the incoming channel list view model, binds it to mainView, and
 * passes that model's progress callbacks on to the host as this control's events.
 */
namespace CAN02
{
    using HelperClasses;
    using Melmevo.Comms.ModuleLowLevel;
    using System;
    using System.Windows.Controls;

    public partial class UserControl1 : IMelmevoModule
    {
        #region Module Instance Methods

        public event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;
        public event EventHandler ProgressComplete;

        public UserControl1(UnitInformation UnitInfo, COMPort.ProtocolTypes ProtocolType, COMPort comPort)
        {
            // Must run first, because it creates mainView, which the binding below and
            // AddMenuItems both use.
            InitializeComponent();
            Binder.Bind(new IncomingChannelListViewModel(UnitInfo, comPort, ProtocolType, OnProgressUpdated, OnProgressComplete), mainView);
        }

        /// <summary>
        /// Merges mainView's own menu into the host application menu at position InsertAt.
        /// </summary>
        public void AddMenuItems(Menu ApplicationMenu, int InsertAt)
        {
            MenuItems.AddToMainForm(ApplicationMenu, mainView.mainMenu, InsertAt);
        }

        /// <summary>
        /// Re-raises the event with this control as sender, so the host sees the module as the
        /// source. If nothing is subscribed, nothing happens.
        /// </summary>
        public void OnProgressComplete(object sender, EventArgs e)
        {
            if (ProgressComplete != null)
            {
                ProgressComplete(this, e);
            }
        }

        public void OnProgressUpdated(object sender, ProgressUpdatedEventArgs e)
        {
            if (ProgressUpdated != null)
            {
                ProgressUpdated(this, e);
            }
        }

        #endregion
    }
}
