/*
 * Code-behind for the pre-training right bar; its constructor only loads the layout defined in the
 * matching XAML.
 */
using System.Windows.Controls;

namespace EvriNia.OnlineRaces
{
        /// <summary>
        /// Interaction logic for PretrainingRightBarView.xaml
        /// </summary>
        public partial class PretrainingRightBarView : UserControl
        {
                public PretrainingRightBarView()
                {
                        InitializeComponent();
                }
        }
}
