/*
 * Drives a firmware update of a Brinedex BLE device as a status machine that reports each step
 * through onStatusChanged. The constructor starts CheckDevice on the thread pool, and every later
 * step runs through Run, which first awaits that check, so callers may start steps at once. The
 * usual path is StartUpdateFirmware, which finds and downloads the firmware, then ConfirmUpdate or
 * ConfirmManualUpdate, which run Update. Data from both the original device and the boot device
 * goes to one BrinedexDevice helper, which does the writing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using alroVel.Device.BLE.BrinedexUpdateFW.Devices;
using alroVel.Device.BLE.BrinedexUpdateFW.IntelHex;
using alroVel.Device.Command;
using alroVel.Device.Controller.DeviceInformation;
using log4net;
using static alroVel.Device.BLE.BrinedexUpdateFW.FWService;

namespace alroVel.Device.BLE.BrinedexUpdateFW
{
    /// <summary>
    /// Updates the firmware of a Brinedex device: checks the device (product, versions, battery) and the firmware
    /// catalogue; on the user's confirmation (or with the user's file) it switches the device to its update mode, finds
    /// it again as a boot device through the device manager, writes the firmware and waits for the device to come back.
    /// A device already in its boot mode is recovered: its MCU or radio firmware is written at once.
    /// </summary>
    public class BrinedexDeviceUpdateController : dravivioEventRaiser, IDisposable
    {
        /// <summary>
        /// The usual order of statuses set here is DeviceChecking, one of the four check results,
        /// FindingFirmwareFile, DownloadingFirmware, FirmwareFoundWaitingUserConfirm,
        /// GenerateDFUPayload, DFUActive, WaitForReconnection, PreparedForUpdate, WriteFirmware,
        /// AfterUpdateCheckReconnectionWait and a completed status; ErrorDuringUpdate can follow
        /// any step run through Run.
        /// </summary>
        public enum UpdateStatus
        {
            DeviceChecking,
            WrongDeviceFWUpdateFile,
            FirmwareUpToDate,
            UpdateNeeded,
            UpdateRequired,
            FindingFirmwareFile,
            DownloadingFirmware,
            FirmwareFoundWaitingUserConfirm,
            PreparingBondedConnection,
            GenerateDFUPayload,
            DFUActive,
            WaitForReconnection,
            PreparedForUpdate,
            PreparedForRecovery,
            WriteFirmware,
            AfterUpdateCheckReconnectionWait,
            UpdateCompleted,
            UpdateCompletedWithoutReconnection,
            ErrorDuringUpdate,
            UpdateAborted,
            UpdateCanceled,
            UpdateFailed
        }

        /// <summary>
        /// NormalMode, the default, means the device runs its normal firmware; the recovery modes
        /// mean it already offers a bootloader characteristic and gets its firmware written
        /// directly.
        /// </summary>
        public enum RecoveryModeType
        {
            NormalMode,
            MCURecoveryMode,
            RadioRecoveryMode,

            NoRecovery = NormalMode
        }

        /// <summary>
        /// Milliseconds; bounds the boot device scan and each WaitFor, so finding and connecting a
        /// boot device can take up to about two minutes.
        /// </summary>
        private const int DeviceTimeout = 60000;
        private static readonly ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        private readonly BleDeviceBase bleDevice;
        private readonly string email;
        private readonly string appVersion;
        /// <summary>
        /// The CheckDevice task, awaited by every step so that none runs before the device facts
        /// are known.
        /// </summary>
        private readonly Task check;
        private BrinedexDevice brinedexDevice;
        private BleDeviceBase bootDevice;
        private dravivioDeviceMainManager manager;
        private IntelHexData foundImage;
        /// <summary>
        /// Completed by the first matching discovered device, or with null by Dispose; replaced on
        /// each boot device search.
        /// </summary>
        private TaskCompletionSource<dravivioDeviceInfo> bootDeviceFound;

        protected dravivioWeakEvent<GenericValueAction<BrinedexDeviceUpdateController>> _onStatusChanged;
        public event GenericValueAction<BrinedexDeviceUpdateController> onStatusChanged
        {
            add { _onStatusChanged += value; }
            remove { _onStatusChanged -= value; }
        }

        protected dravivioWeakEvent<GenericValueAction<float>> _OnDataWriteProgressChanged;
        public event GenericValueAction<float> OnDataWriteProgressChanged
        {
            add { _OnDataWriteProgressChanged += value; }
            remove { _OnDataWriteProgressChanged -= value; }
        }

        public BrinedexDeviceUpdateController(dravivioDevice device, string email, string appVersion)
        {
            DeviceToUpdate = device;
            bleDevice = device as BleDeviceBase;
            this.email = email;
            this.appVersion = appVersion;
            // Not awaited here; an exception from the check surfaces only when a later step awaits
            // it in Run.
            check = Task.Run(CheckDevice);
        }

        public dravivioDevice DeviceToUpdate { get; }
        public dravivioDevInfoItemPnP.BrinedexProductType ProductType { get; private set; }
        public double CurrentMCUVersion { get; private set; }
        public double CurrentRadioVersion { get; private set; }
        public float BatteryLevel { get; private set; }
        public UpdateStatus Status { get; private set; } = UpdateStatus.DeviceChecking;
        public RecoveryModeType RecoveryMode { get; private set; }
        public string ErrorDescription { get; private set; }
        public FirmwareVersionInfo UpdateVersion { get; private set; }
        public List<ChangeInfo> ChangesToConfirm => UpdateVersion?.Changes;
        public float WriteProgress { get; private set; }

        /// <summary>
        /// Looks for a newer firmware in the catalogue; the manager finds the device in its update mode later.
        /// </summary>
        public void StartUpdateFirmware(dravivioDeviceMainManager manager)
        {
            // Kept for the later boot device search; without it, a normal-mode update that needs a
            // boot device stops with a timeout error.
            this.manager = manager;
            Run(FindFirmware);
        }

        public void ConfirmUpdate()
        {
            // Calls in any other status are ignored, so a confirmation before the download has
            // finished does nothing.
            if (Status == UpdateStatus.FirmwareFoundWaitingUserConfirm)
                Run(() => Update(foundImage, UpdateVersion.FirmwareType));
        }

        public void ConfirmManualUpdate(FileInfo file, FirmwareType firmwareType)
        {
            // The file is read inside the step, after the check, so a read failure becomes
            // ErrorDuringUpdate instead of an exception thrown to the caller.
            Run(() => Update(ToImage(File.ReadAllBytes(file.FullName), file.Name), firmwareType));
        }

        public void Dispose()
        {
            Listen(bleDevice, false);
            Listen(bootDevice, false);
            // Ends a pending boot device search with null, which makes Update throw its timeout
            // error; steps already running are not otherwise stopped.
            bootDeviceFound?.TrySetResult(null);
        }

        private void Run(Func<Task> step)
        {
            // Fire and forget: any exception from the check or the step is logged and turned into
            // ErrorDuringUpdate with its message.
            Task.Run(async () =>
            {
                try
                {
                    await check;
                    // A device found unsuitable turns every step into a silent no-op.
                    if (Status != UpdateStatus.WrongDeviceFWUpdateFile)
                        await step();
                }
                catch (Exception ex)
                {
                    log.Error($"Firmware update of {DeviceToUpdate} failed", ex);
                    ErrorDescription = ex.Message;
                    SetStatus(UpdateStatus.ErrorDuringUpdate);
                }
            });
        }

        private async Task CheckDevice()
        {
            if (bleDevice == null || bleDevice.ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
            {
                SetStatus(UpdateStatus.WrongDeviceFWUpdateFile);
                return;
            }

            // Bootloader characteristics mean the device is already in its boot mode: the Talrodor
            // one selects MCU recovery, otherwise the Nordic DFU control point selects radio
            // recovery, and no version lookup is made.
            if (bleDevice.SupportCharacterictic(BleApi.GUID_CHAR_TALRODOR_BOOTLOADER) || bleDevice.SupportCharacterictic(BleApi.GUID_CHAR_NORDIC_DFU_ControlPoint))
            {
                RecoveryMode = bleDevice.SupportCharacterictic(BleApi.GUID_CHAR_TALRODOR_BOOTLOADER) ? RecoveryModeType.MCURecoveryMode : RecoveryModeType.RadioRecoveryMode;
                brinedexDevice = new BrinedexDevice(bleDevice);
                Listen(bleDevice, true);
                SetStatus(UpdateStatus.UpdateRequired);
                return;
            }

            var pnp = new dravivioDevInfoItemPnP();
            pnp.RefreshFromDevice(bleDevice).RunSynchronously();
            if (!pnp.IsBrinedex)
            {
                SetStatus(UpdateStatus.WrongDeviceFWUpdateFile);
                return;
            }

            ProductType = pnp.BrinedexProduct;
            CurrentMCUVersion = ParseVersion(Read(dravivioDeviceCommandType.GetFirmwareRevision));
            CurrentRadioVersion = ParseVersion(Read(dravivioDeviceCommandType.GetSoftwareRevision));
            // The battery level is a byte percentage scaled to 0-1, so 85 becomes 0.85; a failed
            // read or a value of another type gives 0.
            BatteryLevel = Read(dravivioDeviceCommandType.GetBatteryStatus) is byte battery ? battery / 100f : 0;
            // The product decides which BrinedexDevice subclass handles the DFU commands and the
            // writing.
            brinedexDevice = ProductType == dravivioDevInfoItemPnP.BrinedexProductType.JouleGpsPlus ? new JouleGpsPlus(bleDevice)
                : ProductType == dravivioDevInfoItemPnP.BrinedexProductType.PowerTapPedal ? new PowerPedal(bleDevice)
                : new BrinedexDevice(bleDevice);
            Listen(bleDevice, true);

            try
            {
                UpdateVersion = await FindUpdate();
            }
            catch (Exception ex)
            {
                // A catalogue failure is only logged; UpdateVersion stays null and the status
                // becomes FirmwareUpToDate.
                log.Warn("Firmware catalogue not read", ex);
            }
            SetStatus(UpdateVersion == null ? UpdateStatus.FirmwareUpToDate : UpdateVersion.Required ? UpdateStatus.UpdateRequired : UpdateStatus.UpdateNeeded);
        }

        private async Task FindFirmware()
        {
            SetStatus(UpdateStatus.FindingFirmwareFile);
            // The catalogue is queried again rather than reusing the result of the check.
            UpdateVersion = await FindUpdate();
            if (UpdateVersion == null)
            {
                SetStatus(UpdateStatus.FirmwareUpToDate);
                return;
            }

            SetStatus(UpdateStatus.DownloadingFirmware);
            // The file name comes from the URL's path, so .../fw.zip gives fw.zip, and its
            // extension decides how ToImage reads the bytes.
            foundImage = ToImage(await Download(UpdateVersion), Path.GetFileName(UpdateVersion.File.LocalPath));
            SetStatus(UpdateStatus.FirmwareFoundWaitingUserConfirm);
        }

        private async Task Update(IntelHexData image, FirmwareType firmwareType)
        {
            // Writes go to the connected device unless a boot device is found below; in recovery
            // mode that device already is the bootloader.
            var target = bleDevice;
            if (RecoveryMode == RecoveryModeType.NormalMode)
            {
                SetStatus(UpdateStatus.GenerateDFUPayload);
                // A false result from the mode switch aborts the update before any search or
                // write.
                if (!(firmwareType == FirmwareType.MCU ? brinedexDevice.sendMcuDfuCommand() : brinedexDevice.sendRadioDfuCommand()))
                    throw new InvalidOperationException("The device did not switch to its update mode.");
                SetStatus(UpdateStatus.DFUActive);

                // the Joule GPS+ takes its MCU firmware on the same connection
                if (!(brinedexDevice is JouleGpsPlus && firmwareType == FirmwareType.MCU))
                {
                    SetStatus(UpdateStatus.WaitForReconnection);
                    // A missing manager, a search timeout or Dispose all give null here and end
                    // the update through Run's error handling.
                    target = bootDevice = await FindBootDevice() ?? throw new TimeoutException("The device in its update mode was not found.");
                    // The helper needs the boot device to write to, and Listen forwards the boot
                    // device's data to it.
                    brinedexDevice.BootDevice = bootDevice;
                    Listen(bootDevice, true);
                }
                SetStatus(UpdateStatus.PreparedForUpdate);
            }
            else
            {
                SetStatus(UpdateStatus.PreparedForRecovery);
            }

            SetStatus(UpdateStatus.WriteFirmware);
            // Removing before adding keeps a single subscription when the same controller runs
            // Update more than once.
            brinedexDevice.OnWriteProgressChanged -= BrinedexDevice_OnWriteProgressChanged;
            brinedexDevice.OnWriteProgressChanged += BrinedexDevice_OnWriteProgressChanged;
            if (!await brinedexDevice.WriteFirmware(image, firmwareType))
                throw new InvalidOperationException(brinedexDevice.ErrorDescription ?? "The device did not take the firmware.");
            if (firmwareType == FirmwareType.MCU)
                brinedexDevice.resetMcuDfu();

            if (RecoveryMode != RecoveryModeType.NormalMode)
            {
                SetStatus(UpdateStatus.UpdateCompletedWithoutReconnection);
                return;
            }

            SetStatus(UpdateStatus.AfterUpdateCheckReconnectionWait);
            // The boot device is a separate device object created by the manager, so it is
            // unhooked and destroyed before waiting for the original device to reconnect.
            if (target != bleDevice)
            {
                Listen(target, false);
                manager?.DestroyDevice(target);
            }
            // The write has already succeeded; the reconnection wait only picks between the two
            // completed statuses.
            SetStatus(await WaitFor(() => bleDevice.ConnectionStatus == dravivioDeviceConnectionStatus.Connected)
                ? UpdateStatus.UpdateCompleted : UpdateStatus.UpdateCompletedWithoutReconnection);
        }

        /// <summary>
        /// The device that offers a bootloader's service, found by a scan of the manager and connected.
        /// </summary>
        private async Task<BleDeviceBase> FindBootDevice()
        {
            if (manager == null)
                return null;

            // Subscribing before the scan starts makes sure an early discovery is not missed.
            bootDeviceFound = new TaskCompletionSource<dravivioDeviceInfo>();
            manager.NewDeviceDiscovered += Manager_NewDeviceDiscovered;
            manager.ScanForNewDevices(null);
            // Whichever ends first counts: a match, Dispose or the 60 s delay; the handler is
            // removed and the scan stopped in every case.
            await Task.WhenAny(bootDeviceFound.Task, Task.Delay(DeviceTimeout));
            manager.NewDeviceDiscovered -= Manager_NewDeviceDiscovered;
            manager.StopScanningDevices();

            var info = bootDeviceFound.Task.IsCompleted ? bootDeviceFound.Task.Result : null;
            var device = info == null ? null : manager.CreateDevice(info) as BleDeviceBase;
            return device != null && await WaitFor(() => device.ConnectionStatus == dravivioDeviceConnectionStatus.Connected) ? device : null;
        }

        private void Manager_NewDeviceDiscovered(dravivioDeviceInfo info)
        {
            var services = (info as dravivioIBLEInfo)?.Services;
            if (services != null && (services.Contains(BleApi.GUID_TALRODOR_BOOTLOADER) || services.Contains(BleApi.GUID_NORDIC_DFU_Service)))
                bootDeviceFound?.TrySetResult(info);
        }

        private Task<FirmwareVersionInfo> FindUpdate()
        {
            return FWService.FindUpdate(dravivioApplicationBackendConfig.FirmwareServiceUrl, email, appVersion, ProductType, CurrentMCUVersion, CurrentRadioVersion);
        }

        private static async Task<bool> WaitFor(Func<bool> condition)
        {
            // Polls every 100 ms; a condition that is true at once returns without any delay,
            // otherwise it gives up once waited passes 60000, after 602 checks and 601 delays,
            // about 60.1 s.
            for (int waited = 0; !condition(); waited += 100)
            {
                if (waited > DeviceTimeout)
                    return false;
                await Task.Delay(100);
            }
            return true;
        }

        private object Read(dravivioDeviceCommandType type)
        {
            // A synchronous command with a 5 s timeout; any failure gives null, which ParseVersion
            // turns into 0, and the battery level becomes 0.
            var result = new dravivioDeviceCommand(type).StartOnDeviceSynchronously(bleDevice, TimeSpan.FromSeconds(5));
            return result != null && result.Success ? result.ReturnedValue : null;
        }

        private static double ParseVersion(object version)
        {
            // The invariant culture makes "1.23" read as 1.23 on any machine; a non-string or
            // unparseable value gives 0.
            return double.TryParse(version as string, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;
        }

        /// <summary>
        /// A DFU package (.zip) as it is, or an Intel HEX file.
        /// </summary>
        private static IntelHexData ToImage(byte[] data, string name)
        {
            // The extension check ignores case; a .zip package is kept whole as one block at
            // address 0 and flagged as zip, and any other file goes to the IntelHexData byte
            // constructor.
            if (name.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                return new IntelHexData(new IntelHexBlock(0, data)) { Name = name, ZipFile = true };
            return new IntelHexData(data) { Name = name };
        }

        private void Listen(BleDeviceBase device, bool listen)
        {
            if (device == null)
                return;
            // Removing first keeps at most one subscription per device, however often Listen is
            // called.
            device.BleDataReceived -= Device_BleDataReceived;
            if (listen)
                device.BleDataReceived += Device_BleDataReceived;
        }

        private void Device_BleDataReceived(BleDeviceBase device, Guid characteristic, byte[] data)
        {
            // Data from the original device and the boot device reaches the same helper; data that
            // arrives before the check creates the helper is dropped.
            brinedexDevice?.ReceiveData(device, characteristic, data);
        }

        private void BrinedexDevice_OnWriteProgressChanged(float value)
        {
            WriteProgress = value;
            CallEvent(_OnDataWriteProgressChanged, value);
        }

        private void SetStatus(UpdateStatus status)
        {
            log.Info($"Firmware update of {DeviceToUpdate}: {status}");
            // Status is set before the event is raised, so handlers read the new value.
            Status = status;
            CallEvent(_onStatusChanged, this);
        }
    }
}
