namespace EvriNia.Routes.Messages
{
    /// <summary>
    /// Searching has been started
    /// </summary>
    public class SearchingStartedMessage
    {
        #region Construction & Destruction

        /// <summary>
        /// Carries no data; the message type itself is the signal.
        /// </summary>
        public SearchingStartedMessage() {}
        
        #endregion
    }
}
