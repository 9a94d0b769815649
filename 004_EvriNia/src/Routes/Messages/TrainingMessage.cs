/*
 * Carries one MessageType and an optional Sender. The constructor is private, so instances come
 * only from the static properties. Each property builds a new message with a null Sender, and
 * Sender can then be set on that instance without affecting any other.
 */
namespace EvriNia.Routes.Messages
{
    public class TrainingMessage
    {
        public MessageType MessageType { get; private set; }
        public object Sender { get; set; }

        /// <summary>
        /// Sender defaults to null; every static property passes only the type.
        /// </summary>
        private TrainingMessage(MessageType type, object sender = null)
        {
            this.MessageType = type;
            this.Sender = sender;
        }

        /// <summary>
        /// Builds a new instance on each read, so two reads never return the same object.
        /// </summary>
        public static TrainingMessage PauseTraining
        {
            get
            {
                return new TrainingMessage(MessageType.PauseTraining);
            }
        }

        public static TrainingMessage ResumeTraining
        {
            get
            {
                return new TrainingMessage(MessageType.ResumeTraining);
            }
        }

        public static TrainingMessage RestartTraining
        {
            get
            {
                return new TrainingMessage(MessageType.RestartTraining);
            }
        }

        public static TrainingMessage ShowCoolDown
        {
            get
            {
                return new TrainingMessage(MessageType.ShowCoolDown);
            }
        }

        public static TrainingMessage CloseTrainingDetail
        {
            get
            {
                return new TrainingMessage(MessageType.CloseTrainingDetail);
            }
        }

        public static TrainingMessage CloseRouteResults
        {
            get
            {
                return new TrainingMessage(MessageType.CloseRouteResults);
            }
        }

        public static TrainingMessage WindowClosing
        {
            get
            {
                return new TrainingMessage(MessageType.WindowClosing);
            }
        }

        /// <summary>
        /// Like the others, this maps to the MessageType member of the same name.
        /// </summary>
        public static TrainingMessage ExitTraining
        {
            get
            {
                return new TrainingMessage(MessageType.ExitTraining);
            }
        }
    }

}
