/*
 * Searches recorded rides on the current route and lets the user pick one as a virtual partner. On
 * load it asks for the current route, and the CurrentRouteResponseMessage reply creates a partner
 * manager and a lazily loading record collection and starts a search. StartSearch copies the
 * dialog's filter into the provider, which fetches pages with that copy. When loading finishes, a
 * filter changed meanwhile triggers another search. PartnerSelected downloads the record's
 * activity and closes the info window with a VirtualPartnerHolder.
 */
namespace EvriNia.Routes.PreTraining.VirtualPartners
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Caliburn.Micro;
    using Controls;
    using alroVel.Activity;
    using alroVel.Route.RouteRecords;
    using alroVel.Training.VirtualPartner;
    using alroVel.User;
    using Helper.DataVirtualization;
    using Messages;
    using Sydenor.Translations;
    using Properties;
    using Activities;

    /// <summary>
    /// View model for virtual partners search dialog
    /// </summary>
    public class VirtualPartnersDialogViewModel : SubscribedViewModelBase, IHandle<CurrentRouteResponseMessage>
    {
        private LazyLoadingCollection<dravivioRouteRecord> _routeRecords;
        private string _routeName;

        private readonly VirtualPartnerDialogFilter _filter;
        private readonly dravivioUser _user;
        private readonly dravivioActivityManager activityManager;

        private readonly VirtualPartnerProvider _partnerProvider;

        /// <summary>
        /// Constructor
        /// </summary>
        public VirtualPartnersDialogViewModel()
        {
            _user = IoC.Get<dravivioUsersManager>(null).LoggedUser;
            activityManager = IoC.Get<dravivioActivityManager>(null);
            _filter = new VirtualPartnerDialogFilter();
            // A sort change starts a search at once, while a user-name change waits for a key
            // press handled by FilterUserNameKeyDowm.
            _filter.SortChanged = StartSearch;
            _partnerProvider = new VirtualPartnerProvider();
        }

        /// <summary>
        /// Info window
        /// </summary>
        public IInfoWindow InfoWindow { private get; set; }

        /// <summary>
        /// Gets / sets route records
        /// </summary>
        public LazyLoadingCollection<dravivioRouteRecord> RouteRecords
        {
            get => _routeRecords;
            set
            {
                _routeRecords = value;
                NotifyOfPropertyChange(nameof(RouteRecords));
            }
        }

        /// <summary>
        /// Gets / sets route name
        /// </summary>
        public string RouteName
        {
            get => _routeName;
            set
            {
                _routeName = value;
                NotifyOfPropertyChange(nameof(RouteName));
            }
        }

        /// <summary>
        /// Records filter
        /// </summary>
        public VirtualPartnerDialogFilter Filter => _filter;

        protected override void DoLoad()
        {
            base.DoLoad();
            // The route arrives later through Handle, and RouteRecords stays null until then.
            _messenger.PublishOnUIThread(new CurrentRouteRequestMessage());
        }

        public async void PartnerSelected(dravivioRouteRecord routeRecord)
        {
            // The progress indicator is hidden in finally, so it clears even if the download
            // throws. The exception still leaves this async void method.
            InfoWindow.ProgressVisible = true;
            dravivioActivity act;
            try
            {
                act = await activityManager.DownloadVirtualPartnerActivity(routeRecord.ActivityID);
            }
            finally
            {
                InfoWindow.ProgressVisible = false;
            }

            // A failed download shows an error naming the record's user and keeps the dialog open.
            if (act == null)
            {
                NotificationError(String.Format(EvriNia.Activities.Resources.errActivityDownload, routeRecord.UserName) + " " + Properties.Resources.errInternetTryAgain);
                return;
            }

            // Only a successfully downloaded activity is returned, paired with its record, as the
            // dialog result.
            InfoWindow.CloseWithResult(new VirtualPartnerHolder(routeRecord, act));
        }

        public void FilterUserNameKeyDowm(KeyEventArgs e)
        {
            // Key events already marked handled are ignored.
            if (e.Handled)
            {
                return;
            }

            Key k = e.Key;
            if (k == Key.Return || k == Key.Return)
            {
                StartSearch();
            }
        }

        public void StartSearch()
        {
            // A search requested during loading is skipped here and picked up by
            // RouteRecords_LoadingFinished, which compares filters afterwards.
            if (RouteRecords.IsLoading)
            {
                return;
            }
            // The provider keeps its own copy of the filter, so later edits in the dialog do not
            // change an in-progress fetch.
            _partnerProvider.Filter.Update(_filter.Filter);
            RouteRecords.StartLoading();
        }

        public void Handle(CurrentRouteResponseMessage message)
        {
            RouteName = message.Route.Name;
            // A new partner manager is made for the responding route and the logged user,
            // replacing any earlier one.
            _partnerProvider.PartnerManager = new dravivioVirtualPartnerManager(message.Route.ID, _user);

            // The collection pulls its items from _partnerProvider through FetchRange.
            RouteRecords = new LazyLoadingCollection<dravivioRouteRecord>(_partnerProvider, 100);
            RouteRecords.LoadingFinished += RouteRecords_LoadingFinished;

            StartSearch();
        }

        private void RouteRecords_LoadingFinished(object sender, EventArgs e)
        {
            // Example: the user changes the sort while page 1 loads. StartSearch returns early,
            // the filters differ when loading finishes, and a new search is queued on the view's
            // dispatcher at background priority.
            if (!_partnerProvider.Filter.Equals(_filter.Filter))
            {
                ((DispatcherObject)GetView()).Dispatcher.BeginInvoke(DispatcherPriority.Background,
                    new Action(() =>
                    {
                        StartSearch();
                    }));
            }
        }

        /// <summary>
        /// Record provider used in <see cref="RouteRecords"/>
        /// </summary>
        internal class VirtualPartnerProvider : IItemsProvider<dravivioRouteRecord>
        {
            /// <summary>
            /// Set by Handle. Until then FetchRange returns null.
            /// </summary>
            internal dravivioVirtualPartnerManager PartnerManager { get; set; }

            private dravivioApiOperationGetRouteRecords.Filter _filter = new dravivioApiOperationGetRouteRecords.Filter();

            internal dravivioApiOperationGetRouteRecords.Filter Filter => _filter;

            public async Task<System.Collections.Generic.IList<dravivioRouteRecord>> FetchRange(int offset, int pageSize)
            {
                if (PartnerManager == null) return null;
                // Searches with the provider's copied filter, not the dialog's live one.
                return await PartnerManager.SearchAsync(Filter, offset, pageSize);
            }
        }
    }
}
