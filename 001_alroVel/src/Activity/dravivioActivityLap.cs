/*
 * Marks a section of an activity by start and end time and distance, with an optional statistic.
 * Distance and Duration are end minus start, so start 120 s and end 300 s give 180 s.
 */
using System.ComponentModel;
using alroVel.Activity.Statistic;

namespace alroVel.Activity
{
	/// <summary>
	/// Trida pouzivana k oznacovani useku v aktivite
	/// </summary>
	public class dravivioActivityLap {

		private double _startTime = 0;
		private double _endTime = 0;
		private double _startDistance = 0;
		private double _endDistance = 0;
		private string _name = null;
		private dravivioActivityStatistic _statisctic;

		public string Name {
			get { return _name; }
			set { _name = value; }
		}

		public dravivioActivityStatistic Statistic {
			get { return _statisctic; }
			set { _statisctic = value; }
		}

		/// <summary>
		/// DefaultValue(0d) lets serializers that honor it, such as XmlSerializer, omit a zero
		/// distance.
		/// </summary>
		[DefaultValue(0d)]
		public double EndDistance {
			get { return _endDistance; }
			set { _endDistance = value; }
		}

		[DefaultValue(0d)]
		public double StartDistance {
			get { return _startDistance; }
			set { _startDistance = value; }
		}

		public double EndTime {
			get { return _endTime; }
			set { _endTime = value; }
		}

		public double StartTime {
			get { return _startTime; }
			set { _startTime = value; }
		}

		/// <summary>
		/// Delka useku v metrech
		/// </summary>
		public double Distance {
			get { return _endDistance - _startDistance; }
		}

		/// <summary>
		/// Delka useku v sekundach
		/// </summary>
		public double Duration {
			get { return _endTime - _startTime; }
		}
	}
}
