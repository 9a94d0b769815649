namespace alroVel.User
{
    /// <summary>
    /// Numbers the career task kinds from 1 to 9 and adds upper-case alias names that map onto the
    /// same numbers, so either spelling converts to the same value.
    /// </summary>
    public enum dravivioUserCareerTaskType
    {
        FTP_Test = 1,
        Route = 2,
        Workout = 3,
        Challenge = 4,
        Onlinerace = 5,
        Ascended = 6,
        Points = 7,
        MultiOnlinerace =8,
        MultiChallenge = 9,
        FTP_TEST = FTP_Test,
        ROUTE = Route,
        WORKOUT = Workout,
        CHALLENGE = Challenge,
        ELITERACE = Onlinerace,
        ASCEND = Ascended,
        PERFORMANCE_MODEL = Points,
        TURBOLEAGUE = MultiOnlinerace,
        FORMULA_1 = MultiChallenge
    }
}
