/*
 * Decides whether the logged-in user's trainer can start a training and tells the user why not.
 * CheckTrainer and ShowTrainerWarning differ only in how they react. With no trainer, the first
 * opens the trainer and sensor settings and the second shows a warning. With a trainer that is not
 * ready, both go through CheckTrainerReady, where the first raises an error notification and the
 * second a warning. TrainerSelected is re-notified whenever a RefreshTrainerMessage arrives.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Device;
using alroVel.Device.Trainer;
using alroVel.User;
using EvriNia.Settings.Bike;

namespace EvriNia.Training
{
	public class TrainerCheckViewModel : SubscribedViewModelBase, IHandle<RefreshTrainerMessage>
    {
		private readonly dravivioUser _user;

        public TrainerCheckViewModel(dravivioUsersManager usersManager)
        {
			_user = usersManager.LoggedUser;
        }

		public bool TrainerSelected => GetTrainer() != null;

		public void ShowTrainerAndSensorsSettings()
		{
			NotificationHide();
			BikeSettingsUtil.SelectTrainer(_user);
		}

		/// <returns>True if trainer can be used for start training</returns>
		public bool CheckTrainer()
		{
			dravivioDeviceTrainer trainer = GetTrainer();
			if (trainer == null)
			{
				ShowTrainerAndSensorsSettings();
				return false;
			}
			return CheckTrainerReady(trainer, false);
		}

		/// <returns>True if trainer can be used for start training</returns>
		public bool ShowTrainerWarning()
		{
			dravivioDeviceTrainer trainer = GetTrainer();
			if (trainer == null)
			{
				NotificationWarn(Resources.SelectTrainerFirst);
				return false;
			}
			return CheckTrainerReady(trainer, true);
		}

		public bool CheckTrainerReady(dravivioDeviceTrainer trainer, bool warn)
		{
			Preconditions.CheckArgumentNotNull(trainer, nameof(trainer));
			// A Ready status returns true at once; each known missing-input status maps to its
			// localized message.
			dravivioDeviceTrainingReadyStatus readyStatus = trainer.IsReadyForTraining();
			string reasonText = null;
			switch (readyStatus)
			{
				case dravivioDeviceTrainingReadyStatus.Ready:
					return true;
				case dravivioDeviceTrainingReadyStatus.MissingPower:
					reasonText = Resources.txtMissingPower;
					break;
				case dravivioDeviceTrainingReadyStatus.MissingSpeed:
					reasonText = Resources.txtMissingSpeed;
					break;
				case dravivioDeviceTrainingReadyStatus.MissingSecondPedal:
					reasonText = Resources.txtMissingSecondPedal;
					break;
				default:
					// A status with no message of its own is logged and shown with its raw name.
					reasonText = $"Uknown trainer error: {readyStatus}";
					dravivioLogger.GetLogger(this).Error(reasonText);
					break;
			}
			NotificationError(reasonText, warn);
			return false;
		}

		private void NotificationError(object content, bool warn)
        {
			if (warn)
			{
				NotificationWarn(content);
			}
            else
            {
				NotificationError(content);
			}
        }

		private dravivioDeviceTrainer GetTrainer()
		{
			// A missing user or device manager counts as no trainer.
			return _user?.DeviceManager?.Trainer;
		}

        public void Handle(RefreshTrainerMessage message)
        {
			NotifyOfPropertyChange(nameof(TrainerSelected));
		}
	}

}
