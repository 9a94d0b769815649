/*
 * Wraps a BLE device for firmware updates. The constructor decides whether the link is already a
 * boot-mode device or a normal one. WriteFirmware then sends MCU images through a
 * FirmwareProtocolBase programmer, and radio images through DFUOperations, either directly or from
 * a zip holding a .bin and a .dat file. Incoming notifications reach ReceiveData, which keeps
 * bootloader replies in mReceiveBuffer for rxFirmware to poll and forwards boot-device data to the
 * active programmer. The radio path blocks its worker thread until the DFUOperations finish or
 * error handler sets dfuStatus. Progress from either path is re-raised as OnWriteProgressChanged,
 * and subclasses swap in their own programmer or DFU commands.
 */
using static alroVel.Device.BLE.BrinedexUpdateFW.FWService;
using alroVel.Device.BLE.BrinedexUpdateFW.IntelHex;
using alroVel.Device.BLE.BrinedexUpdateFW.NordicDFU;
using alroVel.Device.BLE.BrinedexUpdateFW.Protocol;
using alroVel.Device.BLE.BrinedexUpdateFW.Service;
using alroVel.Device.Command;
using log4net;
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace alroVel.Device.BLE.BrinedexUpdateFW.Devices
{
    public class BrinedexDevice : dravivioEventRaiser
    {
        private static readonly ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());

        private const int RX_BURST_TIMEOUT_DUR = 1000;

        private const int MIN_IMAGE_KB = 16;
        private const int MAX_IMAGE_KB = 32;

        protected BleDeviceBase bleDevice;
        protected BleDeviceBase bleBootDevice;
        protected FirmwareProtocolBase deviceProgrammer = null;
        /// <summary>
        /// Last payload from the bootloader characteristic. ReceiveData sets it, rxFirmware reads
        /// it, and subclasses null it before sending so that an older reply is not taken as the
        /// answer.
        /// </summary>
        protected byte[] mReceiveBuffer = null;
        /// <summary>
        /// Outcome of the radio DFU path: 0 while running, 1 after OnFinished, -1 after onError.
        /// WriteFirmware polls it.
        /// </summary>
        private int dfuStatus;

        private DFUOperations mDfuOperations;
        protected IntelHexData mFirmwareImage = null;
        private DfuFirmwareTypes mFirmwareType;

        public string ErrorDescription { get; private set; }

        /// <summary>
        /// Backing store for OnWriteProgressChanged. The public event only adds and removes
        /// handlers here, and CallEvent raises it.
        /// </summary>
        protected dravivioWeakEvent<GenericValueAction<float>> _OnWriteProgressChanged;
        public event GenericValueAction<float> OnWriteProgressChanged
        {
            add { _OnWriteProgressChanged += value; }
            remove { _OnWriteProgressChanged -= value; }
        }

        /// <summary>
        /// Runs the whole update on a thread-pool task and returns true only when the chosen path
        /// reports success. With no boot device it returns false before touching the image.
        /// </summary>
        public virtual async Task<bool> WriteFirmware(IntelHexData firmwareImage, FirmwareType firmwareType)
        {


            return await Task.Run<bool>(() =>
            {

                if (bleBootDevice == null)
                    return false;


                mFirmwareImage = firmwareImage;

                // MCU images go to a device-specific programmer. Its progress is relayed, and its
                // ProgramFirmware result is returned directly.
                if (firmwareType == FirmwareType.MCU)
                {
                  

                    deviceProgrammer = createDeviceProgrammerWithFirmwareImage(firmwareImage);

                    deviceProgrammer.OnWriteProgressChanged += deviceProgrammer_OnWriteProgressChanged;

                    
                    return deviceProgrammer.ProgramFirmware();
                   

                    
                }
                else
                {

                    // Only the three radio types map to a DFU image type. Any other value returns
                    // false before DFUOperations is created.
                    switch (firmwareType)
                    {
                        case FirmwareType.Radio:
                            mFirmwareType = DfuFirmwareTypes.APPLICATION;
                            break;
                        case FirmwareType.Radio_BootLoader:
                            mFirmwareType = DfuFirmwareTypes.BOOTLOADER;
                            break;
                        case FirmwareType.Radio_SoftDevice:
                            mFirmwareType = DfuFirmwareTypes.SOFTDEVICE;
                            break;

                        default:
                            return false;

                    }

                    // Handlers are attached and dfuStatus is reset before the transfer starts, so
                    // the wait loop below ends only on this run's outcome.
                    mDfuOperations = new DFUOperations(bleBootDevice);
                    mDfuOperations.onTransferPercentage += deviceProgrammer_OnWriteProgressChanged;
                    mDfuOperations.onError += mDfuOperations_onError;
                    mDfuOperations.OnFinished += mDfuOperations_OnFinished;

                    dfuStatus = 0;

                    // A zip image arrives as one block holding the raw archive bytes. It is
                    // written to DataDir\FW under the image name and then extracted.
                    if (firmwareImage.ZipFile)
                    {
                        // create FW directory
                        try {
                            dravivioApplicationBackend.CreateDataSubdir("FW");
                        }
                        catch (Exception e)
                        {
                            ErrorDescription = "Cannot create diractory for FW updates";
                            log.Error(ErrorDescription, e);
                            return false;
                        }

                        var fileZip = new FileInfo(string.Format(dravivioApplicationBackendConfig.DataDir + "\\FW\\{0}", firmwareImage.Name));
                        var fsZip = new FileStream(fileZip.FullName, FileMode.Create);
                        var bw = new BinaryWriter(fsZip);
                        bw.Write(firmwareImage.Blocks[0].Data);
                        bw.Close();
                        fsZip.Close();

                        // Unpacking
                        var extractDir = new DirectoryInfo(fileZip.Directory.FullName + "\\" + fileZip.Name.ToLower().Replace(".zip", ""));
                        // The extraction folder is named after the archive in lower case without
                        // .zip, e.g. Radio.ZIP gives radio. An existing folder is deleted first so
                        // that no files from an earlier update remain.
                        if (extractDir.Exists)
                        {
                            extractDir.Delete(true);
                        }
                        extractDir.Create();
                        ZipFile.ExtractToDirectory(fileZip.FullName, extractDir.FullName);

                        // Only the first .bin and the first .dat found are used. Both must be
                        // present, or the update fails with a format error.
                        var binFiles = extractDir.GetFiles("*.bin");
                        var datFiles = extractDir.GetFiles("*.dat");
                        if (binFiles.Length == 0 || datFiles.Length == 0)
                        {
                            ErrorDescription = "Bad FW file format";
                            log.ErrorFormat("Downloaded FW zip file {0} doesn't contains bin and dat files", fileZip.Name);
                            return false;
                        }

                        this.mDfuOperations.performDFUOnFile(File.ReadAllBytes(binFiles[0].FullName), this.mFirmwareType, File.ReadAllBytes(datFiles[0].FullName));
                    }
                    else
                    {
                        this.mDfuOperations.performDFUOnFile(firmwareImage, this.mFirmwareType);
                    }

                    // Blocks this worker thread, checking every 100 ms, until
                    // mDfuOperations_OnFinished or mDfuOperations_onError changes dfuStatus.
                    while (dfuStatus == 0)
                        Thread.Sleep(100);

                    return dfuStatus == 1;
                }
            });
        }

        private void mDfuOperations_OnFinished()
        {
            dfuStatus = 1;
        }

        /// <summary>
        /// The message is stored before failure is flagged, so ErrorDescription is already set when
        /// WriteFirmware returns false.
        /// </summary>
        private void mDfuOperations_onError(string value)
        {
            ErrorDescription = value;
            dfuStatus = -1;
        }

        /// <summary>
        /// Shared by both update paths to re-raise progress to OnWriteProgressChanged subscribers.
        /// </summary>
        private void deviceProgrammer_OnWriteProgressChanged(float value)
        {
            CallEvent(_OnWriteProgressChanged, value);
        }

        /// <summary>
        /// Stays null until the MCU path of WriteFirmware creates a programmer.
        /// </summary>
        public FirmwareProtocolBase Programmer
        {
            get
            {
                return deviceProgrammer;
            }
        }


        public byte[] BDA { get; set; }

        public string ProductName { get; protected set; }

        public BleDeviceBase BootDevice
        {
            get
            {
                return bleBootDevice;
            }
            set
            {
                bleBootDevice = value;

            }
        }

      
        public virtual void resetMcuDfu()
        {
        }

        public virtual bool sendMcuDfuCommand()
        {
            return sendDfuCommand(CommandEnum.Bootloader_Host);
        }

        public virtual bool sendRadioDfuCommand()
        {
            return sendDfuCommand(CommandEnum.Bootloader_RadioDFU);
        }

        /// <summary>
        /// Needs a BDA, which the constructor fetches only for a normal device, so it returns false
        /// for a device created in boot mode unless BDA was set from outside. It returns true once
        /// the packet is written, without waiting for a reply.
        /// </summary>
        protected virtual bool sendDfuCommand(CommandEnum command)
        {
            if (BDA == null || BDA.Length == 0) return false;

            ControlPointMessage controlPoint = TalroDorControlPoint.bootloaderCommand(BDA, command);
            WriteData(controlPoint.packet, false);

            return true;
        }

        /// <summary>
        /// Bootloader-characteristic payloads are kept for rxFirmware whichever device sent them.
        /// All data from the boot device is also passed to the programmer while one exists.
        /// </summary>
        public virtual void ReceiveData(BleDeviceBase device, Guid characteristic, byte[] data)
        {
            if (characteristic == BleApi.GUID_CHAR_TALRODOR_BOOTLOADER)
            {
                mReceiveBuffer = data;
            }

            if ((device == bleBootDevice) && (deviceProgrammer != null))
            {
                deviceProgrammer.ReceiveData(device, characteristic, data);
            }

        }


        protected void WriteData(byte[] data, bool withResponse = false)
        {
            WriteData(data, BleApi.GUID_CHAR_TALRODOR_CONTROLPOINT, withResponse);
        }

        /// <summary>
        /// Prefers the boot device and falls back to the normal one. With neither set, nothing is
        /// written.
        /// </summary>
        protected void WriteData(byte[] data, Guid charactrestic, bool withResponse = false)
        {
            if (bleBootDevice != null)
            {
                bleBootDevice.WriteCharacteristicData(charactrestic, data, withResponse, true);
                return;
            }

            if (bleDevice != null)
            {
                bleDevice.WriteCharacteristicData(charactrestic, data, withResponse, true);
            }

        }



        /// <summary>
        /// Factory hook: the base builds an MSP430 programmer on the boot device, and subclasses
        /// return their own protocol.
        /// </summary>
        protected virtual FirmwareProtocolBase createDeviceProgrammerWithFirmwareImage(IntelHexData firmwareImage)
        {
            return new alroVel.Device.BLE.BrinedexUpdateFW.Protocol.MSP430(bleBootDevice, firmwareImage);
        }


        public bool BootMode
        {
            get
            {
                // we are in boot mode when a boot device is known
                return (bleBootDevice != null);
            }
        }

        public string SerialNumber { get; private set; }

        /// <summary>
        /// A device exposing the bootloader or the Nordic DFU control point characteristic is taken
        /// as already in boot mode. Only a normal device is asked, synchronously, for its BDA and
        /// serial number, and a failed or null result leaves them unset.
        /// </summary>
        public BrinedexDevice(BleDeviceBase bleDevice)
        {
            this.ProductName = null;
            if (bleDevice.SupportCharacterictic(BleApi.GUID_CHAR_TALRODOR_BOOTLOADER) ||
               (bleDevice.SupportCharacterictic(BleApi.GUID_CHAR_NORDIC_DFU_ControlPoint)))
            {
                bleBootDevice = bleDevice;
            }
            else
            {
                this.bleDevice = bleDevice;
            }

            if (this.bleDevice != null)
            {
                var deviceCmd = new dravivioDeviceCommand<byte[]>(dravivioDeviceCommandType.GetBDA, null);
                dravivioDeviceCommandResult cmdRes = deviceCmd.StartOnDeviceSynchronously(bleDevice, TimeSpan.Zero);
                if (cmdRes != null && cmdRes.Success)
                {
                    this.BDA = (byte[])cmdRes.ReturnedValue;
                }

                var deviceSNCmd = new dravivioDeviceCommand<string>(dravivioDeviceCommandType.GetSerialNumber, null);
                cmdRes = deviceSNCmd.StartOnDeviceSynchronously(bleDevice, TimeSpan.Zero);
                if (cmdRes != null && cmdRes.Success)
                {
                    this.SerialNumber = (string)cmdRes.ReturnedValue;
                }
            }
        }




        /// <summary>
        /// Polls mReceiveBuffer every 10 ms until ReceiveData fills it or 2000 ms pass (4000 ms
        /// with useLongTimeout), and returns null on timeout. It does not clear the buffer, so a
        /// reply left from an earlier exchange is returned at once.
        /// </summary>
        protected byte[] rxFirmware(bool useLongTimeout)
        {
            bool timeoutExpired = false;
            int timeoutDiration;

            if (useLongTimeout)
            {
                timeoutDiration = 4000;
            }
            else
            {
                timeoutDiration = 2000;
            }

            timeoutExpired = false;

            DateTime timeoutStart = DateTime.Now;
            while (mReceiveBuffer == null && timeoutExpired == false)
            {
                if (DateTime.Now.Subtract(timeoutStart).TotalMilliseconds > timeoutDiration)
                {
                    timeoutExpired = true;
                }
                else
                {
                    Thread.Sleep(10);
                }
            }

            return mReceiveBuffer;
        }
        
    }
}
