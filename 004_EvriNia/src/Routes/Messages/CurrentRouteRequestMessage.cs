/*
 * Request message with no data; its type alone is the signal.
 */
namespace EvriNia.Routes.Messages
{
    public class CurrentRouteRequestMessage
    {
        public CurrentRouteRequestMessage()
        {
                
        }
    }
}
