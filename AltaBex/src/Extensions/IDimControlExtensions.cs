/*
 * Shows a modal dialog while a dimming overlay on the given control is visible. Both public
 * overloads wrap the dialog's ShowDialog call in a delegate and pass it to a helper, which shows
 * the overlay before that call and collapses it after.
 */
using AltaBex.DialogWindow;
using AltaBex.Interfaces;
using System;

namespace AltaBex.Extensions
{
    internal static class IDimControlExtensions
    {
        public static bool? ShowDialogAbove(
            this IDimControl dimControl,
            MessageBox messageBox)
        {
            return ShowDialog(dimControl, () => messageBox.ShowDialog());
        }

        public static bool? ShowDialogAbove(
            this IDimControl dimControl,
            System.Windows.Window window)
        {
            return ShowDialog(dimControl, () => window.ShowDialog());
        }

        private static bool? ShowDialog(IDimControl dimControl, Func<bool?> showDialogMethod)
        {
            try
            {
                dimControl.Overlay.Visibility = System.Windows.Visibility.Visible;
                return showDialogMethod();
            }
            finally
            {
                // This runs in finally, so the overlay is collapsed again even when the dialog
                // throws.
                dimControl.Overlay.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Generic form of the same overlay handling, for delegates that return a type other than
        /// bool?.
        /// </summary>
        private static T ShowDialog<T>(IDimControl dimControl, Func<T> showDialogMethod)
        {
            try
            {
                dimControl.Overlay.Visibility = System.Windows.Visibility.Visible;
                return showDialogMethod();
            }
            finally
            {
                dimControl.Overlay.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
    }
}
