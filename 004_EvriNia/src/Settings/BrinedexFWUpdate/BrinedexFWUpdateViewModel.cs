/*
 * Drives the firmware update dialog for one device. It reflects the state of an update controller
 * that arrives through SetUpdater. When the controller raises a status event, the view model turns
 * that status into localized status text, an optional change log, flags for the confirm and
 * manual-update buttons, a progress bar and whether the info window's close button is enabled.
 * SetUpdater must be called before anything that reads the updater field, such as the version
 * properties, ConfirmChanges or the manual updates. DoUnload detaches both event handlers and
 * disposes the controller.
 */
using Caliburn.Micro;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using EvriNia.Controls;
using alroVel.Device.BLE.BrinedexUpdateFW;

namespace EvriNia.Settings.BrinedexFWUpdate
{
    public class BrinedexFWUpdateViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved from the Caliburn IoC container when the view model is built. It is used for
        /// the firmware file picker and for the final OK dialogs.
        /// </summary>
        private readonly DialogService dialogService;
        private bool _updateProgressEnabled;
        private float _updateProgressValue;
        /// <summary>
        /// Stays null until SetUpdater is called. DoUnload disposes it and clears it again.
        /// </summary>
        BrinedexDeviceUpdateController updater;

        public BrinedexFWUpdateViewModel()
            : base()
        {
            dialogService = IoC.Get<DialogService>();
        }

        /// <summary>
        /// Set from outside but read only here. The status handler casts it to VTWindow, so any
        /// other implementation would throw there; a null value is skipped.
        /// </summary>
        public IInfoWindow InfoWindow { protected get; set; }

        public bool UpdateProgressEnabled {
            get
            {
                return _updateProgressEnabled;
            }
            set
            {
                // Returns early when the value is unchanged, so the bound view gets no needless
                // change notification.
                if (_updateProgressEnabled == value)
                {
                    return;
                }

                _updateProgressEnabled = value;
                NotifyOfPropertyChange(nameof(UpdateProgressEnabled));
            }
        }
        public float UpdateProgressValue {
            get
            {
                return _updateProgressValue;
            }
            set
            {
                if (_updateProgressValue == value)
                {
                    return;
                }

                _updateProgressValue = value;
                NotifyOfPropertyChange(nameof(UpdateProgressValue));
            }
        }
        /// <summary>
        /// Each of these computed properties reads the updater directly, so reading one before
        /// SetUpdater throws. They also raise no change notifications of their own.
        /// </summary>
        public string MCUVersion => updater.CurrentMCUVersion.ToString(CultureInfo.InvariantCulture);
        public string RadioVersion => updater.CurrentRadioVersion.ToString(CultureInfo.InvariantCulture);
        public string DeviceName => this.updater.DeviceToUpdate.Name;
        public string DeviceType => updater.ProductType.ToString();
        /// <summary>
        /// The battery level is treated as a fraction. For example, 0.5 becomes "50 %". This
        /// property formats with the current culture, unlike the invariant version strings above.
        /// </summary>
        public string BatteryStatus => (updater.BatteryLevel * 100).ToString() + " %";
        /// <summary>
        /// Set only by ChangeUpdateMode. UpdateStatus and ChangeStatus are set only by the two
        /// event handlers.
        /// </summary>
        public bool RecoveryMode { get; private set; }
        public string UpdateStatus { get; private set; }
        public string ChangeStatus { get; private set; }
        public bool ConfirmNeed { get; private set; }
        public bool ManualMCUUpdateAllowed { get; private set; }
        public bool ManualRadioUpdateAllowed { get; private set; }

        /// <summary>
        /// Unsubscribes before disposing, so no status or progress event reaches this view model
        /// afterwards. The null check makes a second unload do nothing.
        /// </summary>
        protected override void DoUnload()
        {
            base.DoUnload();
            if (updater != null)
            {
                updater.onStatusChanged -= updater_onStatusChanged;
                updater.OnDataWriteProgressChanged -= updater_OnDataWriteProgressChanged;
                updater.Dispose();
                updater = null;
            }
        }

        public void ConfirmChanges()
        {
            updater.ConfirmUpdate();
        }

        /// <summary>
        /// A cancelled dialog returns a null or empty path and nothing happens. The flag selects
        /// both the dialog title and the firmware type passed to the controller.
        /// </summary>
        private void ManualFileUpdate(bool mcu)
        {
            var file = dialogService.OpenFileDialog(Resources.updateFileFilter, mcu ? Resources.mcuFileTitle : Resources.radioFileTitle);
            if (!string.IsNullOrEmpty(file))
            {
                var fi = new FileInfo(file);
                updater.ConfirmManualUpdate(fi, mcu ? FWService.FirmwareType.MCU : FWService.FirmwareType.Radio);
            }
        }

        public void ManualRadioUpdate()
        {
            ManualFileUpdate(mcu: false);
        }
        public void ManualMCUUpdate()
        {
            ManualFileUpdate(mcu: true);
        }

        /// <summary>
        /// Steps run in this order: button flags, then status text by status, then the progress
        /// bar, then the close button, then the text notifications. UpdateAborted and
        /// UpdateCompleted return early and skip everything after the switch.
        /// </summary>
        private void updater_onStatusChanged(BrinedexDeviceUpdateController value)
        {
            ConfirmNeed = value.Status == BrinedexDeviceUpdateController.UpdateStatus.FirmwareFoundWaitingUserConfirm;
            // Manual updates are offered only while an update waits for confirmation or the
            // firmware is up to date. In a recovery mode, only the component being recovered can
            // be updated manually. For example, MCURecoveryMode leaves only the MCU button
            // enabled.
            ManualRadioUpdateAllowed = ManualMCUUpdateAllowed = value.Status == BrinedexDeviceUpdateController.UpdateStatus.FirmwareFoundWaitingUserConfirm || value.Status == BrinedexDeviceUpdateController.UpdateStatus.FirmwareUpToDate;
            if (updater.RecoveryMode == BrinedexDeviceUpdateController.RecoveryModeType.MCURecoveryMode)
            {
                ManualRadioUpdateAllowed = false;
            }
            if (updater.RecoveryMode == BrinedexDeviceUpdateController.RecoveryModeType.RadioRecoveryMode)
            {
                ManualMCUUpdateAllowed = false;
            }

            NotifyOfPropertyChange(() => ConfirmNeed);
            NotifyOfPropertyChange(() => ManualMCUUpdateAllowed);
            NotifyOfPropertyChange(() => ManualRadioUpdateAllowed);
            switch (updater.Status)
            {
                case BrinedexDeviceUpdateController.UpdateStatus.DeviceChecking:
                    UpdateStatus = Resources.statusDeviceChecking;
                    ChangeStatus = null;
                    break;
                case BrinedexDeviceUpdateController.UpdateStatus.DownloadingFirmware:
                    UpdateStatus = Resources.statusDownloadingFimrware;
                    ChangeStatus = null;
                    break;
                case BrinedexDeviceUpdateController.UpdateStatus.ErrorDuringUpdate:
                    UpdateStatus = Resources.statusErrorDuringUpdate;
                    ChangeStatus = updater.ErrorDescription;
                    break;
                case BrinedexDeviceUpdateController.UpdateStatus.FindingFirmwareFile:
                    UpdateStatus = Resources.statusFindingFirmware;
                    ChangeStatus = null;
                    break;
                case BrinedexDeviceUpdateController.UpdateStatus.FirmwareUpToDate:
                    UpdateStatus = Resources.statusFirmwareUpToDate;
                    ChangeStatus = null;
                    break;
                case BrinedexDeviceUpdateController.UpdateStatus.GenerateDFUPayload:
                    UpdateStatus = Resources.statusGettingDFU;
                    ChangeStatus = null;
                    break;
                case BrinedexDeviceUpdateController.UpdateStatus.PreparedForRecovery:
                    UpdateStatus = Resources.statusPreparedForRecovery;
                    ChangeStatus = null;
                    // The recovery mode text is refreshed once the controller reports that it is
                    // prepared, because the mode may have changed since SetUpdater.
                    ChangeUpdateMode();
                    break;
                case BrinedexDeviceUpdateController.UpdateStatus.PreparedForUpdate:
                    UpdateStatus = Resources.statusPreparedForUpdate;
                    ChangeStatus = null;
                    ChangeUpdateMode();
                    break;
                case BrinedexDeviceUpdateController.UpdateStatus.PreparingBondedConnection:
                    UpdateStatus = Resources.statusBondingDevice;
                    ChangeStatus = null;
                    break;
                case BrinedexDeviceUpdateController.UpdateStatus.FirmwareFoundWaitingUserConfirm:
                    // Passes the firmware type name, the invariant version string and a newline as
                    // the resource's format arguments. The change log for the pending versions
                    // fills ChangeStatus.
                    UpdateStatus = string.Format(Resources.statusUserUpdateConfirmation, updater.UpdateVersion.FirmwareTypeName, updater.UpdateVersion.Version.ToString(CultureInfo.InvariantCulture), Environment.NewLine);
                    ChangeStatus = GetChangeLog();
                    break;
                case BrinedexDeviceUpdateController.UpdateStatus.WaitForReconnection:
                    UpdateStatus = Resources.statusWaitingReconnection;
                    ChangeStatus = null;
                    break;
                case BrinedexDeviceUpdateController.UpdateStatus.WriteFirmware:
                    // WriteProgress is scaled to a percentage before formatting. For example, 0.25
                    // is passed as 25.
                    UpdateStatus = string.Format(Resources.statusWritingFirmware, updater.WriteProgress * 100);
                    ChangeStatus = null;
                    break;
                case BrinedexDeviceUpdateController.UpdateStatus.WrongDeviceFWUpdateFile:
                    UpdateStatus = Resources.statusWrongDevice;
                    ChangeStatus = null;
                    break;
                case BrinedexDeviceUpdateController.UpdateStatus.AfterUpdateCheckReconnectionWait:
                    UpdateStatus = Resources.statusAfterUpdateReconnection;
                    ChangeStatus = null;
                    break;
                case BrinedexDeviceUpdateController.UpdateStatus.UpdateCompletedWithoutReconnection:
                    UpdateStatus = Resources.statusUpdateCompletedWithoutReconnection;
                    ChangeStatus = null;
                    break;
                case BrinedexDeviceUpdateController.UpdateStatus.UpdateAborted:
                    // Both texts are cleared, but no notification is raised because of the early
                    // return. The window is closed before the modal result dialog is shown.
                    UpdateStatus = null;
                    ChangeStatus = null;
                    this.InfoWindow?.Close();
                    this.dialogService.ShowOkDialog(Resources.statusErrorDuringUpdate);
                    return;
                case BrinedexDeviceUpdateController.UpdateStatus.UpdateCompleted:
                    UpdateStatus = null;
                    ChangeStatus = null;
                    this.InfoWindow?.Close();
                    this.dialogService.ShowOkDialog(Resources.statusUpdateCompleted);
                    return;
            }

            // The progress bar shows only while firmware is being written. The value is still
            // updated in every other state.
            UpdateProgressEnabled = updater.Status == BrinedexDeviceUpdateController.UpdateStatus.WriteFirmware;
            UpdateProgressValue = updater.WriteProgress * 100.0F;

            // The close button is enabled only in the listed states. It is disabled in every other
            // state, for example DownloadingFirmware, WriteFirmware or WaitForReconnection.
            if (InfoWindow != null && updater != null)
            {
                ((VTWindow)InfoWindow).IsCloseButtonEnabled = updater.Status == BrinedexDeviceUpdateController.UpdateStatus.FirmwareFoundWaitingUserConfirm
                                           || updater.Status == BrinedexDeviceUpdateController.UpdateStatus.ErrorDuringUpdate
                                           || updater.Status == BrinedexDeviceUpdateController.UpdateStatus.WrongDeviceFWUpdateFile
                                           || updater.Status == BrinedexDeviceUpdateController.UpdateStatus.PreparingBondedConnection
                                           || updater.Status == BrinedexDeviceUpdateController.UpdateStatus.FirmwareUpToDate
                                           || updater.Status == BrinedexDeviceUpdateController.UpdateStatus.PreparedForUpdate;
            }

            // The UpdateStatus and ChangeStatus setters do not notify, so both are announced here
            // once the switch has settled them.
            NotifyOfPropertyChange(() => UpdateStatus);
            NotifyOfPropertyChange(() => ChangeStatus);
        }

        public string UpdateMode { get; private set; }
        /// <summary>
        /// Maps the controller's recovery mode to RecoveryMode and a display string. A mode outside
        /// the three cases leaves UpdateMode as it was. Called from SetUpdater and when the
        /// controller reports PreparedForRecovery or PreparedForUpdate.
        /// </summary>
        private void ChangeUpdateMode()
        {
            RecoveryMode = updater.RecoveryMode != BrinedexDeviceUpdateController.RecoveryModeType.NormalMode;
            switch (updater.RecoveryMode)
            {
                case BrinedexDeviceUpdateController.RecoveryModeType.NormalMode:
                    UpdateMode = Resources.updateModeNormal;
                    break;
                case BrinedexDeviceUpdateController.RecoveryModeType.MCURecoveryMode:
                    UpdateMode = Resources.updateModeRecoveryMCU;
                    break;
                case BrinedexDeviceUpdateController.RecoveryModeType.RadioRecoveryMode:
                    UpdateMode = Resources.updateModeRecoveryRadio;
                    break;
            }
            NotifyOfPropertyChange(() => RecoveryMode);
            NotifyOfPropertyChange(() => UpdateMode);
        }

        /// <summary>
        /// The field is assigned first because ChangeUpdateMode and the status handler both read
        /// it. After subscribing, the handler is invoked once by hand, so the view shows the
        /// controller's current status without waiting for the next event. Each call adds another
        /// pair of handlers to the given controller.
        /// </summary>
        public void SetUpdater(BrinedexDeviceUpdateController updater)
        {
            this.updater = updater;
            ChangeUpdateMode();
            updater.onStatusChanged += updater_onStatusChanged;
            updater.OnDataWriteProgressChanged += updater_OnDataWriteProgressChanged;
            updater_onStatusChanged(updater);
        }

        /// <summary>
        /// Ignores its argument and rereads WriteProgress from the controller. It refreshes only
        /// the writing text and progress value, without rerunning the full status handler. The
        /// progress value notifies through its own setter.
        /// </summary>
        void updater_OnDataWriteProgressChanged(float value)
        {
            UpdateStatus = string.Format(Resources.statusWritingFirmware, updater.WriteProgress * 100);
            UpdateProgressValue = updater.WriteProgress * 100.0F;
            NotifyOfPropertyChange(() => UpdateStatus);
        }

        /// <summary>
        /// Builds one block per pending change: a version line, a release date line in the current
        /// culture's short date format, a level line only when the level is not Common, a warning
        /// line only when a warning exists, and finally the description label with the description
        /// on the next line. Returns an empty string when ChangesToConfirm is null.
        /// </summary>
        private string GetChangeLog()
        {
            var changes = new StringBuilder();
            if (updater.ChangesToConfirm != null)
            {
                foreach (var change in updater.ChangesToConfirm)
                {
                    // The format puts the localized label ({1}) first and the value ({0}) after
                    // the padding and colon.
                    changes.AppendLine(string.Format("{1}             :{0}", change.Version, Resources.changeVersion));
                    changes.AppendLine(string.Format("{1}             :{0}", change.ReleaseDate.ToShortDateString(), Resources.changeDate));
                    if (change.Level != FWService.ChangeInfoLevel.Common)
                    {
                        changes.AppendLine(string.Format("{1}             :{0}", change.Level.ToString(), Resources.changeLevel));
                    }
                    if (!string.IsNullOrEmpty(change.Warning))
                    {
                        changes.AppendLine(string.Format("{1}             :{0}", change.Warning, Resources.changeWarning));
                    }
                    changes.AppendLine(string.Format("{1}{0}", change.Description, Resources.changeDescription + Environment.NewLine));
                }
            }
            return changes.ToString();
        }
    }
}
