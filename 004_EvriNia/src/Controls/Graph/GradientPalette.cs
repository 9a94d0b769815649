/*
 * Builds a fixed 256-color table by linearly interpolating between consecutive base colors, each
 * stretch sized by the gap between its base positions. GetIndex maps a level in 0..1 to an index
 * in reverse order: level 0 gives the last color and level 1 or more gives the first. GetColor
 * looks up the color at that index.
 */
using System;
using OxyPlot;

namespace EvriNia.Controls.Graph
{
    /// <summary>
    /// Gradient palette.
    /// </summary>
    /// <remarks>Colors order from 1 (zero value) to 0 (max value)</remarks>
    public class GradientPalette
    {
        #region Constants
        public const int Size = 256;
        public static readonly OxyColor[] BaseColors = new[]
        {
            OxyColors.Black, 
            OxyColors.Red, 
            OxyColors.Orange, 
            OxyColors.Yellow, 
            OxyColors.Green
        };
        public static readonly float[] BasePositions = new[]
        {
            0f, 
            0.33f, 
            0.54f, 
            0.78f, 
            1f
        };
        #endregion

        #region Fields
        private readonly OxyColor[] _colors;
        #endregion

        #region Properties
        public OxyColor[] Colors
        {
            get { return _colors; }
        }
        #endregion

        #region Initialization
        public GradientPalette()
        {
            _colors = new OxyColor[Size];

            var currentIndex = 0;
            // Starts at position 0 because the first base position is 0.
            var currentPosition = Convert.ToInt32(Size * BasePositions[currentIndex]);

            while (currentPosition < Size)
            {
                currentIndex++;

                // Each stretch spans from the running position to the next base position, rounded.
                // With 256 entries the sizes come out as 84, 54, 62 and 56, ending exactly at 256.
                // The positions must end at 1 so the stretches fill the array without overrunning
                // it.
                var currentSize = Convert.ToInt32(Size * BasePositions[currentIndex] - currentPosition);
                // Produces currentSize colors going from the previous base color to the next one.
                var currentPalette = OxyPalette.Interpolate(currentSize, BaseColors[currentIndex - 1], BaseColors[currentIndex]);

                currentPalette.Colors.CopyTo(_colors, currentPosition);
                currentPosition += currentSize;
            }
        }
        #endregion

        #region Methods
        public byte GetIndex(double level)
        {
            if (level < 0d)
                throw new ArgumentOutOfRangeException("level");
            if (_colors.Length == 0)
                throw new InvalidOperationException("no colors in palette");

            // Levels above 1 clamp to the first color instead of throwing.
            if (level > 1d)
                return 0;

            // Reversed scaling: level 0.5 gives 255 − Convert.ToInt32(127.5) = 255 − 128 = 127,
            // and level 1 gives 0.
            return Convert.ToByte((_colors.Length - 1) - Convert.ToInt32((_colors.Length - 1) * level));
        }

        public OxyColor GetColor(double level)
        {
            var index = GetIndex(level);

            return _colors[index];
        }
        #endregion
    }
}
