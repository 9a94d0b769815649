/*
 * Produces palette-indexed bitmaps whose rows step through GradientPalette colors according to
 * their distance from the top relative to a cap height. Requests go through GetImage, which looks
 * the parameters up in a bounded Cache built with CreateImage as its producer of images.
 * FlushCache empties that cache. Each image is a width-by-height byte array of palette indices
 * combined with the palette's 256 colors.
 */
using System;
using OxyPlot;

namespace EvriNia.Controls.Graph
{
    /// <summary>
    /// Gradient image factory.
    /// </summary>
    public class GradientImageFactory
    {
        #region Constants
        private const int CacheMaxCapacity = 256;
        #endregion

        #region Fields
        private readonly Cache<GradientImageParams, OxyImage> _cache;
        private readonly GradientPalette _palette;
        #endregion

        #region Initialization
        public GradientImageFactory()
        {
            // The cache gets its capacity and the method that builds an image for a given set of
            // parameters.
            _cache = new Cache<GradientImageParams, OxyImage>(CacheMaxCapacity, CreateImage);
            _palette = new GradientPalette();
        }
        #endregion

        #region Methods
        private OxyImage CreateImage(GradientImageParams imageParams)
        {
            return CreateImage(imageParams.Width, imageParams.Height, imageParams.CapHeight);
        }

        private OxyImage CreateImage(int width, int height, int capHeight)
        {
            var data = new byte[width, height];

            for (var y = 0; y < height; y++)
            {
                // Row 0 gives level 0, which maps to the last palette entry. Rows at or beyond
                // capHeight map toward and clamp to entry 0. Example: capHeight 100 and y 50 give
                // level 0.5, which is index 127.
                var level = (double) y / (double) (capHeight);
                var index = _palette.GetIndex(level);

                // Single-column images, the case the gradient painter requests, skip the inner
                // loop.
                if (width == 1)
                {
                    data[0, y] = index;
                }
                else
                {
                    for (var x = 0; x < width; x++)
                    {
                        data[x, y] = index;
                    }
                }
            }

            return OxyImage.Create(data, _palette.Colors, ImageFormat.Bmp);
        }

        public OxyImage GetImage(GradientImageParams imageParams)
        {
            if (imageParams == null)
                throw new ArgumentNullException("imageParams");

            // The parameter object is the cache key, so equal parameters return the same image.
            return _cache[imageParams];
        }

        public void FlushCache()
        {
            _cache.Flush();
        }
        #endregion
    }
}
