/*
 * Renders a workout profile as a bitmap of filled bars. Each bar's width is proportional to the
 * segment's duration and its height to a normalized value, and the fill is a vertical color
 * gradient by intensity zone. The first overload copies the workout's segments into a local struct
 * and draws the profile with alpha 180. The second converts values according to type: type 0 is a
 * percentage of FTP, type 1 is value × weight as a percentage of FTP, and types 2 and 3 are used
 * as they are.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using alroVel.Workout;

namespace alroVel.Workout
{
    public static class dravivioWorkoutImageGenerator
    {
        /// <summary>
        /// Nested struct sharing its name with the domain segment class; inside this class the
        /// domain type needs its full name, as at 551.
        /// </summary>
        public struct dravivioWorkoutSegment
        {
            public float duration;
            public float value;
        }

        public static Bitmap GetImageForWorkout(dravivioWorkout workout, float userWeight, int userFTP, Size size, bool transparent = false)
        {
            var segments = new dravivioWorkoutSegment[workout.Segments.Count];
            for (int i = 0; i < workout.Segments.Count; i++)
            {
                alroVel.Workout.dravivioWorkoutSegment segment = workout.Segments[i];
                segments[i] = new dravivioWorkoutSegment() { value = segment.Value, duration = segment.Duration };
            }

            return GetImageForWorkout(segments, (int)workout.Type, userWeight, userFTP, size, transparent, 180);
        }

        public static Bitmap GetImageForWorkout(dravivioWorkoutSegment[] segments, int typeID, float userWeight, int userFTP, Size size, bool transparent = false, byte profileTransparent = 255)
        {
            // A zero width or height throws before any bitmap is created.
            if (size.Width == 0 || size.Height == 0)
                throw new InvalidOperationException("invalid size params");

            Bitmap bitmap = new Bitmap(size.Width, size.Height);
            Graphics graphs = Graphics.FromImage(bitmap);
            dravivioWorkoutSegment[] wantedSegs = null;

            // Type 0 example: 200 with FTP 250 gives 80.
            if (typeID == 0)
            {
                wantedSegs = new dravivioWorkoutSegment[segments.Length];
                for (int i = 0; i < segments.Length; i++)
                {
                    wantedSegs[i] = new dravivioWorkoutSegment()
                    {
                        value = (segments[i].value / (float)userFTP) * 100.0f,
                        duration = segments[i].duration
                    };
                }

            }
            else if(typeID == 1)
            {
                wantedSegs = new dravivioWorkoutSegment[segments.Length];
                for (int i = 0; i < segments.Length; i++)
                {
                    // Type 1 example: 3.0 × 70 / 280 gives 75.
                    wantedSegs[i] = new dravivioWorkoutSegment()
                    {
                        value = ((segments[i].value * userWeight) / (float)userFTP) * 100.0f,
                        duration = segments[i].duration
                    };
                }
            }
            else if (typeID == 2 || typeID == 3)
            {
                wantedSegs = segments;
            }

            //workout segments length sum
            float sumDuration = wantedSegs.Sum(o => o.duration);
            //workout segments value max
            float maxValue = wantedSegs.Max(o => o.value);
            float minValue = wantedSegs.Min(o => o.value);

            // The brush runs from the top to the bottom of the image, so a pixel's color depends
            // on its height rather than on which bar it belongs to.
            LinearGradientBrush blendBrush = new LinearGradientBrush(new PointF(0, 0), new Point(0, size.Height), Color.White, Color.White);
            if (transparent)
                graphs.Clear(Color.Transparent);
            else
                graphs.Clear(Color.White);

            ColorBlend blend = new ColorBlend();

            // The vertical scale is at least 150 (or 12 for type 3), so a small profile does not
            // fill the whole height. For renderMax 150 the gradient stops are 0, 0, 0.33, 0.53,
            // 0.78 and 1: black above the 150 level, then red at 100, orange at 70, yellow at 33
            // and green at the bottom. A larger maxValue pushes the stops down proportionally.
            float renderMax = 0;
            if (typeID != 3)
            {
                renderMax = Math.Max(maxValue, 150);
                blend.Positions = new float[] { 0, 1.0f - (150.0f / renderMax), 1.0f - (100.0f / renderMax), 1.0f - (70.0f / renderMax), 1.0f - (33.0f / renderMax), 1.0f };
            }
            else
            {
                renderMax = Math.Max(maxValue, 12);
                blend.Positions = new float[] { 0, 1.0f - (12.0f / renderMax), 1.0f - (8.0f / renderMax), 1.0f - (5.5f / renderMax), 1.0f - (2.6f / renderMax), 1.0f };
            }
            blend.Colors = new Color[] { Color.FromArgb(profileTransparent, Color.Black), Color.FromArgb(profileTransparent, Color.Black), Color.FromArgb(profileTransparent, Color.Red), Color.FromArgb(profileTransparent, Color.Orange), Color.FromArgb(profileTransparent, Color.Yellow), Color.FromArgb(profileTransparent, Color.Green) };
            blendBrush.InterpolationColors = blend;

            float lastDuration = 0;
            for (int i = 0; i < wantedSegs.Length; i++)
            {
                dravivioWorkoutSegment segment = wantedSegs[i];

                // Bars grow up from the bottom edge. For example, with width 300 and total
                // duration 600 there is 0.5 px per second, so a 120 s segment that starts at 60 s
                // covers x 30 to 90.
                float value = (segment.value / renderMax) * size.Height;
                RectangleF rect = new RectangleF((size.Width / sumDuration) * lastDuration, size.Height - value, (float)segment.duration * (size.Width / sumDuration), (float)value);
                graphs.FillRectangle(blendBrush, rect);
                lastDuration += segment.duration;
            }

            // Only the Graphics object is released here. The returned bitmap belongs to the
            // caller.
            graphs.Dispose();

            return bitmap;
        }
    }
}
