/*
 * Holds the route search filters in a single find request and exposes each filter as a bindable
 * property. Kilometres in the UI are converted to metres in the request. Search, map, cancel and
 * sort actions are published as messenger messages. Other components steer the bar back through
 * messages: searching started and stopped toggle the Searching flag, and a forced search message
 * triggers a search. These messages arrive only between Subscribe and Unsubscribe.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using EvriNia.Main;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes
{
    public class SearchBarViewModel : ViewAware,
        IHandle<SearchingStartedMessage>,
        IHandle<SearchingStoppedMessage>,
        IHandle<ForceSearchMessage>
    {
        private readonly IEventAggregator _messenger;
        /// <summary>
        /// Every filter property reads and writes this request directly, and each search message is
        /// built from it.
        /// </summary>
        private readonly dravivioRouteFindRequest _request;
        private SortedBy _sortedBy;
        private bool _searching;
        private bool _showRouteNameError;
        private bool _showMapButton;

        public SearchBarViewModel(bool showMapButton)
        {
            _messenger = IoC.Get<IEventAggregator>();
            _request = new dravivioRouteFindRequest();
            // Name is the default sort until the user changes it.
            _sortedBy = EvriNia.Routes.SortedBy.Name;
            ShowMapButton = showMapButton;
        }
        
        public bool ShowRouteNameError
        {
            get { return _showRouteNameError; }
            set
            {
                _showRouteNameError = value;
                NotifyOfPropertyChange(() => ShowRouteNameError);
            }
        }

        public IEnumerable<VTCountry> CountryOptions
        {
            get
            {
                // Undefined always comes first, acting as "any country", followed by all countries
                // ordered by name. The list is rebuilt on each enumeration.
                yield return VTCountry.Undefined;
                foreach (var c in VTCountries.All.Values.OrderBy(a => a.Name))
                {
                    yield return c;
                }
            }
        }

        public SortedBy SortedBy
        {
            get { return _sortedBy; }
            set
            {
                _sortedBy = value;
                NotifyOfPropertyChange(() => SortedBy);
            }
        }

        public bool Searching
        {
            get { return _searching; }
            set
            {
                if (_searching != value)
                {
                    _searching = value;
                    NotifyOfPropertyChange(() => Searching);
                }
            }
        }

        public string RouteName
        {
            get { return _request.Name; }
            set
            {
                _request.Name = value;
                NotifyOfPropertyChange(() => RouteName);
            }
        }

        public float LengthKmFrom
        {
            // The request stores metres. For example, 2500 reads as 2.5 km, and setting 5 stores
            // 5000.
            get { return _request.LengthFrom/1000; }
            set
            {
                _request.LengthFrom = value*1000;
                NotifyOfPropertyChange(() => LengthKmFrom);
            }
        }

        public float LengthKmTo
        {
            get { return _request.LengthTo/1000; }
            set
            {
                _request.LengthTo = value*1000;
                NotifyOfPropertyChange(() => LengthKmTo);
            }
        }

        public float ClimbFrom
        {
            get { return _request.ClimbFrom; }
            set
            {
                _request.ClimbFrom = value;
                NotifyOfPropertyChange(() => ClimbFrom);
            }
        }

        public float ClimbTo
        {
            get { return _request.ClimbTo; }
            set
            {
                _request.ClimbTo = value;
                NotifyOfPropertyChange(() => ClimbTo);
            }
        }

        public float AvgSlopeFrom
        {
            get { return _request.AvgSlopeFrom; }
            set
            {
                _request.AvgSlopeFrom = value;
                NotifyOfPropertyChange(() => AvgSlopeFrom);
            }
        }

        public float AvgSlopeTo
        {
            get { return _request.AvgSlopeTo; }
            set
            {
                _request.AvgSlopeTo = value;
                NotifyOfPropertyChange(() => AvgSlopeTo);
            }
        }

        public float MaxSlopeFrom
        {
            get { return _request.MaxSlopeFrom; }
            set
            {
                _request.MaxSlopeFrom = value;
                NotifyOfPropertyChange(() => MaxSlopeFrom);
            }
        }

        public float MaxSlopeTo
        {
            get { return _request.MaxSlopeTo; }
            set
            {
                _request.MaxSlopeTo = value;
                NotifyOfPropertyChange(() => MaxSlopeTo);
            }
        }

        public bool IsCertified
        {
            get { return _request.IsCertified; }
            set
            {
                _request.IsCertified = value;
                NotifyOfPropertyChange(() => IsCertified);
            }
        }

        public bool HasVideo
        {
            get { return _request.HasVideo; }
            set
            {
                _request.HasVideo = value;
                NotifyOfPropertyChange(() => HasVideo);
            }
        }

        public int Rating
        {
            get { return _request.Rating; }
            set
            {
                _request.Rating = value;
                NotifyOfPropertyChange(() => Rating);
            }
        }

        public VTCountry Country
        {
            get
            {
                // Undefined maps to the VTCountry.Undefined entry; any other code is looked up in
                // VTCountries.All.
                if (_request.CountryCode == VTCountryCode.Undefined)
                    return VTCountry.Undefined;
                else
                    return VTCountries.All[(VTCountryCode)_request.CountryCode];
            }
            set
            {
                _request.CountryCode = value.Code;
                NotifyOfPropertyChange(() => Country);
            }
        }

        public string AuthorName
        {
            get { return _request.Owner; }
            set
            {
                _request.Owner = value;
                NotifyOfPropertyChange(() => AuthorName);
            }
        }

        public bool ShowMapButton
        {
            get { return _showMapButton; }
            set
            {
                _showMapButton = value;
                NotifyOfPropertyChange(() => ShowMapButton);
            }
        }


        public void OpenMap()
        {
            // Publishes with forceMap set and skips the route name check that the parameterless
            // Search applies.
            Search(false, true);
        }

        public void Search(bool forced, bool forceMap = false)
        {
            _messenger.PublishOnUIThread(new SearchRoutesMessage(_sortedBy, _request, forced, forceMap));
        }

        public void Search()
        {
            // An empty name is allowed, but 1 or 2 characters are rejected. For example, "ab"
            // shows the error and publishes nothing, while "abc" searches.
            ShowRouteNameError = !string.IsNullOrEmpty(RouteName) && RouteName.Length < 3;

            if (ShowRouteNameError)
                return;

            Search(false, false);
        }

        public void Cancel()
        {
            _messenger.PublishOnUIThread(new CancelSearchingMessage());
        }

        public void Sort()
        {
            _messenger.PublishOnUIThread(new SortBrowseRoutesMessage(_sortedBy));
        }

        public void KeyUp(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Search();
            }
        }

        public void RouteNameChanged(TextChangedEventArgs e)
        {
            // Only clears an error already shown. Typing never raises it; only Search does.
            if (!ShowRouteNameError)
                return;

            int length = (e.Source as TextBox).Text.Length;

            // The error clears once the text is empty or reaches 3 characters.
            ShowRouteNameError = length > 0 && length < 3;
        }

        public void Subscribe()
        {
            _messenger.Subscribe(this);
        }

        public void Unsubscribe()
        {
            _messenger.Unsubscribe(this);
        }

        public void Handle(SearchingStartedMessage message)
        {
            Searching = true;
        }

        public void Handle(SearchingStoppedMessage message)
        {
            Searching = false;
        }

        public void Handle(ForceSearchMessage message)
        {
            // Forced searches bypass the route name length check.
            Search(true);
        }
    }
}
