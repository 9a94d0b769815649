/*
 * Holds a route video's URL, size and flags; HasVideo is true only with a positive size and a
 * non-empty URL.
 */
namespace alroVel.Route
{
    public class dravivioRouteVideoOverview
    {
        public string VideoURL { get; set; }

        public long VideoSize { get; set; }

        public bool IsAR { get; set; }

        public bool IsHd { get; set; }

        public bool HasVideo
        {
            get { return this.VideoSize > 0 && (!string.IsNullOrEmpty(this.VideoURL)); }
        }
    }
}
