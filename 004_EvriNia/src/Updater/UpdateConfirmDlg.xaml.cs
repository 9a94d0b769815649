/*
 * Yes/no confirmation dialog whose size depends on whether release notes are present. With notes
 * it is taller and shows them in a flow document; without notes the notes row collapses.
 */
using System.Windows;
using System.Windows.Documents;
using EvriNia.Controls;

namespace EvriNia.Updater
{
    /// <summary>
    /// Interaction logic for UpdateConfirmDlg.xaml
    /// </summary>
    public partial class UpdateConfirmDlg : VTDialog
    {
        public UpdateConfirmDlg()
        {
            InitializeComponent();
            // Setting Notes to null here starts the dialog in its compact layout, 150 high, until
            // notes are supplied.
            Notes = null;
        }

        public UpdateConfirmDlg(string description) : this()
        {
            Description = description;
        }

        public string Description
        {
            get => desc.Text;
            set => desc.Text = value;
        }

        public string Notes
        {
            set
            {
                // The blocks are cleared first, so setting Notes again replaces the text instead
                // of adding to it.
                fdDescrition.Document.Blocks.Clear();
                if (string.IsNullOrEmpty(value))
                {
                    fdDescrition.Visibility = Visibility.Collapsed;
                    fdDescriptionRow.Height = new GridLength(0);
                    Height = 150;
                }
                else
                {
                    fdDescrition.Visibility = Visibility.Visible;
                    fdDescrition.Document.Blocks.Add(new Paragraph(new Run(value)));
                    fdDescriptionRow.Height = new GridLength(1, GridUnitType.Star);
                    Height = 300;
                }
            }
        }

        private void OK_OnClick(object sender, RoutedEventArgs e)
        {
            // Only OK sets true. Closing any other way leaves DialogResult not true, which the
            // updater's == true checks treat as a refusal.
            DialogResult = true;
        }
    }
}
