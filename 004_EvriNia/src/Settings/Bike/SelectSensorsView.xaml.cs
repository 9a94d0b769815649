/*
 * Code-behind that only loads the sensor selection view's markup.
 */
using System.Windows.Controls;

namespace EvriNia.Settings.Bike
{
    public partial class SelectSensorsView : UserControl
    {
        public SelectSensorsView()
        {
            InitializeComponent();
        }
    }
}
