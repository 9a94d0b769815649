using System;

namespace alroVel.User.Subscription
{
    /// <summary>
    /// A trial of premium the server gives the user (first ride, verified e-mail, ...).
    /// </summary>
    public class dravivioUserTrial : dravivioPropertyChangeNotificator
    {
        private dravivioUserTrialType _type;
        private TimeSpan _remainingTime;

        public dravivioUserTrialType Type
        {
            get { return _type; }
            set { _type = value; OnPropertyChanged("Type"); }
        }

        public TimeSpan RemainingTime
        {
            get { return _remainingTime; }
            set { _remainingTime = value; OnPropertyChanged("RemainingTime"); }
        }

        public bool IsValidPremium
        {
            get { return Type != dravivioUserTrialType.None && RemainingTime > TimeSpan.Zero; }
        }
    }
}
