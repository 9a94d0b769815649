using System.Windows.Media;
using System.Windows.Shapes;
using alroVel.Device;

namespace EvriNia.Controls.Converters
{
    /// <summary>
    /// The icon of a device connection interface (the art is a blank placeholder of icon size).
    /// </summary>
    public static class dravivioDeviceConnectionInterfaceConverter
    {
        public static void PresetPath(Path path, dravivioDeviceConnectionInterface connectionInterface)
        {
            path.Data = Geometry.Empty;
            path.Width = path.Height = dravivioAttributeConverter.ICON_SIZE;
            path.ToolTip = connectionInterface.ToString();
        }
    }
}
