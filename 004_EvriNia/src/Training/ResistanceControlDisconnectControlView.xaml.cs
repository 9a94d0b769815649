using System.Windows.Controls;

namespace EvriNia.Training
{
    /// <summary>
    /// A warning that the trainer's resistance control of the rider is disconnected.
    /// </summary>
    public partial class ResistanceControlDisconnectControlView : UserControl
    {
        /// <summary>
        /// The code-behind does nothing beyond loading the XAML layout.
        /// </summary>
        public ResistanceControlDisconnectControlView()
        {
            InitializeComponent();
        }
    }
}
