using alroVel.User.Subscription;

namespace EvriNia.Settings
{
    /// <summary>
    /// What the settings show of a subscription or trial type.
    /// </summary>
    public static class SubscriptionTypeExtensions
    {
        public static bool IsPremium(this dravivioUserSubscriptionType type)
        {
            return type == dravivioUserSubscriptionType.Premium;
        }

        /// <summary>
        /// A paid subscription runs out; the free plan does not.
        /// </summary>
        public static bool IsExpirable(this dravivioUserSubscriptionType type)
        {
            // Every type other than None counts as expirable, including values added later.
            return type != dravivioUserSubscriptionType.None;
        }

        /// <summary>
        /// The first-ride and verify-e-mail trials end with the ride or the verification, the others with their days.
        /// </summary>
        public static bool IsExpirable(this dravivioUserTrialType type)
        {
            // Only these three types are expirable; every other value, including None, is not.
            return type == dravivioUserTrialType.Trial || type == dravivioUserTrialType.TrialDevice || type == dravivioUserTrialType.BeginnerConvert;
        }

        public static string ToHumanString(this dravivioUserSubscriptionType type)
        {
            switch (type)
            {
                case dravivioUserSubscriptionType.Standard: return "Standard";
                case dravivioUserSubscriptionType.Premium: return "Premium";
                // None, and any type not listed, shows as "Free".
                default: return "Free";
            }
        }

        public static string ToHumanString(this dravivioUserTrialType type)
        {
            switch (type)
            {
                // No trial gives null, and callers must handle it.
                case dravivioUserTrialType.None: return null;
                case dravivioUserTrialType.FirstRide: return Resources.txtTrialLimited;
                case dravivioUserTrialType.VerifyEmail: return Resources.txtTrialVerifyEmail;
                default: return Resources.txtTrial;
            }
        }
    }
}
