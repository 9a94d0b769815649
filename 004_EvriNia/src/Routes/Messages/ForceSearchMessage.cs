/*
 * Data-free message; its type alone is the signal.
 */
namespace EvriNia.Routes.Messages
{
    public class ForceSearchMessage
    {
        public ForceSearchMessage()
        {           
        }
    }
}
