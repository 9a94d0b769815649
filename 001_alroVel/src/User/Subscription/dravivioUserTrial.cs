using System;

namespace alroVel.User.Subscription
{
    /// <summary>
    /// A trial of premium the server gives the user (first ride, verified e-mail, ...).
    /// </summary>
    public class dravivioUserTrial : dravivioPropertyChangeNotificator
    {
        private dravivioUserTrialType _type;
        private DateTime _end;

        public dravivioUserTrialType Type
        {
            get { return _type; }
            set { _type = value; OnPropertyChanged("Type"); }
        }

        /// <summary>
        /// Time to the end of the trial: it follows the end the server gave, down to zero.
        /// </summary>
        public TimeSpan RemainingTime
        {
            get { return Remaining(_end); }
            // The setter stores an absolute end, so the getter counts down by itself. Setting 2
            // hours at 10:00 reads 30 minutes at 11:30, and zero from 12:00 on.
            set { _end = DateTime.Now + value; OnPropertyChanged("RemainingTime"); }
        }

        public int RemainingDays
        {
            get { return Days(RemainingTime); }
        }

        public bool IsExpired
        {
            get { return RemainingTime <= TimeSpan.Zero; }
        }

        public bool IsValid
        {
            // A trial of type None is never valid, however much time it has left.
            get { return Type != dravivioUserTrialType.None && !IsExpired; }
        }

        public bool IsValidPremium
        {
            get { return IsValid; }
        }

        /// <summary>
        /// A running trial that came with the user's device.
        /// </summary>
        public bool IsRunningBusiness
        {
            get { return Type == dravivioUserTrialType.TrialDevice && IsValid; }
        }

        internal static TimeSpan Remaining(DateTime end)
        {
            TimeSpan remaining = end - DateTime.Now;
            return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
        }

        /// <summary>
        /// Days begun: a part of a day counts as a day.
        /// </summary>
        internal static int Days(TimeSpan remaining)
        {
            // For example, 1.2 days gives 2, and an expired trial gives 0.
            return (int)Math.Ceiling(remaining.TotalDays);
        }
    }
}
