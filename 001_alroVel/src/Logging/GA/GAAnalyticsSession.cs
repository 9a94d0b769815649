using GoogleAnalyticsTracker.Core;

namespace alroVel.Logging.GA
{
    /// <summary>
    /// The program's analytics session: one for each start of the program.
    /// </summary>
    public class GAAnalyticsSession : AnalyticsSession
    {
    }
}
