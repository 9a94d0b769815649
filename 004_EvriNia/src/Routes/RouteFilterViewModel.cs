/*
 * Exposes the sort key and filter criteria for binding and calls FilterAction after each change.
 * The criteria live in one RouteFilterParams instance, which the setters change in place and
 * FilterParams returns, so the action can read the current values from it.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.User;
using System;

namespace EvriNia.Routes
{
	public class RouteFilterViewModel : ViewModelBase
	{
		private SortedBy _sortedBy;
		private RouteFilterParams _filterParams;
		private bool _showMetricFilter;
		private bool _sortOnly;
		private bool _isEnabled = true;
		public RouteFilterViewModel()
		{
			_sortedBy = SortedBy.Name;
			_filterParams = RouteFilterParams.NoFilter;
			// Set here from the logged user's unit system.
			ShowMetricFilter = IoC.Get<dravivioUsersManager>().LoggedUser.UnitSystem == dravivioUser.dravivioUserUnitSystem.Metric;
		}

		public Action FilterAction { get; set; }
		public RouteFilterParams FilterParams
		{
			get { return _filterParams; }
		}

		public SortedBy SortedBy
		{
			get { return _sortedBy; }
			set
			{
				_sortedBy = value;
				NotifyOfPropertyChange(() => SortedBy);
				DoFilter();
			}
		}
		public Distance Distance
		{
			get { return _filterParams.Distance; }
			set
			{
				_filterParams.Distance = value;
				NotifyOfPropertyChange(() => Distance);
				DoFilter();
			}
		}
		public AverageGrade AverageGrade
		{
			get { return _filterParams.AverageGrade; }
			set
			{
				_filterParams.AverageGrade = value;
				NotifyOfPropertyChange(() => AverageGrade);
				DoFilter();
			}
		}
		public MaxGrade MaxGrade
		{
			get { return _filterParams.MaxGrade; }
			set
			{
				_filterParams.MaxGrade = value;
				NotifyOfPropertyChange(() => MaxGrade);
				DoFilter();
			}
		}
		public int Rating
		{
			get { return _filterParams.Rating; }
			set
			{
				// RouteFilterParams.Rating throws outside 0 to 5, before any notification or
				// filtering happens.
				_filterParams.Rating = value;
				NotifyOfPropertyChange(() => Rating);
				DoFilter();
			}
		}
		public bool ShowMetricFilter
		{
			get { return _showMetricFilter; }
			set
			{
				_showMetricFilter = value;
				NotifyOfPropertyChange(() => ShowMetricFilter);
			}
		}
		public bool IsEnabled
		{
			get { return _isEnabled; }
			set
			{
				_isEnabled = value;
				NotifyOfPropertyChange(() => IsEnabled);
			}
		}

		public bool SortOnly
		{
			get { return _sortOnly; }
			set
			{
				_sortOnly = value;
				NotifyOfPropertyChange(() => SortOnly);
			}
		}
		/// <summary>
		/// Changes the key without a change notification or a FilterAction call, unlike the
		/// SortedBy setter.
		/// </summary>
		public void SetSortedBy(SortedBy sortedBy)
		{
			_sortedBy = sortedBy;
		}

		private void DoFilter()
		{
			// With no action assigned, changes only update the bound properties.
			if (FilterAction != null)
				FilterAction();
		}
	}
}
