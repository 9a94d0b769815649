using System.Windows.Media;
using System.Windows.Shapes;
using alroVel;

namespace EvriNia.Controls.Converters
{
    /// <summary>
    /// The icon of a measured attribute (the art is a blank placeholder of icon size).
    /// </summary>
    public static class dravivioAttributeConverter
    {
        public const double ICON_SIZE = 16;

        public static void PresetPath(Path path, dravivioAttribute attribute)
        {
            path.Data = Geometry.Empty;
            path.Width = path.Height = ICON_SIZE;
            path.ToolTip = attribute.ToString();
        }
    }
}
