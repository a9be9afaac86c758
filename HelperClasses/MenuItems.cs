using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
namespace HelperClasses
{
    public static class MenuItems
    {
        /// <summary>
        /// Add the menu items from the a modules menu to the main moudle menu
        /// </summary>
        /// <param name="ApplicationMenu">The menu to be added to</param>
        /// <param name="UnitMenu">The children of the menu item to be copied</param>
        /// <param name="InsertAt">Position to insert the menu items</param>
        public static void AddToMainForm(Menu ApplicationMenu, Menu UnitMenu, int InsertAt)
        {
            while (UnitMenu.Items.Count > 0)
            {
                MenuItem mi = (MenuItem)UnitMenu.Items[0];
                UnitMenu.Items.Remove(mi);
                ApplicationMenu.Items.Insert(InsertAt++, mi);
            }
            if (UnitMenu.Parent is Panel)
            {
                ((Panel)UnitMenu.Parent).Children.Remove(UnitMenu);
            }
        }
    }
}
