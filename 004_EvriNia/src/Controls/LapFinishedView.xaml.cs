/*
 * Holds the visibility state of a lap-finished view: IsVisible raises a change notification only
 * when it actually flips, and a 10-second DispatcherTimer hides the view after ShowTemporarily.
 * Show and Hide both stop the timer first, so a plain Show cancels a pending auto-hide, and
 * repeated ShowTemporarily calls restart the full 10 seconds.
 */
using alroVel.Training.Member;
using alroVel.Training.Profile;
using alroVel.User;
using System;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EvriNia.Controls
{
	public class LapFinishedViewModel : EvriNia.Training.LapViewModel
	{
		#region Fields
		private readonly DispatcherTimer _timer;
        private bool _isVisible;
		#endregion

		#region ctor
		public LapFinishedViewModel(dravivioTrainingLocalUser localUser)
		{
			User = localUser.User;
			// True only when the local user is the dravivioTrainingProfileLocalUser subtype.
			IsRouteTraining = localUser is dravivioTrainingProfileLocalUser;
			_timer = new DispatcherTimer();
			_timer.Interval = TimeSpan.FromSeconds(10);
			_timer.Tick += timer_Tick;
		}
		#endregion

		#region Public Properties
		public dravivioUser User { get; private set; }
		public bool IsRouteTraining { get; private set; }
        public bool IsVisible
        {
            get { return _isVisible; }
            private set
            {
                if(_isVisible != value)
                {
                    _isVisible = value;
                    NotifyOfPropertyChange("IsVisible");
                }
            }
        }
		#endregion

		#region Private Methods
		void timer_Tick(object sender, EventArgs e)
		{
			Hide();
		}
		#endregion

		#region Public Methods
		public void Show()
        {
            _timer.Stop();
            IsVisible = true;
        }
		public void ShowTemporarily()
		{
			Show();
			_timer.Start();
		}
        public void Hide()
        {
            _timer.Stop();
            IsVisible = false;
        }
		public void Unloaded()
		{
			// Stops a pending auto-hide without changing IsVisible, so the view model keeps its
			// last visibility.
			_timer.Stop();
		}
		#endregion

	
	}

    public partial class LapFinishedView : UserControl
    {
        public LapFinishedView()
        {
            InitializeComponent();
        }
    }
}
