namespace EvriNia.Routes.Messages
{
    /// <summary>
    /// Searching has been stopped
    /// </summary>
    public class SearchingStoppedMessage
    {
        #region Construction & Destruction

        /// <summary>
        /// Carries no data; the message type itself is the signal.
        /// </summary>
        public SearchingStoppedMessage() {}
        
        #endregion
    }
}
