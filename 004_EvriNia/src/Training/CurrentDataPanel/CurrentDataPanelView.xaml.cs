/*
 * Code-behind of the live data panel; it only loads its markup.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    public partial class CurrentDataPanelView
    {
        public CurrentDataPanelView()
        {
            InitializeComponent();
        }
    }
}
