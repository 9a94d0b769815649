using System.Windows;

namespace EvriNia.Controls
{
    /// <summary>
    /// A modal dialog over its owner window (the main window when none is given).
    /// </summary>
    public class VTDialog : Window
    {
        public VTDialog()
            : this(null)
        {
        }

        public VTDialog(Window owner)
        {
            // Falls back to the main window, or to no owner at all when there is no application.
            owner = owner ?? Application.Current?.MainWindow;
            // WPF throws when Owner is the window itself or a window that has not been shown, so
            // such owners are skipped.
            if (owner != null && owner != this && owner.IsVisible)
                Owner = owner;
            // Centres on the owner when one was taken, else on the screen.
            WindowStartupLocation = Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
        }

        protected object _result;

        /// <summary>
        /// Shows the dialog and returns what it was closed with (null when closed without a result).
        /// </summary>
        public object ShowDialogWithResult()
        {
            // The reset keeps a dialog closed without a result from returning an earlier one.
            _result = null;
            ShowDialog();
            return _result;
        }

        public void CloseWithResult(object result)
        {
            _result = result;
            Close();
        }
    }
}
