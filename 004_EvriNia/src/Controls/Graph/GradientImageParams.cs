namespace EvriNia.Controls.Graph
{
    /// <summary>
    /// The size of a gradient image, the key of the images made.
    /// </summary>
    public class GradientImageParams
    {
        public GradientImageParams(int width, int height, int capHeight)
        {
            Width = width;
            Height = height;
            CapHeight = capHeight;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int CapHeight { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as GradientImageParams;
            return other != null && other.Width == Width && other.Height == Height && other.CapHeight == CapHeight;
        }

        public override int GetHashCode()
        {
            return (Width * 397 ^ Height) * 397 ^ CapHeight;
        }
    }
}
