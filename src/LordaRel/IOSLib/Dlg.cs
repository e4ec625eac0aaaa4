/*
 * Wraps the older alert-view and action-sheet controls in one-call helpers that build the control,
 * show it at once and pass the user's choice to a callback. The three alert helpers differ only in
 * their button titles and in whether the callback gets a bool. Their callbacks may be null. The
 * action-sheet helper passes the raw button index on to its callback and does not return the
 * sheet.
 */
using System;
using UIKit;

namespace LordaRel.IOSLib
{
    class Dlg
    {
        public Dlg()
        {
        }

        /// <summary>
        /// Any button dismisses the alert, and the callback then runs with no arguments. The alert
        /// is returned so the caller can keep a reference to it.
        /// </summary>
        public static UIAlertView Alert(string title, string desc, Action cb)
        {
            var dlg = new UIAlertView(title, desc, null, "OK");
            dlg.Clicked += (object o, UIButtonEventArgs e) =>
            {
                if (cb != null)
                    cb();
            };
            dlg.Show();
            return dlg;
        }

        /// <summary>
        /// Cancel is button 0 and OK is button 1, so the callback gets true only when OK was
        /// tapped.
        /// </summary>
        public static UIAlertView Confirm(string title, string desc, Action<bool> cb)
        {
            var dlg = new UIAlertView(title, desc, null, "Cancel", "OK");
            dlg.Clicked += (object o, UIButtonEventArgs e) =>
            {
                if (cb != null)
                    cb(e.ButtonIndex == 1);
            };
            dlg.Show();
            return dlg;
        }

        /// <summary>
        /// Same as Confirm, but the second button reads "Delete", and tapping it is what yields
        /// true.
        /// </summary>
        public static UIAlertView ConfirmDelete(string title, string desc, Action<bool> cb)
        {
            var dlg = new UIAlertView(title, desc, null, "Cancel", "Delete");
            dlg.Clicked += (object o, UIButtonEventArgs e) =>
            {
                if (cb != null)
                    cb(e.ButtonIndex == 1);
            };
            dlg.Show();
            return dlg;
        }

        /// <summary>
        /// The callback receives the sheet's ButtonIndex unchanged, and Cancel counts as a button.
        /// The caller therefore has to map the index back to entries itself. This callback is not
        /// checked for null.
        /// </summary>
        public static void Pick(UIView vw, string title, string[] entries, Action<int> cb)
        {
            var menu = new UIActionSheet(title, null, "Cancel", null, entries);
            menu.Style = UIActionSheetStyle.Default;
            menu.Clicked += delegate (object sender, UIButtonEventArgs args)
            {
                cb(((int)args.ButtonIndex));
            };
            menu.ShowInView(vw);
        }
    }
}
