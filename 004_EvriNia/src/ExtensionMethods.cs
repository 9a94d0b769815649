using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Threading;
using alroVel;
using alroVel.Activity;
using OxyPlot;

namespace EvriNia
{
    public static class ExtensionMethods
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

        /// <summary>
        /// Saves the settings; a failure is logged, not thrown.
        /// </summary>
        public static void SaveQuietly(this ApplicationSettingsBase settings)
        {
            try
            {
                settings.Save();
            }
            catch (Exception ex)
            {
                log.Error("Cannot save settings " + settings.GetType().Name, ex);
            }
        }

        /// <summary>
        /// The task's result, or a <see cref="TimeoutException"/> when it takes longer than the given time.
        /// </summary>
        public static Task<T> TimeoutAfter<T>(this Task<T> task, int millisecondsTimeout)
        {
            // On timeout the task itself is not cancelled; it keeps running and its result is
            // dropped.
            return task.WaitAsync(TimeSpan.FromMilliseconds(millisecondsTimeout));
        }

        /// <summary>
        /// A graph of the ride redraws once a second, and as the ride grows, so seldom that a redraw adds a six-hundredth of it.
        /// </summary>
        public static void SetInterval(this DispatcherTimer timer, dravivioActivity activity)
        {
            // Example: a 2-hour timeseries gives 7200 s / 600 = 12 s, and anything under 10
            // minutes stays at 1 s.
            timer.Interval = TimeSpan.FromSeconds(Math.Max(1, activity.TimeseriesDuration().TotalSeconds / 600));
        }

        /// <summary>
        /// Lets an untyped task stand where a Task&lt;object&gt; is needed. The result is always
        /// null, and a fault rethrows at the await.
        /// </summary>
        public static async Task<object> ToTaskT(this Task task)
        {
            await task;
            return null;
        }

        /// <summary>
        /// Runs the action now when on the object's thread, else on it and waits.
        /// </summary>
        public static void InvokeImmediately(this DispatcherObject dispatcherObject, Action action)
        {
            // Invoke blocks the caller until the action has run on the dispatcher's thread.
            if (dispatcherObject.CheckAccess())
                action();
            else
                dispatcherObject.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Runs eagerly over the whole sequence, unlike a LINQ query.
        /// </summary>
        public static void Apply<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }

        /// <summary>
        /// Sorts by the key, from the largest when <paramref name="descending"/> is set.
        /// </summary>
        public static IOrderedEnumerable<T> OrderByWithDirection<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key, bool descending)
        {
            return descending ? items.OrderByDescending(key) : items.OrderBy(key);
        }

        public static OxyColor ToOxy(this Color color)
        {
            return OxyColor.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// The value's enum type is a set of flags.
        /// </summary>
        public static bool HasFlags(this Enum value)
        {
            // Tells whether the type is marked with FlagsAttribute, not whether any flag is set.
            return value.GetType().IsDefined(typeof(FlagsAttribute), false);
        }

        /// <summary>
        /// The enum's next value, after the last its first.
        /// </summary>
        public static T Next<T>(this T value) where T : struct, Enum
        {
            var values = (T[])Enum.GetValues(typeof(T));
            // The order is that of Enum.GetValues, which sorts by underlying value rather than by
            // declaration.
            return values[(Array.IndexOf(values, value) + 1) % values.Length];
        }
    }
}
