/*
 * Shows a pop-up as the local rider nears each route split, then shows their place after they pass
 * it. On each TrainingTimeChanged event the handler reads the rider's driven distance. When no
 * split is active and one lies less than SHOW_DIALOG_DISTANCE ahead, ShowDialog picks it and loads
 * its recorded results. Later ticks update the remaining distance, the rider's time and up to
 * three nearby results; after the split, place mode is shown and a ten-second timer clears
 * everything so another split can trigger.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Route;
using alroVel.Route.SplitResult;
using alroVel.Training;
using alroVel.Training.Profile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using EvriNia.Controls;
using EvriNia.Training;
using alroVel.Training.Member;
using alroVel.Device;
using alroVel.Activity;
using alroVel.User;

namespace EvriNia.Routes.Training
{
    public class SplitViewModel : SubscribedViewModelBase
    {
        /// <summary>
        /// Look-ahead window in split-distance units: a split counts as near when it lies more than
        /// 0 and less than 300 ahead.
        /// </summary>
        private const int SHOW_DIALOG_DISTANCE = 300;
        public alroVel.User.dravivioUser User { get; private set; }
        private bool _showWindow;
        /// <summary>
        /// ShowProgress and ShowPlace select which panel is active; these setters notify even when
        /// the value is unchanged.
        /// </summary>
        public bool ShowWindow
        {
            get
            {
                return _showWindow;
            }
            set
            {
                _showWindow = value;
                NotifyOfPropertyChange("ShowWindow");
            }
        }

        private bool _showProgress;
        public bool ShowProgress
        {
            get
            {
                return _showProgress;
            }
            set
            {
                _showProgress = value;
                NotifyOfPropertyChange("ShowProgress");
            }
        }

        private bool _showPlace;
        public bool ShowPlace
        {
            get
            {
                return _showPlace;
            }
            set
            {
                _showPlace = value;
                NotifyOfPropertyChange("ShowPlace");
            }
        }

        private bool _hideRecords;
        public bool HideRecords
        {
            get
            {
                return _hideRecords;
            }
            set
            {
                _hideRecords = value;
                NotifyOfPropertyChange("HideRecords");
            }
        }

        private string _progressSplitName;
        public string ProgressSplitName
        {
            get
            {
                return _progressSplitName;
            }
            set
            {
                _progressSplitName = value;
                NotifyOfPropertyChange("ProgressSplitName");
            }
        }

        private string _placeSplitName;
        public string PlaceSplitName
        {
            get
            {
                return _placeSplitName;
            }
            set
            {
                _placeSplitName = value;
                NotifyOfPropertyChange("PlaceSplitName");
            }
        }

        private string _userName;
        public string UserName
        {
            get {
                return _userName;
            }
            set {
                _userName = value;
                NotifyOfPropertyChange("UserName");
            }
        }

        private string _userAvatar;
        public string UserAvatar
        {
            get
            {
                return _userAvatar;
            }
            set
            {
                _userAvatar = value;
                NotifyOfPropertyChange("UserAvatar");
            }
        }

        private string _place;
        public string Place
        {
            get
            {
                return _place;
            }
            set
            {
                _place = value;
                NotifyOfPropertyChange("Place");
            }
        }

        private double _remainingDistance;
        public double RemainingDistance
        {
            get
            {
                return _remainingDistance;
            }
            set
            {
                _remainingDistance = value;
                NotifyOfPropertyChange("RemainingDistance");
            }
        }

        private int _recordCount;
        public int RecordCount
        {
            get
            {
                return _recordCount;
            }
            set
            {
                _recordCount = value;
                NotifyOfPropertyChange("RecordCount");
            }
        }

        private TimeSpan _userTime;
        public TimeSpan UserTime
        {
            get
            {
                return _userTime;
            }
            set
            {
                _userTime = value;
                NotifyOfPropertyChange("UserTime");
            }
        }

        private TimeSpan _userSplitTime;
        public TimeSpan UserSplitTime
        {
            get
            {
                return _userSplitTime;
            }
            set
            {
                _userSplitTime = value;
                NotifyOfPropertyChange("UserSplitTime");
            }
        }

        /// <summary>
        /// All recorded results of the current split, replaced in ShowDialog; VisibleSplitResults
        /// holds up to three entries taken from it.
        /// </summary>
        private List<dravivioUserSplitResult> _splitResults = new List<dravivioUserSplitResult>();
        private List<dravivioUserSplitResult> _visibleSplitsResults = new List<dravivioUserSplitResult>();
        public List<dravivioUserSplitResult> VisibleSplitResults
        {
            get
            {
                return _visibleSplitsResults;
            }
            set
            {
                _visibleSplitsResults = value;
                NotifyOfPropertyChange("VisibleSplitResults");
            }
        }
        /// <summary>
        /// Copied to an array once in the constructor.
        /// </summary>
        private readonly dravivioRouteSplitResult[] splits;
        private readonly DispatcherTimer hideWindowTimer;

        private readonly dravivioTrainingProfile training;
        /// <summary>
        /// Split chosen by ShowDialog; it is only read while show is true.
        /// </summary>
        private dravivioRouteSplitResult currentSplit;
        private dravivioTrainingProfileLocalUser member;
        /// <summary>
        /// True from ShowDialog until the hide timer fires or the rider finishes; while true no new
        /// split is picked.
        /// </summary>
        private bool show;

        public SplitViewModel(dravivioTrainingProfile training, dravivioTrainingProfileLocalUser member)
        {
            // Only when both arguments are null does the constructor stop early, leaving the
            // fields null; DoUnload checks for that.
            if (training == null && member == null)
            {
                this.ShowWindow = false;
                return;
            }

            this.training = training;
            this.member = member;
            this.member.onFinish += member_onFinish;

            hideWindowTimer = new DispatcherTimer();
            hideWindowTimer.Tick += hideWindowTimer_Tick;

            //load splits

            splits = training.Route.Splits.ToArray();

            this.User = this.member.User;
            this.UserName = this.User.UserName;
            this.UserAvatar = this.User.AvatarURL;
            training.TrainingTimeChanged += Training_TrainingTimeChanged;
        }

        void Training_TrainingTimeChanged(dravivioTraining training)
        {
            // Nothing happens until a driven distance has been recorded for the rider, and nothing
            // after they finish.
            dravivioAttributeValue dv1 = member.GetLastActivityValueByAttribute(dravivioAttribute.ATT_TRIP_DRIVEN_DISTANCE);
            if (dv1 == null)
                return;

            double userDistance = dv1.Value;
            if (member.InFinish)
                return;

            // Example: with a split at 5000 and the rider at 4800 the gap is 200, so the pop-up
            // opens; at 4700 the gap is exactly 300 and it does not. Nothing opens during warm-up.
            if (!show && !training.WarmUpActive && splits.Any(s => { return s.Distance - userDistance > 0 && s.Distance - userDistance < SHOW_DIALOG_DISTANCE; }))
            {
                ShowDialog(userDistance);
                return;
            }

            if (show)
            {
                if (ShowProgress)
                {
                    // The rider has passed the split, so progress mode ends and the place is
                    // worked out from the first visible result.
                    if (currentSplit.Distance < userDistance)
                    {
                        ShowProgress = false;
                        ShowPlace = true;

                        // This uses UserTime from the last progress tick. Example: with a first
                        // visible result at position 5 and time 2:00, 2:05 gives "6" and 1:55
                        // gives "5". From position 200 up the text ends in "+": 250 gives "250+"
                        // when slower, "150+" otherwise.
                        if (VisibleSplitResults.Count == 0)
                            Place = "1";
                        else if (VisibleSplitResults[0].Position < 200)
                            Place = VisibleSplitResults[0].Position + (UserTime > VisibleSplitResults[0].Time ? 1 : 0) + "";
                        else Place = VisibleSplitResults[0].Position - (UserTime > VisibleSplitResults[0].Time ? 0 : 100) + "+";

                        UserSplitTime = TimeSpan.FromSeconds(member.ProfileTraining.ElapsedTime);

                        return;
                    }

                    dravivioTrainingProfileLocalUser localUser = this.member;
                    // Remaining distance uses ElapsedDistance, not the attribute value read above.
                    RemainingDistance = currentSplit.Distance - localUser.ElapsedDistance;
                    double timeSec = localUser.ProfileTraining.ElapsedTime;

                    if (localUser.InFinish)
                        UserTime = localUser.FinishTime;
                    else
                        UserTime = TimeSpan.FromSeconds(timeSec);

                    // Example: with result times 1:00, 1:30, 2:00 and a rider time of 1:20, the
                    // index is 1, so 1:30 and 2:00 become visible and 1:30 is highlighted.
                    int nearestIndex = GetNearestResult(timeSec);
                    if (nearestIndex < 0)
                    {
                        // The rider is slower than every result. The highlight is cleared and a
                        // copy of the list is assigned, so the setter raises a change and the view
                        // re-reads the items.
                        if (VisibleSplitResults.Count > 0)
                        {
                            VisibleSplitResults[0].Highlight = false;
                            VisibleSplitResults = VisibleSplitResults.ToList();
                        }
                    }

                    else
                    {
                        VisibleSplitResults = _splitResults.Skip(nearestIndex).Take(3).ToList();
                        // Highlight is set on the shared result object, so it also stays set on
                        // that entry in _splitResults.
                        VisibleSplitResults[0].Highlight = true;
                        RecordCount = VisibleSplitResults.Count;
                    }

                    // The window first becomes visible here, on a progress tick after ShowDialog.
                    this.ShowWindow = true;

                    return;
                }
                else if (ShowWindow && ShowPlace && !hideWindowTimer.IsEnabled)
                {
                    // Place mode is on screen, so the hide timer is started; the IsEnabled check
                    // keeps later ticks from restarting it.
                    InitTimer();
                    return;
                }
            }
        }

        /// <summary>
        /// Hides the window and clears show; with the InFinish check in the time handler, no
        /// further split pop-ups appear.
        /// </summary>
        void member_onFinish(dravivioTrainingMember member)
        {
            this.show = this.ShowWindow = false;
        }

        /// <summary>
        /// DispatcherTimer raises Tick on its dispatcher thread. Clearing show lets the next split
        /// trigger, and stopping makes the timer fire once.
        /// </summary>
        void hideWindowTimer_Tick(object sender, EventArgs e)
        {
            this.show = this.ShowWindow = this.ShowPlace = false;
            hideWindowTimer.Stop();
        }

        void ShowDialog(double distance)
        {
            // Uses the same test as the trigger in the time handler and takes the first near split
            // in array order.
            currentSplit = splits.FirstOrDefault(s => { return s.Distance - distance > 0 && s.Distance - distance < SHOW_DIALOG_DISTANCE; });
            if (currentSplit == null)
                return;

            // An unnamed split gets a numbered label from its 1-based position, so the third split
            // gives 3; names over 20 characters are cut to 20.
            string name = !string.IsNullOrEmpty(currentSplit.SplitName) ? currentSplit.SplitName : string.Format(Resources.txtCheckpoint, splits.ToList().IndexOf(currentSplit) + 1);

            if (name.Length > 20)
                name = name.Substring(0, 20);

            ProgressSplitName = string.Format(Resources.txtSplitProgress, name);
            PlaceSplitName = string.Format(Resources.txtSplitPlace, name);

            // HideRecords tells the view whether this split has any results to list.
            _splitResults = currentSplit.UserResults.ToList();

            if (_splitResults == null || _splitResults.Count == 0)
            {
                HideRecords = true;
            }
            else
            {
                HideRecords = false;
            }

            // ShowWindow is left as it is; the progress branch sets it on a later tick.
            ShowProgress = true;
            show = true;
        }

        /// <summary>
        /// Scans in list order and returns the index of the first result whose time is at or after
        /// the rider's, or -1 if there is none.
        /// </summary>
        int GetNearestResult(double userTime)
        {
            var t = TimeSpan.FromSeconds(userTime);

            foreach (var r in _splitResults)
            {
                if (r.Time >= t)
                    return _splitResults.IndexOf(r);
            }

            return -1;
        }

        void InitTimer()
        {
            // The interval is ten seconds and is set again on every start.
            hideWindowTimer.Interval = new TimeSpan(0, 0, 10);
            hideWindowTimer.Start();
        }

        /// <summary>
        /// Stops the timer and detaches the time handler; the null checks cover the constructor's
        /// early return.
        /// </summary>
        protected override void DoUnload()
        {
            if (hideWindowTimer != null)
                hideWindowTimer.Stop();
            if (training != null)
                training.TrainingTimeChanged -= this.Training_TrainingTimeChanged;
            base.DoUnload();
        }
    }
}
