/*
 * Fills a stack panel with one icon for each connection interface named in the data context, which
 * must be a sequence of interface values. Icons follow the enum's declaration order rather than
 * the sequence order, and a value listed twice yields only one icon. The panel is rebuilt each
 * time the data context changes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using alroVel.Device;
using EvriNia.Controls.Converters;

namespace EvriNia.Settings.Bike
{
    public partial class DeviceConnectionInterfacesImageControl : UserControl
    {
        public DeviceConnectionInterfacesImageControl()
        {
            this.InitializeComponent();

            this.DataContextChanged += this.DeviceConnectionInterfacesControl_DataContextChanged;
        }

        private void DeviceConnectionInterfacesControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A data context of any other type returns before the panel is cleared, so the
            // previous icons remain.
            if (!(this.DataContext is IEnumerable<dravivioDeviceConnectionInterface>)) return;

            this.ReinitIcons();
        }

        private void ReinitIcons()
        {
            var dest = this.stackPanel.Children;
            dest.Clear();

            var enumerable = this.DataContext as IEnumerable<dravivioDeviceConnectionInterface>;
            if (enumerable == null) return;

            // Copied into a list so Contains can run once per enum value without enumerating the
            // source again.
            var list = new List<dravivioDeviceConnectionInterface>(enumerable);
            foreach (dravivioDeviceConnectionInterface iface in System.Enum.GetValues(typeof(dravivioDeviceConnectionInterface)))
            {
                if (list.Contains(iface))
                {
                    Path addSensorIconPath = CreateIcon(iface);
                    if (addSensorIconPath != null)
                        dest.Add(addSensorIconPath);
                }
            }

        }

        private Path CreateIcon(dravivioDeviceConnectionInterface iface)
        {
            Path iconPath = new System.Windows.Shapes.Path();

            // The converter sets up the shape for the interface; only vertical centring and a
            // 3-unit margin on each side are added here.
            dravivioDeviceConnectionInterfaceConverter.PresetPath(iconPath, iface);

            iconPath.VerticalAlignment = VerticalAlignment.Center;
            iconPath.Margin = new Thickness(3, 0, 3, 0);
            return iconPath;
        }
    }

}
