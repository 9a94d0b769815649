/*
 * Builds the FTP test view and creates its right bar view once in the constructor. The
 * IHasRightBar RightBar property then always returns that same instance.
 */
using System.Windows;
using EvriNia.Main;
using EvriNia.Settings.Bike;
using EvriNia.Training;

namespace EvriNia.OtherRides
{
    /// <summary>
    /// Interaction logic for FtpTestView.xaml
    /// </summary>
    public partial class FtpTestView : IHasRightBar
    {
        private readonly FtpTestRightBarView _rightBar;

        public FtpTestView()
        {
            InitializeComponent();

            _rightBar = new FtpTestRightBarView();
        }

        public FrameworkElement RightBar => _rightBar;
    }
}
