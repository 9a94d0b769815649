/*
 * Code-behind for the career task control that loads its XAML and exposes a DashboardStyle flag
 * that markup can bind or set.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriNia.User
{
    /// <summary>
    /// Interaction logic for CareerTaskView.xaml
    /// </summary>
    public partial class CareerTaskView : UserControl
    {

        /// <summary>
        /// The property is registered without metadata, so the flag defaults to false.
        /// </summary>
        public static readonly DependencyProperty DashboardStyleProperty =
            DependencyProperty.Register("DashboardStyle", typeof(bool), typeof(CareerTaskView));

        public CareerTaskView()
        {
            InitializeComponent();
        }

        public bool DashboardStyle
        {
            get { return (bool)GetValue(DashboardStyleProperty); }
            set { SetValue(DashboardStyleProperty, value); }
        }

    }
}
