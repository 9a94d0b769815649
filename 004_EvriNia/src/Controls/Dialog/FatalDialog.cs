using System;
using System.Windows;

namespace EvriNia.Controls.Dialog
{
    /// <summary>
    /// A fatal error: the application closes unless the user continues (when that is allowed).
    /// </summary>
    public class FatalDialog : InfoDialog
    {
        public FatalDialog()
            : base(Properties.Resources.btnContinue, Properties.Resources.btnClose)
        {
            Title = "FATAL ERROR";
        }

        public bool ContinueVisible
        {
            get { return _buttons.Children[0].Visibility == Visibility.Visible; }
            set { _buttons.Children[0].Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (!ContinueVisible || !Properties.Resources.btnContinue.Equals(_result))
                Application.Current.Shutdown();
        }
    }
}
