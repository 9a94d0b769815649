/*
 * One segment of a workout: an id, a value, a secondary value, text, a media time and a duration
 * in seconds. Each setter stores the value and then raises a property-change notification with the
 * property's name, even when the value is unchanged.
 */
using System;

namespace alroVel.Workout
{
    public class dravivioWorkoutSegment : dravivioPropertyChangeNotificator
    {
		private int _id;
		private float _value;
		/// <summary>
		/// _test backs the Text property.
		/// </summary>
		private string _test;
		private float _value2;
		private float _mediaTime;
		private float _duration;

		/// <summary>
		/// Time length in seconds.
		/// </summary>
		public float Duration
		{
			get
			{
				return _duration;
			}
			set
			{
				_duration = value;
				OnPropertyChanged("Duration");
			}
		}

		/// <summary>
		/// Computed from Duration on each read; for example, 90.5 gives 1 minute 30.5 seconds.
		/// Listeners get no DurationTS notification when Duration changes.
		/// </summary>
		public TimeSpan DurationTS
		{
			get
			{
				return TimeSpan.FromSeconds(_duration);
			}
		}

		public float MediaTime
		{
			get
			{
				return _mediaTime;
			}
			set
			{
				_mediaTime = value;
				OnPropertyChanged("MediaTime");
			}
		}

		public float SecondaryValue
		{
			get
			{
				return _value2;
			}
			set
			{
				_value2 = value;
				OnPropertyChanged("SecondaryValue");
			}
		}

		public string Text
		{
			get
			{
				return _test;
			}
			set
			{
				_test = value;
				OnPropertyChanged("Text");
			}
		}

		public float Value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
				OnPropertyChanged("Value");
			}
		}

		public int ID
		{
			get
			{
				return _id;
			}
			set
			{
				_id = value;
				OnPropertyChanged("ID");
			}
		}
	}//class
}//namespace
