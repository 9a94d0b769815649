/*
 * Sends analytics hits to Google Analytics away from the caller's thread. Each Track method builds
 * a parameter object. TrackAsync stamps it with the application, language and user fields and adds
 * it to a queue of size 100, and a consumer thread started by Start sends the hits through
 * SimpleTracker. Dispose disposes the queue first, then logs any AddFailures, then disposes the
 * tracker. Once adding is completed, new hits are dropped.
 */
using System;
using System.Reflection;
using GoogleAnalyticsTracker.Core;
using GoogleAnalyticsTracker.Core.TrackerParameters;
using GoogleAnalyticsTracker.Core.TrackerParameters.Interface;
using GoogleAnalyticsTracker.Simple;
using alroVel.Api;
using alroVel.Threading;
using Nito.AsyncEx.Synchronous;
using alroVel;

namespace alroVel.Logging.GA
{
    public class GATrackerService : TrackerService
    {
        private const int QUEUE_SIZE = 100;

        private readonly IGATrackerEnvironment _trackerEnvironment;
        private readonly SimpleTracker _tracker;

        private ThreadConsumerQueue<IGeneralParameters> _queue = new ThreadConsumerQueue<IGeneralParameters>(QUEUE_SIZE, "GATrackerService Queue");
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        public GATrackerService(string trackingAccount, IGATrackerEnvironment trackerEnvironment)
        {
            _trackerEnvironment = trackerEnvironment;
            _tracker = new SimpleTracker(trackingAccount, null, CreateSimpleTrackerEnvironment());
            _tracker.AnalyticsSession = new GAAnalyticsSession();
        }

        public override void Start()
        {
            _queue.StartConsumer(ConsumeQueue, 128 * 1024);
            // Below-normal priority keeps sending from competing with the application's own
            // threads.
            _queue.ConsumerThread.Priority = System.Threading.ThreadPriority.BelowNormal;
        }

        public override void TrackException(string description, bool isFatal = false)
        {
            // Besides null, descriptions that start with this class's logger name are dropped, so
            // errors this class logs do not return as new hits.
            if (description == null)
                return;
            // avoid recursion
            if (description.StartsWith(log.Logger.Name))
                return;

            // A fatal hit is sent with IsFatal left null, and a non-fatal one with an explicit
            // false.
            var p = new ExceptionTracking
            {
                Description = description,
                IsFatal = isFatal ? (bool?)null : false
            };
            TrackAsync(p);
        }

        public override void TrackEvent(string category, string action, string label = null, long? value = null, bool nonInteraction = false)
        {
            // NonInteractionHit is set only when it is true; otherwise it stays null.
            var p = new EventTracking
            {
                Category = category,
                Action = action,
                Label = label,
                Value = value,
                NonInteractionHit = nonInteraction ? true : (bool?)null
            };
            TrackAsync(p);
        }

        public override void TrackScreenView(string screenName)
        {
            var p = new ScreenviewTracking();
            p.ScreenName = screenName;

            // For example, a width of 1920 and height of 1080 give 1920x1080, and a depth of 24
            // gives 24-bit.
            p.ScreenResolution = $"{_trackerEnvironment.ScreenWidth}x{_trackerEnvironment.ScreenHeight}";
            p.ScreenColors = $"{_trackerEnvironment.ScreenColorDepth}-bit";
            p.ViewportSize = $"{_trackerEnvironment.ViewportWidth}x{_trackerEnvironment.ViewportHeight}";

            TrackAsync(p);
        }

        public override void Dispose()
        {
            _queue.Dispose();
            if (_queue.AddFailures > 0)
            {
                log.Warn($"Failed to send to GA {_queue.AddFailures} messages.");
            }
            _tracker.Dispose();
        }

        private SimpleTrackerEnvironment CreateSimpleTrackerEnvironment()
        {
            return new SimpleTrackerEnvironment(
                dravivioUserAgentProvider.OsVersion,
                Environment.OSVersion.Platform.ToString(),
                (Environment.Is64BitOperatingSystem) ? "x64" : "x86"
            );
        }

        private void TrackAsync(IGeneralParameters p)
        {
            if (_queue.IsAddingCompleted)
                return;

            p.ApplicationName = _trackerEnvironment.AppName;
            p.ApplicationVersion = _trackerEnvironment.AppVersion;
            p.UserLanguage = _trackerEnvironment.LanguageCode;
            // UserId is null when no user is set, while CustomDimension1 carries CustomUserId,
            // which still shows the last user, for example -42.
            p.UserId = UserId;
            p.CustomDimension1 = CustomUserId;
            _queue.Add(p);
        }

        private void ConsumeQueue(IGeneralParameters parameters)
        {
            try
            {
                // This blocks the consumer thread until the send finishes, so hits go out one at a
                // time. Exceptions are unwrapped and logged, and consuming continues.
                _tracker.TrackAsync(parameters).WaitAndUnwrapException();
            }
            catch (Exception e)
            {
                log.Error("Failed send to GA.", e);
            }
        }
    }
}
