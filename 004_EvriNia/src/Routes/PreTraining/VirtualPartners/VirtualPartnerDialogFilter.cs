/*
 * Wraps a route-record search filter for the dialog, normalizing the user name and keeping the two
 * sort options mutually exclusive. Setting either sort to a value clears the other and calls
 * SortChanged, while setting a sort to null does not.
 */
namespace EvriNia.Routes.PreTraining.VirtualPartners
{
    using System;
    using Caliburn.Micro;
    using alroVel.Route.RouteRecords;

    /// <summary>
    /// Filter for virtual partner records
    /// </summary>
    public class VirtualPartnerDialogFilter : PropertyChangedBase
    {
        /// <summary>
        /// The wrapped filter is exposed through Filter, so the dialog can copy it into its record
        /// provider.
        /// </summary>
        private dravivioApiOperationGetRouteRecords.Filter _filter = new dravivioApiOperationGetRouteRecords.Filter();

        public Action SortChanged { get; set; }

        public dravivioApiOperationGetRouteRecords.Filter Filter => _filter;

        public string UserName
        {
            get => _filter.UserName;
            set
            {
                // Example: "   " becomes null and " Rider " becomes "rider", so searches ignore
                // spacing and case.
                if (String.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }
                else
                {
                    value = value.Trim().ToLower();
                }

                if (_filter.UserName == value) return;
                _filter.UserName = value;
            }
        }

        // From dravivioApiOperationGetRouteRecords.Filter

        public bool? SortUserName
        {
            get => _filter.SortUserName;
            set
            {
                if (_filter.SortUserName == value) return;
                _filter.SortUserName = value;
                NotifyOfPropertyChange(nameof(SortUserName));

                // Clearing SortDuration here re-enters its setter with null, which notifies but
                // does not call OnSortChanged, so one sort change causes exactly one SortChanged.
                if (_filter.SortUserName != null)
                {
                    SortDuration = null;
                    OnSortChanged();
                }
            }
        }

        public bool? SortDuration
        {
            get => _filter.SortDuration;
            set
            {
                if (_filter.SortDuration == value) return;
                _filter.SortDuration = value;
                NotifyOfPropertyChange(nameof(SortDuration));

                if (_filter.SortDuration != null)
                {
                    SortUserName = null;
                    OnSortChanged();
                }
            }
        }

        private void OnSortChanged()
        {
            // No subscriber means no search; the dialog sets this to its StartSearch.
            if (SortChanged != null) SortChanged();
        }
    }
}
