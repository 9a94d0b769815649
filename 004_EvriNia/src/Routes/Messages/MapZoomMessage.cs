/*
 * Carries a zoom type, set once and exposed through a read-only property.
 */
namespace EvriNia.Routes.Messages
{
    public class MapZoomMessage
    {
        private ZoomType _type;

        public MapZoomMessage(ZoomType type)
        {
            _type = type;
        }

        public ZoomType Zoom
        {
            get
            {
                return _type;
            }
        }
    }
}
