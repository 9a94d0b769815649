/*
 * Code-behind that only loads the XAML for the TP workout list.
 */
namespace EvriNia.Workouts.Tp
{
    public partial class TpWodListView
    {
        public TpWodListView()
        {
            InitializeComponent();
        }

    }
}
