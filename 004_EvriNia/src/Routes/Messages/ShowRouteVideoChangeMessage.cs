/*
 * Carries one show-video flag, fixed at construction and exposed through a getter-only property.
 */
namespace EvriNia.Routes.Messages
{
    public class ShowRouteVideoChangeMessage
    {
        private bool _showVideo;
        public bool ShowVideo
        {
            get
            {
                return _showVideo;
            }
        }

        public ShowRouteVideoChangeMessage(bool showvideo)
        {
            _showVideo =showvideo;            
        }
    }
}
