/*
 * Message dialog with a single OK button, used by the updater to report results and errors. Its
 * text is set through Description.
 */
using System.Windows;
using EvriNia.Controls;

namespace EvriNia.Updater
{
    /// <summary>
    /// Interaction logic for UpdateMessageDlg.xaml
    /// </summary>
    public partial class UpdateMessageDlg : VTDialog
    {
        public UpdateMessageDlg()
        {
            InitializeComponent();
        }

        public UpdateMessageDlg(string description) : this()
        {
            Description = description;
        }

        public string Description
        {
            get => desc.Text;
            set => desc.Text = value;
        }

        private void OK_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
