/*
 * Controller for one BLE device that turns incoming characteristic values into recorded readings,
 * assembles multi-packet pedal data, and runs device commands over characteristic reads and
 * writes. Incoming data arrives through ReceiveData, which caches the latest value per
 * characteristic and feeds a per-characteristic page reader. Command methods issue a read or write
 * and then poll that same cache until the reply appears, so replies must be delivered on another
 * thread while a command waits. A per-characteristic lock list keeps two waits on one
 * characteristic from overlapping, and finished commands are reported back through the device.
 */
using alroVel.Device.Command;
using alroVel.Device.Controller.DeviceInformation;
using alroVel.Device.PedalData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace alroVel.Device.BLE
{
    public class BleDeviceController : alroVel.Device.PedalData.IPedalDataProvider
    {
        /// <summary>
        /// Set from sensor location characteristic values in SetupSensorLocation; when it is not
        /// Other it overrides the reader source chosen in ReceiveData.
        /// </summary>
        protected alroVel.Device.Controller.DeviceInformation.dravivioDevInfoSensorLocation.SensorLocationType sensorLocation;

        protected static log4net.ILog log = alroVel.dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
        /// <summary>
        /// Time of the last 13-byte info packet, passed with the buffered packets when the pedal
        /// data packet is built.
        /// </summary>
        private DateTime pedalDataReceivedTime;

        public event EventHandler<dravivioPedalDataPacket> PedalDataReceived {
            add {
                pedalDataReceived += value;
            }
            remove {
                pedalDataReceived -= value;
            }
        }


        public event TypedEventHandler<BleDeviceController, dravivioDeviceCommandType[]> SupportedCommandsChanged;


        /// <summary>
        /// Handlers are held in a weak event wrapper rather than a plain delegate, and are raised
        /// through its Call method in ReceivePedalDataPacket.
        /// </summary>
        protected alroVel.dravivioWeakEvent<EventHandler<dravivioPedalDataPacket>> pedalDataReceived;

        /// <summary>
        /// One page reader per characteristic, created lazily on first data and guarded by locking
        /// the dictionary itself.
        /// </summary>
        protected System.Collections.Generic.Dictionary<System.Guid, alroVel.Device.PageReader.dravivioDevicePageReader> readers = new System.Collections.Generic.Dictionary<System.Guid, alroVel.Device.PageReader.dravivioDevicePageReader>();
        /// <summary>
        /// Characteristics that currently have a WaitForCharacteristicData call in progress; a
        /// second call on the same characteristic fails at once with null.
        /// </summary>
        private System.Collections.Generic.List<System.Guid> charWriteLock = new System.Collections.Generic.List<System.Guid>();
        /// <summary>
        /// Latest value received per characteristic, written by ReceiveData and polled by
        /// WaitForCharacteristicData, always under a lock on this dictionary.
        /// </summary>
        private System.Collections.Generic.Dictionary<System.Guid, byte[]> lastReadedCharValues = new System.Collections.Generic.Dictionary<System.Guid, byte[]>();
        /// <summary>
        /// Collects one info packet and the coefficient packets that follow it until enough bytes
        /// arrive to build a pedal data packet.
        /// </summary>
        System.Collections.Generic.List<byte[]> pedalDataBuffer = new List<byte[]>();
   
        public BleDeviceController(BleDeviceBase device)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
            // Pairs the device with this controller; the device setter checks that this
            // controller's Device is the device itself, so Device must be set first.
            Device.Controller = this;
        }
        /// <summary>
        /// Assigned device
        /// </summary>
        public BleDeviceBase Device { get; private set; }
        /// <summary>
        /// Device environment
        /// </summary>
        public dravivioIDeviceEnvironment Settings
        {
            get
            {
                return Device.Settings;
            }
        }
        /// <summary>
        /// Called from the device's Disconnect; empty here so subclasses can release their own
        /// state.
        /// </summary>
        public virtual void DeviceDisconnected() { }
        /// <summary>
        /// Returns list of supported commands for device
        /// </summary>
        /// <returns></returns>
        public virtual dravivioDeviceCommandType[] GetSupportedCommands()
        {
            // Base command set; subclasses can extend it, and OnSupportedCommandsChanged publishes
            // whatever this returns.
            return new dravivioDeviceCommandType[]
            {
                dravivioDeviceCommandType.GetBatteryStatus,
                dravivioDeviceCommandType.GetManufacturerName,
                dravivioDeviceCommandType.GetModelNumber,
                dravivioDeviceCommandType.GetSerialNumber,
                dravivioDeviceCommandType.GetHardwareRevision,
                dravivioDeviceCommandType.GetSoftwareRevision,
                dravivioDeviceCommandType.GetFirmwareRevision,
                dravivioDeviceCommandType.GetPnP_ID,
                dravivioDeviceCommandType.GetBDA,
                dravivioDeviceCommandType.SetManualZeroSupport,
                dravivioDeviceCommandType.SetManualZero,
                dravivioDeviceCommandType.GetCrankLength,
                dravivioDeviceCommandType.SetCrankLength,
                dravivioDeviceCommandType.GetSensorLocation
            };
        }

        public virtual void ReceiveData(Guid characteristic, byte[] data)
        {
            // Any previous value is replaced so a waiting command sees the newest reply. Caching
            // happens before the reader lookup because characteristics without a reader return
            // early below and must still reach the cache.
            lock (lastReadedCharValues)
            {
                if (lastReadedCharValues.ContainsKey(characteristic))
                {
                    lastReadedCharValues.Remove(characteristic);
                }

                lastReadedCharValues.Add(characteristic, data);

                // A sensor location value updates sensorLocation, which changes the source used
                // for data received afterwards on other characteristics.
                if (characteristic == BleApi.GUID_CHAR_SENSOR_LOCATION)
                {
                    SetupSensorLocation(data);
                }

            }

            alroVel.Device.PageReader.dravivioDevicePageReader reader = null;
            ReaderSource source = ReaderSource.OtherSource;
            lock (readers)
            {
                // Readers exist only for the heart rate, combo, power and temperature
                // characteristics; any other characteristic is cached above but not recorded. A
                // temperature reader keeps OtherSource unless the location override below applies.
                if (!readers.ContainsKey(characteristic))
                {
                    if (characteristic == BleApi.GUID_CHAR_HRM)
                    {
                        reader = new alroVel.Device.PageReader.BLE.dravivioDeviceBleHeartRateReader();
                        source = ReaderSource.HeartRateSensor;
                    }
                    if(characteristic== BleApi.GUID_CHAR_COMBO)
                    {
                        reader = new alroVel.Device.PageReader.BLE.dravivioDeviceBleComboReader();
                        source = ReaderSource.ComboSensor;
                    }
                    if (characteristic == BleApi.GUID_CHAR_POWER)
                    {
                        reader = new alroVel.Device.PageReader.BLE.dravivioDeviceBLEPowerReader();
                        source = ReaderSource.PowerMeter_general;
                    }
                    if(characteristic==BleApi.GUID_CHAR_TEMPERATURE)
                    {
                        reader = new alroVel.Device.PageReader.BLE.dravivioDeviceBLETemperatureReader();
                    }

                    if (reader == null) return;

                    // Environment settings are applied once, when the reader is created.
                    reader.ApplyEnnvironmentSettings(Settings);

                    readers.Add(characteristic, reader);
                }
                else
                    reader = readers[characteristic];
            }

            //Setup source specific
            if (sensorLocation != dravivioDevInfoSensorLocation.SensorLocationType.Other)
            {
                // A known location replaces the source whichever reader was chosen, heart rate
                // included; Chest maps to PowerMeter_PowerCal. Locations not listed here keep the
                // source picked above.
                switch (sensorLocation)
                {
                    case dravivioDevInfoSensorLocation.SensorLocationType.LeftPedal:
                    case dravivioDevInfoSensorLocation.SensorLocationType.RightPedal:
                        source = ReaderSource.PowerMeter_Pedal;
                        break;
                    case dravivioDevInfoSensorLocation.SensorLocationType.RearWheel:
                    case dravivioDevInfoSensorLocation.SensorLocationType.RearHub:
                        source = ReaderSource.PowerMeter_RearHub;
                        break;
                    case dravivioDevInfoSensorLocation.SensorLocationType.LeftCrank:
                    case dravivioDevInfoSensorLocation.SensorLocationType.RightCrank:
                    case dravivioDevInfoSensorLocation.SensorLocationType.ChainRing:
                        source = ReaderSource.PowerMeter_Crank;
                        break;
                    case dravivioDevInfoSensorLocation.SensorLocationType.Chest:
                        source = ReaderSource.PowerMeter_PowerCal;
                        break;
                }
            }

            // Null results from the reader are dropped in RecordData.
            RecordData(reader.ReceiveData(data), source);
        }
        public void ReceivePedalDataPacket(byte[] data)
        {
            if (pedalDataBuffer == null)
                pedalDataBuffer = new List<byte[]>();

            // Packets are told apart only by length: 13 bytes starts a new set, 20 bytes adds to
            // it, and any other length is logged at debug level and ignored.
            int length = data.Length;
            //Info packet received
            if (length == 13)
            {
                pedalDataReceivedTime = DateTime.Now;
                // A new info packet discards any partial set, so an interrupted sequence is not
                // mixed into the next one.
                pedalDataBuffer.Clear();
                pedalDataBuffer.Add(data);
            }
            //Coefficients packet recevied
            else if (length == 20)
            {
                // A coefficients packet without a preceding info packet is still buffered; only a
                // debug message marks it.
                if (pedalDataBuffer.Count == 0)
                {
                    if (log.IsDebugEnabled)
                        log.Debug("ReceivePedalData no info packet prior coefficients packet");
                }

                pedalDataBuffer.Add(data);

                // One 13-byte info packet and three 20-byte packets give 13 + 60 = 73 bytes, the
                // first total that reaches the threshold. Without the info packet, four
                // coefficient packets (80 bytes) also pass.
                if (pedalDataBuffer.Sum(x => x.Length) >= 73)
                {
                    try
                    {
                        dravivioPedalDataPacket packet = new dravivioPedalDataPacket(new dravivioBlePedalDataPacket(pedalDataBuffer, pedalDataReceivedTime));

                        // Handlers receive the device and the parsed packet as arguments.
                        pedalDataReceived?.Call(new object[] {Device, packet });
                    }
                    catch (dravivioPedalDataParseException ex)
                    {
                        log.Warn($"ReceivePedalData wrong data packet: {ex.Message}");
                    }
                    catch (Exception ex)
                    {
                        log.Error("ReceivePedalData packet parse failed", ex);
                    }
                    finally
                    {
                        // The buffer is replaced after every build attempt, successful or not, so
                        // a bad set cannot block the next one.
                        pedalDataBuffer = new List<byte[]>();
                    }
                }
            }
            else
            {
                if (log.IsDebugEnabled)
                    log.Debug($"ReceivePedalData unknown packet length {length}");
            }
            
        }
        /// <summary>
        /// Run command
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        public virtual bool StartCommand(alroVel.Device.Command.dravivioDeviceCommand cmd)
        {
            // Command types not listed here report no result and still return true. Most cases
            // finish the command before returning; the crank length and manual zero cases start
            // async work and return true before their result is reported. Only GetBDA returns its
            // own success flag.
            switch (cmd.CommandType)
            {
                case dravivioDeviceCommandType.SetManualZeroSupport:
                    // Manual zero support is answered only from whether the power control point
                    // characteristic exists, without talking to the device.
                    FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<bool>(true, Device.SupportCharacterictic(BleApi.GUID_CHAR_POWER_CONTROL_POINT)));
                    break;
                case dravivioDeviceCommandType.SetManualZero:
                    SetManualZero(cmd);
                    break;
                case dravivioDeviceCommandType.GetCrankLength:
                    RequestCrankLength(cmd);
                    break;
                case dravivioDeviceCommandType.SetCrankLength:
                    SetCrankLength(cmd);
                    break;
                case dravivioDeviceCommandType.GetFirmwareRevision:
                    ReadStringCharacetristicCommand(BleApi.GUID_CHAR_FIRMWARE_REVISION, cmd);
                    break;
                case dravivioDeviceCommandType.GetPnP_ID:
                    ReadRawCharacetristicCommand(BleApi.GUID_CHAR_PnP_ID, cmd);
                    break;
                case dravivioDeviceCommandType.GetSoftwareRevision:
                    ReadStringCharacetristicCommand(BleApi.GUID_CHAR_SOFTWARE_REVISION, cmd);
                    break;
                case dravivioDeviceCommandType.GetManufacturerName:
                    ReadStringCharacetristicCommand(BleApi.GUID_CHAR_MANUFACTURER_NAME, cmd);
                    break;
                case dravivioDeviceCommandType.GetHardwareRevision:
                    ReadStringCharacetristicCommand(BleApi.GUID_CHAR_HARDWARE_REVISION, cmd);
                    break;
                case dravivioDeviceCommandType.GetBatteryStatus:
                    ReadByteCharacetristicCommand(BleApi.GUID_CHAR_BATERRY_STATUS, cmd);
                    break;
                case dravivioDeviceCommandType.GetBDA:
                    return GetBDA(cmd);
                case dravivioDeviceCommandType.GetSerialNumber:
                    ReadStringCharacetristicCommand(BleApi.GUID_CHAR_SERIAL_NUMBER, cmd);
                    break;
                case dravivioDeviceCommandType.GetModelNumber:
                    ReadStringCharacetristicCommand(BleApi.GUID_CHAR_MODEL_NUMBER, cmd);
                    break;
                case dravivioDeviceCommandType.GetSensorLocation:
                    ReadByteCharacetristicCommand(BleApi.GUID_CHAR_SENSOR_LOCATION, cmd);
                    break;
            }

            return true;
        }

        public bool SupportPedalData
        {
            get
            {
                return Device.SupportCharacterictic(BleApi.GUID_CHAR_AdvancePedalData);
            }
        }
        protected void FinishCommandWithFailResult(dravivioDeviceCommand cmd, String errMessage)
        {
            // Failures go through the device like any other result, so listeners see them the same
            // way.
            this.Device.FinishCommandWithResult(cmd, new dravivioDeviceCommandFailResult(errMessage));
        }
        /// <summary>
        /// Informs device and all current session about finished command
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="result"></param>
        protected void FinishCommandWithResult(dravivioDeviceCommand cmd, dravivioDeviceCommandResult result)
        {
            Device.FinishCommandWithResult(cmd, result);
        }
        protected bool GetBDA(dravivioDeviceCommand cmd)
        {
            if (!Device.SupportCharacterictic(BleApi.GUID_CHAR_TALRODOR_CONTROLPOINT))
            {
                FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<byte[]>(false, null));
                return false;
            }

            // The request packet is written to the control point and the reply read back within 5
            // seconds; the cached reply is cleared first so an old response is not returned.
            var command = alroVel.Device.BLE.BrinedexUpdateFW.Service.TalroDorControlPoint.controlPointCommand(
                alroVel.Device.BLE.BrinedexUpdateFW.Service.CommandEnum.GetBDA, null);

            var response = WaitForCharacteristicData(BleApi.GUID_CHAR_TALRODOR_CONTROLPOINT, true, command.packet, 5);

            if (response == null || response.Length < 10)
            {
                FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<byte[]>(false, null));
                return false;
            }

            // Bytes 2 and 3 form a little-endian 16-bit value that must equal 249; for example
            // 0xF9, 0x00 gives 0 * 256 + 249.
            if ((response[3] * 256 + response[2]) != 249)
            {
                FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<byte[]>(false, null));
                return false;
            }

            // The six bytes after that header, indexes 4 to 9 (hence the minimum length of 10),
            // are returned in reverse order.
            FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<byte[]>(true, response.Skip(4).Take(6).Reverse().ToArray()));

            return true;
        }
        protected virtual void OnSupportedCommandsChanged()
        {
            // Subscribers get the full current command list; BleDeviceBase subscribes with a
            // handler that recomputes its supported commands.
            SupportedCommandsChanged?.Invoke(this, GetSupportedCommands());
        }
        protected void ReadByteCharacetristicCommand(System.Guid characteristics, dravivioDeviceCommand cmd)
        {
            // Without clearLastData a cached value is returned at once, so a repeated read can be
            // answered from the last received value with no new device read.
            byte[] result = WaitForCharacteristicData(characteristics);
            if (result == null || result.Length == 0)
            {
                // Failure is reported with 0xff as the byte value; a successful reply contributes
                // only its first byte.
                FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<byte>(false, 0xff));
                return;
            }

            FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<byte>(true, result[0]));
        }
        protected void ReadRawCharacetristicCommand(System.Guid characteristics, dravivioDeviceCommand cmd)
        {
            byte[] result = WaitForCharacteristicData(characteristics);
            // An empty array counts as success here, unlike in the byte read.
            if (result == null)
            {
                FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<byte[]>(false, null));
                return;
            }

            FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<byte[]>(true, result));
        }
        protected void ReadStringCharacetristicCommand(System.Guid characteristics, dravivioDeviceCommand cmd)
        {
            byte[] result = WaitForCharacteristicData(characteristics);
            if (result == null)
            {
                FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<String>(false, null));
                return;
            }

            // The bytes are decoded as UTF-8 exactly as received, including any trailing bytes the
            // device sends.
            FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<String>(true, System.Text.Encoding.UTF8.GetString(result)));
        }

        protected virtual void RecordData(dravivioAttributeValue[] values, ReaderSource source)
        {
            if (values == null) return;

            Device.RecordValues(values, source);
        }
        /// <summary>
        /// Synchronously reads char data from the characteristic return value
        /// </summary>
        /// <param name="characteristics"></param>
        /// <param name="clearLastData">Indicates that value of the same char declared prior will be cleared becuase assumed is no longer up to date</param>
        /// <param name="dataSend">Meens that function interact with characteristic by write before read response</param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        protected byte[] WaitForCharacteristicData(Guid characteristics, bool clearLastData=false, byte[] dataSend=null, double timeout=5)
        {
            // Only one wait per characteristic runs at a time; a concurrent caller gets null
            // immediately instead of waiting, and every caller treats null as failure.
            if (!LockCharacteristicWriting(characteristics))
            {
                return null;
            }

            try
            {
                //Take last Value stored
                lock (lastReadedCharValues)
                {
                    //If value stored just return
                    if (lastReadedCharValues.ContainsKey(characteristics))
                    {
                        // clearLastData forces a fresh reply after a write, as the command methods
                        // need; otherwise a cached value short-circuits the device call.
                        if (clearLastData)
                            lastReadedCharValues.Remove(characteristics);
                        else
                            return lastReadedCharValues[characteristics];
                    }
                }

                // With no payload a read is requested, otherwise the payload is written; either
                // way the answer is expected to come back through ReceiveData into the cache.
                if(dataSend==null)
                    Device.ReadCharacteristicData(characteristics);
                else
                    Device.WriteCharacteristicData(characteristics, dataSend);


                DateTime start = DateTime.Now;
                bool written;
                lock (lastReadedCharValues)
                {
                    written = lastReadedCharValues.ContainsKey(characteristics);
                }

                // Blocks the calling thread, polling every 50 ms until the value appears or the
                // elapsed time exceeds timeout seconds; with the default of 5 that is about 100
                // polls. A timeout of zero or less skips polling and relies on the single check
                // above.
                while (!written && timeout > 0)
                {
                    System.Threading.Thread.Sleep(50);
                    lock (lastReadedCharValues)
                    {
                        written = lastReadedCharValues.ContainsKey(characteristics);
                    }

                    TimeSpan span = DateTime.Now.Subtract(start);

                    if(span.TotalSeconds>timeout)
                    {
                        break;
                    }
                }

                if(written)
                {
                    lock (lastReadedCharValues)
                    {
                        return lastReadedCharValues[characteristics];
                    }
                }
            }
            finally
            {
                // Runs on every exit, including the early return of a cached value, so the
                // characteristic is released for the next caller.
                UnlockCharacteristicWriting(characteristics);
            }

            return null;
        }

        /// <summary>
        /// The check and the add happen under one lock so two threads cannot both claim the same
        /// characteristic.
        /// </summary>
        private bool LockCharacteristicWriting(Guid characteristics)
        {
            lock (charWriteLock)
            {
                if (charWriteLock.Contains(characteristics))
                {
                    return false;
                }
                else
                {
                    charWriteLock.Add(characteristics);
                }
            }

            return true;
        }

        /// <summary>
        /// Runs as async void: StartCommand returns before this finishes, and the outcome is
        /// reported only through the finish methods.
        /// </summary>
        private async void RequestCrankLength(dravivioDeviceCommand cmd)
        {
            //Check if we have control point
            if (!Device.SupportCharacterictic(BleApi.GUID_CHAR_POWER_CONTROL_POINT))
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthNotSupported);
                return;
            }

            // Up to three attempts of 2 seconds each with 2-second pauses between them, so a
            // silent device is given up on after roughly 10 seconds; the blocking waits run on a
            // worker thread.
            byte [] ret = null;
            //Only first controls 3 times
            await Task.Run(() =>
            {
                ret = WaitForCharacteristicData(BleApi.GUID_CHAR_POWER_CONTROL_POINT, true, new byte[] { 0x05 }, 2);

                if (ret == null)
                {
                    System.Threading.Thread.Sleep(2000);
                    ret = WaitForCharacteristicData(BleApi.GUID_CHAR_POWER_CONTROL_POINT, true, new byte[] { 0x05 }, 2);
                }

                if (ret == null)
                {
                    System.Threading.Thread.Sleep(2000);
                    ret = WaitForCharacteristicData(BleApi.GUID_CHAR_POWER_CONTROL_POINT, true, new byte[] { 0x05 }, 2);
                }
            });

            if (ret == null || ret.Length < 3)
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthFail);
                return;
            }

            // The reply must start with 0x20 followed by the request op code 0x05. Byte 2 is then
            // the status: 0x02 maps to not supported, and anything other than 0x01 to failure.
            if (ret[0] != 0x20 || ret[1] != 0x05)
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthFail);
                return;
            }

            if(ret[2]==0x02)
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthNotSupported);
                return;
            }
            else if(ret[2] != 0x01)
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthFail);
                return;
            }

            if (ret.Length < 5)
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthFail);
                return;
            }

            // The length comes from bytes 3 and 4, little-endian, then halved: bytes 0x5A, 0x01
            // give 1 * 256 + 90 = 346, reported as 173.0.
            FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<float>(true, (float)(ret[4] * 256 + ret[3]) / 2));
        }
        private async void SetCrankLength(dravivioDeviceCommand cmd)
        {
            //Check if we have control point
            if (!Device.SupportCharacterictic(BleApi.GUID_CHAR_POWER_CONTROL_POINT))
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthNotSupported);
                return;
            }

            byte[] ret = null;
            await Task.Run(() =>
            {
                // The parameter must be a boxed float, or the unboxing cast throws. It is doubled
                // and truncated: 172.5 becomes 345, sent as low byte 0x59 and high byte 0x01.
                // Doubled values above 65535 lose their higher bits.
                int length = (int)(((float)cmd.Parameter)*2);

                ret = WaitForCharacteristicData(BleApi.GUID_CHAR_POWER_CONTROL_POINT, true, new byte[] { 0x04, (byte)(length & 0xff), (byte)((length&0xff00)>>8) });
            });

            // The reply must be exactly three bytes: 0x20, the op code 0x04, and a status checked
            // as in RequestCrankLength.
            if (ret == null || ret.Length != 3)
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthFail);
                return;
            }

            if (ret[0] != 0x20 || ret[1] != 0x04)
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthFail);
                return;
            }

            if (ret[2] == 0x02)
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthNotSupported);
                return;
            }
            else if (ret[2] != 0x01)
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.CrankLengthFail);
                return;
            }

            FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
        }
        private async void SetManualZero(dravivioDeviceCommand cmd)
        {
            //Check if we have control point
            if (!Device.SupportCharacterictic(BleApi.GUID_CHAR_POWER_CONTROL_POINT))
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.AutoZeroNotSupported);
                return;
            }

            byte[] ret = null;
            await Task.Run(() =>
            {
                // A single attempt with a 5-second wait, unlike the three tries used when reading
                // the crank length.
                ret = WaitForCharacteristicData(BleApi.GUID_CHAR_POWER_CONTROL_POINT, true, new byte[] { 0x0c }, 5);
            });

            if (ret == null || ret.Length == 0)
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.AutoZeroFail);
                return;
            }

            // Success needs the reply 0x20, 0x0c, 0x01; any bytes after those three are ignored.
            if (ret.Length < 3 || ret[0] != 0x20 || ret[1] != 0x0c || ret[2] != 0x01)
            {
                FinishCommandWithFailResult(cmd, alroVel.Properties.Resources.AutoZeroFail);
                return;
            }

            FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));

        }
        private void SetupSensorLocation(byte[] data)
        {
            // Only a single-byte value is used. 0xff leaves the previous location unchanged, and
            // any other byte is cast straight to the enum, including values it does not name.
            if (data == null || data.Length != 1) return;

            if (data[0] != 0xff)
            {
                sensorLocation = (dravivioDevInfoSensorLocation.SensorLocationType)data[0];
            }
        }
        private void UnlockCharacteristicWriting(Guid characteristics)
        {
            lock (charWriteLock)
            {
                // Removing a characteristic that is not in the list has no effect.
                charWriteLock.Remove(characteristics);
            }
        }
    }
}
