/*
 * Training menu view model that talks to the training screen only through the messenger. On load
 * it asks for the current view with GetViewMessage, and the ViewChangedMessage reply fills its
 * properties. Changes to ViewMode or ShowStatisticsDetail publish a SetViewMessage carrying both
 * values, and pause and stop are forwarded as messages.
 */
using System;
using Caliburn.Micro;

namespace EvriNia.Training
{
	public class TrainingMenuViewModel : SubscribedViewModelBase, IHandle<ViewChangedMessage>
	{
		TrainingViewMode _viewMode;
		bool _showStatisticsDetail;
		bool _hasVideo;

		public TrainingViewMode ViewMode
		{
			get => _viewMode;
			set
			{
				// Only a real change publishes, so a ViewChangedMessage that repeats the current
				// values sends no SetViewMessage back.
				if (_viewMode != value)
				{
					_viewMode = value;
					NotifyOfPropertyChange(nameof(ViewMode));
					SetView();
				}
			}
		}

		public bool ShowStatisticsDetail
		{
			get => _showStatisticsDetail;
			set
			{
				if (_showStatisticsDetail != value)
				{
					_showStatisticsDetail = value;
					NotifyOfPropertyChange(nameof(ShowStatisticsDetail));
					SetView();
				}
			}
		}

		public bool HasVideo
		{
			get => _hasVideo;
			private set
			{
				if (_hasVideo != value)
				{
					_hasVideo = value;
					NotifyOfPropertyChange(nameof(HasVideo));
				}
			}
		}

		private void SetView()
		{
			_messenger.PublishOnUIThread(new SetViewMessage(_viewMode, _showStatisticsDetail));
		}

		public void PauseTraining()
		{
			_messenger.PublishOnUIThread(new PauseTrainingMessage());
		}

		public void StopTraining()
		{
			_messenger.PublishOnUIThread(new StopTrainingMessage());
		}

		protected override void DoLoad()
		{
			base.DoLoad();
			_messenger.PublishOnUIThread(new GetViewMessage());
		}

		public void Handle(ViewChangedMessage message)
		{
			if (message == null) throw new ArgumentNullException("message");
			ViewMode = message.Mode;
			ShowStatisticsDetail = message.ShowStatisticsDetail;
			HasVideo = message.HasVideo;
		}
	}
}
