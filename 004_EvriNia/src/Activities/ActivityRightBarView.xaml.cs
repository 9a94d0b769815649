/*
 * Code-behind for the activity side bar; it binds a new ActivityRightBarViewModel for the given
 * activity before the XAML is initialized.
 */
using alroVel.Activity;
using System.Windows;
using System.Windows.Controls;
using EvriNia.Controls;

namespace EvriNia.Activities
{
    /// <summary>
    /// Interaction logic for ActivityRightBarView.xaml
    /// </summary>
    public partial class ActivityRightBarView : UserControl
    {
        public ActivityRightBarView(dravivioActivity activity)
        {
            VTBind.BindModel(this, new ActivityRightBarViewModel(activity));
            InitializeComponent();
        }
    }
}
