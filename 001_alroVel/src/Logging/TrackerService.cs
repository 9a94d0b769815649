/*
 * Holds a process-wide analytics tracker whose base class does nothing, so callers can track
 * unconditionally until a subclass is installed through Instance. The base class also keeps the
 * user ids that subclasses send, and the extension methods add shortcuts for type names and
 * feature hits.
 */
using System;
using alroVel;

namespace alroVel.Logging
{
    public static class TrackerServiceExtensions
    {
        public static void TrackScreenView(this TrackerService thiz, Type type)
        {
            thiz.TrackScreenView(TypeToString(type));
        }

        public static void TrackEventFeatureHit(this TrackerService thiz, string action, string label = null, long? value = null)
        {
            thiz.TrackEvent("FeatureHit", action, label, value);
        }

        public static void TrackEventFeatureHit(this TrackerService thiz, Type type, string action, string label = null, long? value = null)
        {
            // The action is prefixed with the shortened type name and a dot, under the category
            // FeatureHit.
            thiz.TrackEvent("FeatureHit", TypeToString(type) + "." + action, label, value);
        }

        public static string TypeToString(Type type)
        {
            return type.FullName.RemoveLeft("EvriNia.").RemoveRight("View").RemoveRight("ViewModel");
        }
    }

    public class TrackerService : IDisposable
    {
        public static TrackerService Instance
        {
            get => _instance;
            // The field starts with a no-op instance and null is rejected here, so Instance is
            // never null.
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(TrackerService) + "." + nameof(Instance) + " cannot be null");
                _instance = value;
            }
        }

        /// <summary>
        /// This is true only once a subclass instance is installed; the default no-op instance
        /// counts as not initialized.
        /// </summary>
        public static bool IsInitialized => _instance != null && _instance.GetType() != typeof(TrackerService);

        private static TrackerService _instance = new TrackerService();

        public TrackerService()
        { 
        }

        [VisibleForTestOnly]
        internal string UserId { get; private set; }

        [VisibleForTestOnly]
        internal string LastUserId { get; private set; }

        [VisibleForTestOnly]
        internal string CustomUserId
        {
            // Before any SetUserId, this returns "-". After SetUserId(42) it returns "42", and
            // after a later SetUserId(null) it returns "-42", the last id with a leading dash.
            get
            {
                if (LastUserId == null)
                    return "-";
                if (UserId == null)
                    return "-" + LastUserId;
                return UserId;
            }
        }

        /// <summary>
        /// Null clears only UserId; LastUserId keeps the previous id so that CustomUserId can still
        /// report it.
        /// </summary>
        public void SetUserId(int? id)
        {
            if (id == null)
            {
                UserId = null;
            }
            else
            {
                UserId = id.ToString();
                LastUserId = UserId;
            }
        }

        public virtual void Start()
        {
        }

        public virtual void TrackException(string description, bool isFatal = false)
        {
        }

        public virtual void TrackEvent(string category, string action, string label = null, long? value = null, bool nonInteraction = false)
        {
        }

        public virtual void TrackScreenView(string screenName)
        {
        }

        public virtual void Dispose()
        {
        }
    }
}
