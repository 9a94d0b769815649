using System;
using System.Windows.Media;

namespace EvriNia.Helper
{
    /// <summary>
    /// A colour by hue, saturation and luminosity, each 0 to 100 (the hue's 100 is the full circle).
    /// </summary>
    public class HSLColor
    {
        public HSLColor(double hue, double saturation, double luminosity)
        {
            Hue = hue;
            Saturation = saturation;
            Luminosity = luminosity;
        }

        public double Hue { get; set; }

        public double Saturation { get; set; }

        public double Luminosity { get; set; }

        public Color ToColor()
        {
            // Hue wraps into 0..1, negatives included, then becomes a sextant 0..6. Example: hue
            // -25 gives 0.75, so h = 4.5.
            double h = ((Hue / 100 % 1) + 1) % 1 * 6;
            // Saturation and luminosity are clamped to 0..1.
            double s = Math.Max(0, Math.Min(1, Saturation / 100));
            double l = Math.Max(0, Math.Min(1, Luminosity / 100));
            double c = (1 - Math.Abs(2 * l - 1)) * s;
            double x = c * (1 - Math.Abs(h % 2 - 1));
            double m = l - c / 2;
            // The sextant picks which channels get the chroma c and the second component x.
            // Example: hue 0, saturation 100, luminosity 50 gives c = 1, x = 0, m = 0, which is
            // pure red.
            double[] rgb = h < 1 ? new[] { c, x, 0 } : h < 2 ? new[] { x, c, 0 } : h < 3 ? new[] { 0, c, x }
                : h < 4 ? new[] { 0, x, c } : h < 5 ? new[] { x, 0, c } : new[] { c, 0, x };
            return Color.FromRgb(ToByte(rgb[0] + m), ToByte(rgb[1] + m), ToByte(rgb[2] + m));
        }

        private static byte ToByte(double value)
        {
            return (byte)Math.Round(value * 255);
        }
    }
}
