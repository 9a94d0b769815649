namespace alroVel.User.Subscription
{
    /// <summary>
    /// Kinds of user trial; Beginner and VerifiedEmail are aliases for FirstRide and VerifyEmail.
    /// </summary>
    public enum dravivioUserTrialType
    { 
        None = 0,
        FirstRide,
        VerifyEmail,
        Trial,
        TrialDevice,
        BeginnerConvert,
        Beginner = FirstRide,
        VerifiedEmail = VerifyEmail
    }
}
