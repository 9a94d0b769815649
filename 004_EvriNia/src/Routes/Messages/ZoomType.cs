/*
 * Zoom direction carried by messages: zoomin or zoomout.
 */
namespace EvriNia.Routes.Messages
{
    public enum ZoomType
    {
        zoomin = 0,
        zoomout = 1
    }
}
