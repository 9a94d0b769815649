using System;
using log4net;

namespace alroVel.Logging
{
    /// <summary>
    /// While it lives, the log events of this thread carry the property NoLogGA: an error logged then is not an error of the
    /// program (e.g. a disk the user cannot write to) and is not reported to the analytics.
    /// </summary>
    public class NoLogGAProperty : IDisposable
    {
        public const string NAME = "NoLogGA";

        /// <summary>
        /// The value from before this scope, restored in Dispose so that nested scopes unwind in
        /// order.
        /// </summary>
        private readonly object previous;

        public NoLogGAProperty(bool noLog)
        {
            previous = ThreadContext.Properties[NAME];
            ThreadContext.Properties[NAME] = noLog;
        }

        public void Dispose()
        {
            // Null means the property was absent. Removing it, rather than storing null, leaves
            // the thread context as it was found.
            if (previous == null)
                ThreadContext.Properties.Remove(NAME);
            else
                ThreadContext.Properties[NAME] = previous;
        }
    }
}
