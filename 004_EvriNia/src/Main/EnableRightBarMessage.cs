/*
 * Immutable message telling subscribers to enable or disable the right bar. The private
 * constructor limits it to the two shared Enable and Disable instances.
 */
namespace EvriNia.Main
{
    public class EnableRightBarMessage
    {
        public static readonly EnableRightBarMessage Enable = new EnableRightBarMessage(true);
        public static readonly EnableRightBarMessage Disable = new EnableRightBarMessage(false);

        private EnableRightBarMessage(bool isEnabled)
        {
            this.IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; private set; }
    }
}
