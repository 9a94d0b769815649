/*
 * Fills the lap list of a member's statistics panel. While loaded it listens to the training's
 * time changes, and each change appends view models for laps completed since the last check,
 * formatted for route or interval training according to the member's type.
 */
using System.Collections.ObjectModel;
using alroVel.Training.Member;
using System;
using Caliburn.Micro;
using System.Linq;
using alroVel.User;
using alroVel.Activity;
using alroVel.Training.Profile;
using alroVel.Training;

namespace EvriNia.Training
{
	public class StatisticsDetailViewModel : SubscribedViewModelBase
	{
		private readonly dravivioTrainingLocalUser localUser;

		public event EventHandler OnClose;

		public StatisticsDetailViewModel(dravivioTrainingLocalUser localUser)
        {
			this.localUser = localUser;
			User = localUser.User;
			IsRouteTraining = localUser is dravivioTrainingProfileLocalUser;
		}

		public ObservableCollection<LapViewModel> Laps { get; } = new ObservableCollection<LapViewModel>();

		public dravivioUser User { get; private set; }

		public bool IsRouteTraining { get; private set; }
		public bool NoLaps => Laps.Count == 0;

		public void Close()
		{
			OnClose?.Invoke(this, EventArgs.Empty);
		}

		protected override void DoLoad()
		{
			base.DoLoad();
			localUser.Training.TrainingTimeChanged += Training_TrainingTimeChanged;
			// Called once directly so that laps already finished appear at once, not on the next
			// time change.
			Training_TrainingTimeChanged(null);
		}

		protected override void DoUnload()
		{
			base.DoUnload();
			localUser.Training.TrainingTimeChanged -= Training_TrainingTimeChanged;
		}

		private void CheckLaps()
        {
			if (localUser.Activity == null) return;

			// Example: with 4 activity laps and 1 shown, count is 3, so indices 1 and 2 are added
			// as laps 2 and 3; with no activity laps, count is -1 and nothing is added.
			int count = localUser.Activity.Laps.Count - 1; // Ignore the last lap, that is still in progress
			if (Laps.Count >= count)
			{
				return; 
			}

			dravivioActivityLap[] laps = localUser.Activity.Laps.ToArray();
			// Laps already shown are kept, so the list only grows.
			for (int i = Laps.Count; i < count; i++)
            {
				LapViewModel lapViewModel;
				if (IsRouteTraining)
				{
					lapViewModel = LapViewModel.CreateForRouteTraining(i + 1, laps[i]);
				}
				else
				{
					lapViewModel = LapViewModel.CreateForIntervalTraining(i + 1, laps[i]);
				}
				Laps.Add(lapViewModel);
			}
			NotifyOfPropertyChange(nameof(NoLaps));
		}

		private void Training_TrainingTimeChanged(dravivioTraining training)
        {
			CheckLaps();
        }
	}
}
