namespace EvriNia.Routes.Messages
{
    /// <summary>
    /// Searching should be stopped
    /// </summary>
    public class CancelSearchingMessage
    {
        #region Construction & Destruction

        /// <summary>
        /// Carries no data; the message type itself is the signal.
        /// </summary>
        public CancelSearchingMessage() {}
        
        #endregion
    }
}
