/*
 * Signals the end of training with an optional sender; RouteTrainingWindowsHolder closes its
 * windows on it.
 */
namespace EvriNia.Routes.Messages
{
    public class EndTrainingMessage
    {
        public object Sender { get; set; }

        public EndTrainingMessage(object sender)
        {
            Sender = sender;
        }

        public EndTrainingMessage()
        {
            Sender = null;
        }
    }
}
