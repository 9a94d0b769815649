/*
 * Builds the free ride view and creates its right bar view once in the constructor. The
 * IHasRightBar RightBar property then always returns that same instance.
 */
using System.Windows;
using EvriNia.Main;
using EvriNia.Settings.Bike;
using EvriNia.Training;

namespace EvriNia.OtherRides
{
    /// <summary>
    /// Interaction logic for FreeRideView.xaml
    /// </summary>
    public partial class FreeRideView : IHasRightBar
    {
        private readonly FreeRideRightBarView _rightBar;

        public FreeRideView()
        {
            InitializeComponent();

            _rightBar = new FreeRideRightBarView();
        }

        public FrameworkElement RightBar => _rightBar;
    }
}
