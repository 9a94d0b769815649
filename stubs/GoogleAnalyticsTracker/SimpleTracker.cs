// Stands in for GoogleAnalyticsTracker.Simple (SimpleTracker, SimpleTrackerEnvironment) and
// GoogleAnalyticsTracker.Core.AnalyticsSession: the tracker takes each hit and sends nothing.
using System;
using System.Threading.Tasks;
using GoogleAnalyticsTracker.Core.TrackerParameters.Interface;

namespace GoogleAnalyticsTracker.Core
{
    /// <summary>
    /// The session a tracker's hits belong to.
    /// </summary>
    public class AnalyticsSession
    {
    }
}

namespace GoogleAnalyticsTracker.Simple
{
    using GoogleAnalyticsTracker.Core;

    public class SimpleTrackerEnvironment
    {
        public SimpleTrackerEnvironment(string osPlatform, string osVersion, string osVersionString)
        {
        }
    }

    public class SimpleTracker : IDisposable
    {
        public SimpleTracker(string trackingAccount, string trackingDomain, SimpleTrackerEnvironment environment)
        {
        }

        public AnalyticsSession AnalyticsSession { get; set; }

        /// <summary>
        /// Takes the hit; nothing is sent.
        /// </summary>
        public Task TrackAsync(IGeneralParameters parameters)
        {
            return Task.CompletedTask;
        }

        public void Dispose()
        {
        }
    }
}
