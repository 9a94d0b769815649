/*
 * Code-behind for the pedal data view; its constructor only loads the XAML and nothing else.
 */
using System.Security.AccessControl;
using System.Windows.Controls;

namespace EvriNia.Training.PedalData
{
    /// <summary>
    /// Interaktionslogik für PedalDataView.xaml
    /// </summary>
    public partial class PedalDataView : UserControl
    {
        public PedalDataView()
        {
            InitializeComponent();
        }
    }
}
