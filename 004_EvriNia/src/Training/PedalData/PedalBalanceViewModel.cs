/*
 * Holds one pedal's balance value and turns it into the text the view shows.
 */
using Caliburn.Micro;
using alroVel;
using System;

namespace EvriNia.Training.PedalData
{
    public class PedalBalanceViewModel : PropertyChangedBase
    {
        private double _value;
        public double Value 
        {
            get => _value;
            set
            {
                if (_value == value)
                    return;
                _value = value;
                // Only StrValue is announced, because the view shows the text rather than the
                // number. NaN never equals itself, so setting NaN again still passes the equality
                // check and raises the notification.
                NotifyOfPropertyChange(nameof(StrValue));
            }
        }

        public String StrValue
        {
            get
            {
                if (!dravivioAttributeValue.IsValidValue(_value))
                    return "N/A";
                // The value is rounded to a whole number in the current culture: 52.6 shows as
                // "53".
                return string.Format("{0:0}", _value);
            }
        }
    }
}
