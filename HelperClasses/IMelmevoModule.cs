using System;
using System.Windows.Controls;
using System.Windows;

namespace HelperClasses
{
    public interface IMelmevoModule
    {
        /// <summary>
        /// Add Menu items to an application Menu
        /// </summary>
        /// <param name="menu"></param>
        /// <param name="InsertAt"></param>
        void AddMenuItems(Menu menu, int InsertAt);
        event EventHandler<ProgressUpdatedEventArgs> ProgressUpdated;
        event EventHandler ProgressComplete;
        /// <summary>
        /// These match the two events' handler signatures, so they can be subscribed directly to
        /// another source's progress events.
        /// </summary>
        void OnProgressUpdated(object sender, ProgressUpdatedEventArgs e);
        void OnProgressComplete(object sender, EventArgs e);
    }
}
