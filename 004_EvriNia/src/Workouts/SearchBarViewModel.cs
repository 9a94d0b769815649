/*
 * Gathers workout search criteria from bound properties into one dravivioWorkoutFindRequest and
 * publishes it as a StartSearchMessage when Search runs, either directly or on Enter. Most setters
 * write straight into the request and raise change notification. The two duration properties
 * convert by a factor of 60 between the value shown and the value stored. The selected type is
 * kept apart and copied into the request only at Search. Loaded and Unloaded add and remove this
 * object as an event aggregator subscriber.
 */
using Caliburn.Micro;
using alroVel.Workout;
using System;
using System.Linq;
using System.Windows.Input;
using EvriNia.Controls;
using EvriNia.Main;


namespace EvriNia.Workouts
{
    public class SearchBarViewModel : ViewAware
    {
        private readonly IEventAggregator _messenger;
        private dravivioWorkoutType[] _types;
        private dravivioWorkoutType _selectedType;
        /// <summary>
        /// One request object serves every search, and every StartSearchMessage carries this same
        /// instance, so later edits in the bar change an object that has already been published.
        /// </summary>
        private readonly dravivioWorkoutFindRequest request = new dravivioWorkoutFindRequest();

        public SearchBarViewModel()
        {
            _messenger = IoC.Get<IEventAggregator>();
            // Lists every value of the enum, Unknown included, as the choices for the type
            // selector.
            Types = Enum.GetValues(typeof(dravivioWorkoutType)).Cast<dravivioWorkoutType>().ToArray();
            SelectedType = dravivioWorkoutType.Unknown;
        }

        public string WorkoutName
        {
            set
            {
                request.Name = value;
                NotifyOfPropertyChange(() => WorkoutName);
            }
            get { return request.Name; }
        }

        public int Rating
        {
            set
            {
                request.Rating = value;
                NotifyOfPropertyChange(() => Rating);
            }
            get { return request.Rating; }
        }

        public float DurationFrom
        {
            set
            {
                // Stored as 60 times the entered value and divided back on read: entering 1.5
                // stores 90, and reading returns 1.5.
                request.DurationFrom = value * 60;
                NotifyOfPropertyChange(() => DurationFrom);
            }
            get { return request.DurationFrom / 60; }
        }

        public float DurationTo
        {
            set
            {
                // Same factor-of-60 conversion as DurationFrom.
                request.DurationTo = value * 60;
                NotifyOfPropertyChange(() => DurationTo);
            }
            get { return request.DurationTo / 60; }
        }

        public float TssFrom
        {
            set
            {
                request.TSSFrom = value;
                NotifyOfPropertyChange(() => TssFrom);
            }
            get { return request.TSSFrom; }
        }

        public float TssTo
        {
            set
            {
                request.TSSTo = value;
                NotifyOfPropertyChange(() => TssTo);
            }
            get { return request.TSSTo; }
        }

        public string AuthorName
        {
            set
            {
                request.CreatorUserName = value;
                NotifyOfPropertyChange(() => AuthorName);
            }
            get { return request.CreatorUserName; }
        }

        public dravivioWorkoutType[] Types
        {
            set
            {
                _types = value;
                NotifyOfPropertyChange(() => Types);
            }
            get { return _types; }
        }

        public dravivioWorkoutType SelectedType
        {
            set
            {
                _selectedType = value;
                NotifyOfPropertyChange(() => SelectedType);
            }
            get { return _selectedType; }
        }

        public bool Video
        {
            set
            {
                request.Video = value;
                NotifyOfPropertyChange(() => Video);
            }
            get { return request.Video; }
        }

        public void Search()
        {
            // The type reaches the request only here, so changing SelectedType has no effect on
            // the request until the next Search.
            request.WorkoutType = SelectedType;
            // SearchViewModel handles this message by starting a new find with the request.
            _messenger.PublishOnUIThread(new StartSearchMessage(request));
        }


        public void Loaded()
        {
            _messenger.Subscribe(this);
        }


        public void Unloaded()
        {
            _messenger.Unsubscribe(this);
        }

        public void KeyUp(KeyEventArgs e)
        {
            // Enter runs the same search as the Search action, and other keys are ignored.
            if (e.Key == Key.Enter)
            {
                Search();
            }
        }
    }
}
