/*
 * Loads numbered rider pin images from the application's image resources, either as a bitmap
 * source or wrapped in an Image sized to the bitmap's pixels.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using alroVel;
using EvriNia.Helper;

namespace EvriNia.Routes.Training
{
  public sealed class RouteImageHelper
  {
    public static Image UserImage(int number)
    {
      var source = UserImageSource(number);
      return new Image
             {
               Source = source,
               Stretch = Stretch.None,
               Width = source.PixelWidth,
               Height = source.PixelHeight
             };
    }
    
    public static BitmapImage UserImageSource(int number)
    {
      // Numbers above 99 are logged as an error and clamped to 99, which keeps the two-digit name.
      // For example, 7 loads "p_07" and 150 loads "p_99".
      if (number > 99)
      {
        dravivioLogger.GetLogger(typeof(RouteImageHelper)).Error($"UserImageSource request to user image: {number}");
        number = 99;
      }

      return UIImageHelper.GetImageSource($"Pins/p_{number:00}.png");
    }
  }
}
