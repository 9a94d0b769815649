namespace alroVel.User.Subscription
{
    /// <summary>
    /// Types of subscrition to market entitlements to user.
    /// Current entitlements canbe summarized into 4 categories:
    /// 1. Training contents (video, route, workout)
    /// Mobi video - Most Standard, Premium
    /// Explore the World - All, Selected, None for trial
    ///  2. Trainning data can be stored in platform
    /// Ride Analysis - All, Last 30 days, 7 days , none for trial
    ///  3.Connected function servcirs (FB like Strava, HR connect with ANT+, Garmin Connect, Cycle Analytic, Friend)
    ///  Strava Live --Blocked  , Garmin Connect --Blocked, VeloViewer--Blocked, Bike Generation - Available,
    ///  4. May enhanced premium sever instances (higher capacity)
    ///  
    /// </summary>
    public enum dravivioUserSubscriptionType
    {
        /// <summary>
        /// None is 1, not 0, so a default-initialised value of this enum matches no named member.
        /// </summary>
        None=1,
        Standard = 2, //Previouy it is Stardard 
        Premium =3,
        /// <summary>
        /// Basic is an alias that shares the value 2 with Standard.
        /// </summary>
        Basic = Standard
    }
}
