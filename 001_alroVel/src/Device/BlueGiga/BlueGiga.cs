/*
 * Talks to a BlueGiga BLE dongle over a serial port, using BGLib both to build command packets and
 * to parse incoming bytes. CheckHW, run by a timer or through CheckHwOneTime, finds and opens the
 * port, sends a fixed setup sequence and raises AccessibleChanged; once the port is open, CheckHW
 * instead stops scans that run too long. Received bytes go one at a time into bglib.Parse, and
 * BGLib's response and event callbacks, wired in the constructor, come back to the handlers here.
 * Scan responses are merged per device until a name and a service list are known, and the device
 * is then reported through DeviceDiscovered. Connection, ATT client and security events are passed
 * on to registered devices that match by connection handle or by address.
 */
using System;
using System.Collections.Generic;
using alroVel.Device;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using alroVel.ComponentModel;
using System.IO.Ports;
using log4net;
using alroVel.Threading;

namespace alroVel.Device.BlueGiga
{
    /// <summary>
    /// Used as a process-wide instance through Instance. BeginScan, StopScan and CheckHW's port
    /// creation all lock on this object, and every traversal of the registered device list locks on
    /// the list itself.
    /// </summary>
    public class dravivioBlueGigaHWController : dravivioEventRaiser, IDisposable
    {
        /// <summary>
        /// Scan length limit in seconds, measured from tmScanStart. It is checked only when CheckHW
        /// runs, so a scan can last until the first check after the limit passes.
        /// </summary>
        public const int SCAN_TIMEOUT_IN_SEC = 30;

        /// <summary>
        /// Created on the first read of Instance. HasInstance reports whether that has happened
        /// without creating it.
        /// </summary>
        static dravivioBlueGigaHWController instance = null;
        /// <summary>
        /// Null means no dongle is open. CreatePort sets it, resets it to null when setup throws,
        /// and FreePort clears it. Callers test it to decide whether the hardware is usable.
        /// </summary>
        SerialPort serialAPI = null;
        /// <summary>
        /// Set when the system get-info response arrives after CreatePort. It is reset before that
        /// command is sent, so GetSystemInfo shows an empty firmware part until the response comes
        /// in.
        /// </summary>
        string bglibFWInfo;

        private OneTickTimer _checkHwTimer;

        /// <summary>
        /// Subscribers are stored through the custom add/remove accessors below and are fired with
        /// CallEvent.
        /// </summary>
        private dravivioWeakEvent<GenericValueAction<bool>> _accessibleChanged;
        private dravivioWeakEvent<System.Action> _scanFinished;
        private dravivioWeakEvent<GenericValueAction<dravivioDeviceInfoBlueGiga>> _deviceDiscovered;

        public event GenericValueAction<bool> AccessibleChanged
        {
            add { _accessibleChanged += value; }
            remove { _accessibleChanged -= value; }
        }

        public event System.Action ScanFinished
        {
            add { _scanFinished += value; }
            remove { _scanFinished -= value; }
        }


        public event GenericValueAction<dravivioDeviceInfoBlueGiga> DeviceDiscovered
        {
            add { _deviceDiscovered += value; }
            remove { _deviceDiscovered -= value; }
        }

        /// <summary>
        /// BGLib instance whose events are hooked in the constructor. SendCommand writes its
        /// packets to the port, and serialAPI_DataReceived feeds it the incoming bytes.
        /// </summary>
        BGLib bglib = new BGLib();
        /// <summary>
        /// Only devices in this list receive the routed connection, ATT and security events.
        /// </summary>
        List<dravivioDeviceBlueGiga> registred_devices = new List<dravivioDeviceBlueGiga>();

        /// <summary>
        /// Set while FreePort runs, so a nested call during the device disconnects returns at once
        /// instead of closing the port twice.
        /// </summary>
        private bool closingPort;

        DateTime tmScanStart = DateTime.MinValue;

        /// <summary>
        /// Devices already reported through DeviceDiscovered. Later responses from them are ignored
        /// until BeginScan clears the list.
        /// </summary>
        List<dravivioDeviceInfoBlueGiga> scanResult = new List<dravivioDeviceInfoBlueGiga>();
        /// <summary>
        /// Devices seen during the current scan that still lack a name or a service list.
        /// </summary>
        List<dravivioDeviceInfoBlueGiga> scanTempResult = new List<dravivioDeviceInfoBlueGiga>();
        /// <summary>
        /// Hooks every handler before any port exists, so the responses to the commands CreatePort
        /// sends at setup are caught.
        /// </summary>
        public dravivioBlueGigaHWController()
        {
            bglib.BLEResponseGAPDiscover += new BLE.Responses.GAP.DiscoverEventHandler(Bglib_BLEResponseGAPDiscover);
            bglib.BLEResponseGAPEndProcedure += new BLE.Responses.GAP.EndProcedureEventHandler(Bglib_BLEResponseGAPEndProcedure);
            bglib.BLEEventGAPScanResponse += GAPScanResponseEvent;
            bglib.BLEResponseSystemGetInfo += new BLE.Responses.System.GetInfoEventHandler(Bglib_BLEResponseSystemGetInfo);
            bglib.BLEEventConnectionStatus += ConnectionStatusEvent;
            bglib.BLEEventATTClientGroupFound += ATTClientGroupFoundEvent;
            bglib.BLEEventATTClientFindInformationFound += ATTClientFindInformationFoundEvent;
            bglib.BLEEventATTClientProcedureCompleted += ATTClientProcedureCompletedEvent;
            bglib.BLEEventATTClientAttributeValue += ATTClientAttributeValueEvent;
            bglib.BLEResponseSystemGetConnections += new BLE.Responses.System.GetConnectionsEventHandler(bglib_BLEResponseSystemGetConnections);
            bglib.BLEEventConnectionDisconnected += new BLE.Events.Connection.DisconnectedEventHandler(bglib_BLEEventConnectionDisconnected);

            bglib.BLEEventSMPasskeyRequest += new BLE.Events.SM.PasskeyRequestEventHandler(bglib_BLEEventSMPasskeyRequest);
            bglib.BLEEventSMBondingFail += Bglib_BLEEventSMBondingFail;

            // CheckHW runs only when this timer fires or when CheckHwOneTime is called.
            // CheckHwEnable starts and stops it.
            _checkHwTimer = new OneTickTimer(CheckHW, 2000);
        }

        public bool ScanInProgress => scanInProgress;

        /// <summary>
        /// A device that is already registered is ignored, so each device is called at most once
        /// per routed event.
        /// </summary>
        public void RegisterDevice(dravivioDeviceBlueGiga dev)
        {
            lock (registred_devices)
            {
                if (registred_devices.Contains(dev)) return;

                registred_devices.Add(dev);
            }
        }

        public void UnregisterDevice(dravivioDeviceBlueGiga dev)
        {
            lock (registred_devices)
            {
                if (!registred_devices.Contains(dev)) return;

                registred_devices.Remove(dev);
            }
        }

        public BGLib BGLib => bglib;

        /// <summary>
        /// Picks the port, opens it and configures the dongle. On any failure it returns with
        /// serialAPI still null, so the next CheckHW tries again. The exception is a WMI search
        /// failure, which also turns off the periodic check.
        /// </summary>
        void CreatePort()
        {
            string portID = dravivioApplicationBackendConfig.BlueGigaPortName;
            
            try
            {
                // The using block is the body of this if. A configured name, even an empty one,
                // skips the WMI search, and an empty name then ends the method at the
                // IsNullOrEmpty test.
                if (portID == null)
                using (var searcher = new ManagementObjectDisposer())
                {
                    foreach (ManagementBaseObject mo in searcher.Search("SELECT * FROM Win32_SerialPort"))
                    {
                        try
                        {
                            // A null Caption throws inside this inner try and is swallowed, so
                            // that entry is skipped. The first port whose caption contains
                            // "bluegiga" in any letter case wins, and its DeviceID is lowercased.
                            if (mo["Caption"].ToString().ToLower().Contains("bluegiga"))
                            {
                                portID = mo["DeviceID"].ToString().ToLower();
                                break;
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception wmiEx)
            {
                log.Error("BlueGiga WMI Win32_SerialPort search fails", wmiEx);
                // Stops the periodic check, so after a WMI failure the port is looked for again
                // only through CheckHwOneTime.
                CheckHwEnable(false);
                dravivioApplicationBackend.PublishMessageLastInstance(
                    alroVel.Message.alroVelMessage.CreateWithLink(
                        alroVel.Message.alroVelMessageLevel.Error, 
                        Properties.Resources.DeviceBlueGigaWMIScanFail,
                        "https://support.example/desktop-wmibroken"));
            }

            if (string.IsNullOrEmpty(portID))
            {
                return;
            }

            try
            {
                serialAPI = new SerialPort(portID);
                serialAPI.Handshake = Handshake.RequestToSend;
                serialAPI.BaudRate = 115200;
                serialAPI.DataBits = 8;
                serialAPI.StopBits = StopBits.One;
                serialAPI.Parity = Parity.None;
                // The handlers are attached before Open so that data arriving right after opening
                // is not missed.
                serialAPI.DataReceived += serialAPI_DataReceived;
                serialAPI.ErrorReceived += serialAPI_ErrorReceived;
                serialAPI.Open();

                // The port uses RTS/CTS handshaking at 115200 baud, 8 data bits, one stop bit and
                // no parity.
                bglibFWInfo = null;
                SendCommand(bglib.BLECommandSystemGetInfo());
                // The response reaches bglib_BLEResponseSystemGetConnections, which sends a
                // disconnect for every connection slot, so the dongle starts without open links.
                SendCommand(bglib.BLECommandSystemGetConnections());
                SendCommand(bglib.BLECommandGAPEndProcedure());
                // Each wait polls bglib.IsBusy for up to 2000 ms. A timeout is only logged, and
                // the setup goes on with the next command.
                BgLibWaitIsBusy();
                SendCommand(bglib.BLECommandGAPSetMode(0, 0)); // non discoverable, non connectable
                SendCommand(bglib.BLECommandGAPSetScanParameters(200, 200, 1)); // 125ms, 125ms, active scanning
                BgLibWaitIsBusy();

                SendCommand(bglib.BLECommandSMSetBondableMode(1));
                BgLibWaitIsBusy();
                SendCommand(bglib.BLECommandSMSetParameters(1, 6, 4));
                BgLibWaitIsBusy();
            }
            catch (Exception ex)
            {
                LogSerialPortOperationException(ex);
                serialAPI = null;
            }
        }

        /// <summary>
        /// Without an open port, or when no scan is running, returns false and raises nothing.
        /// Otherwise it clears the flag under the same lock as BeginScan, stops discovery, ends the
        /// GAP procedure and raises ScanFinished, which is raised nowhere else.
        /// </summary>
        public bool StopScan()
        {
            if (serialAPI == null) return false;
            if (!scanInProgress) return false;

            lock (this)
            {
                scanInProgress = false;
                byte[] cmd = bglib.BLECommandGAPDiscover(0x00);
                SendCommand(cmd);
                cmd = bglib.BLECommandGAPEndProcedure();
                SendCommand(cmd);

                CallEvent(_scanFinished);
                
                return true;
            }
        }

        /// <summary>
        /// Null or empty packets and a missing port are ignored without notice. Write errors are
        /// logged and not rethrown, so callers cannot tell whether the packet was sent.
        /// </summary>
        public void SendCommand(byte[] cmd)
        {
            if (serialAPI == null || cmd == null || cmd.Length == 0) return;

            try
            {
                if (log.IsDebugEnabled)
                    log.Debug($"=> TX ({cmd.Length}) [ {BitConverter.ToString(cmd)}]");
                bglib.SendCommand(serialAPI, cmd);
            }
            catch (Exception ex)
            {
                LogSerialPortOperationException(ex);
            }
        }

        /// <summary>
        /// Returns false when no port is open or a scan is already running. Both result lists are
        /// cleared, so devices from earlier scans are found and reported again. Any running GAP
        /// procedure is ended before discovery starts.
        /// </summary>
        public bool BeginScan()
        {
            lock (this)
            {
                if (serialAPI == null) return false;
                if (scanInProgress)  return false;

                tmScanStart = DateTime.Now;

                scanTempResult.Clear();
                scanResult.Clear();

                scanInProgress = true;

                byte[] cmd = bglib.BLECommandGAPEndProcedure();
                SendCommand(cmd);
                cmd = bglib.BLECommandGAPDiscover(1);
                SendCommand(cmd);
            }
            return true;
        }

        /// <summary>
        /// True from a successful CreatePort until FreePort, or until CreatePort fails after it
        /// assigned the port.
        /// </summary>
        public bool IsAccessible
        {
            get
            {
                return serialAPI != null;
            }
        }

        void serialAPI_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            log.Warn($"Serial port error: {e.EventType}");
        }

        /// <summary>
        /// Reads every byte now available. A BGLib packet may be split across several of these
        /// calls, so bytes are fed one at a time to the parser, whose callbacks drive the handlers
        /// in this class.
        /// </summary>
        private void serialAPI_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            SerialPort serial = ((SerialPort)sender);
            byte[] dataIn;
            try
            {
                // A port closed by FreePort can still deliver a late event, and it is ignored
                // here.
                if (!serial.IsOpen) return;

                dataIn = new byte[serial.BytesToRead];
                serial.Read(dataIn, 0, dataIn.Length);
            }
            catch (Exception ex)
            {
                LogSerialPortOperationException(ex);
                return;
            }

            if (log.IsDebugEnabled)
                log.Debug($"<= RX ({dataIn.Length}) [ {BitConverter.ToString(dataIn)}]");

            try
            {
                for (int i = 0; i < dataIn.Length; i++)
                    bglib.Parse(dataIn[i]);
            }
            catch (Exception ex)
            {
                // A parse exception drops the rest of this chunk. It is only logged, and the next
                // chunk is parsed normally.
                log.Error($"Problem during parsing of received bluegiga data", ex);
            }

        }

        /// <summary>
        /// Runs the same check as a timer tick, synchronously on the caller's thread.
        /// </summary>
        public void CheckHwOneTime()
        {
            CheckHW(null);
        }

        /// <summary>
        /// A quick unlocked test is followed by a second test under the timer's lock. Two racing
        /// callers therefore cannot both start or both stop the timer.
        /// </summary>
        public void CheckHwEnable(bool enable)
        {
            if (_checkHwTimer.Started == enable)
                return;
            lock (_checkHwTimer)
            {
                if (_checkHwTimer.Started == enable)
                    return;
                if (enable)
                    _checkHwTimer.Start();
                else
                    _checkHwTimer.Stop();
            }
        }

        /// <summary>
        /// Works in one of two modes. Without a port, it tries CreatePort under lock(this), and on
        /// success logs the port, raises AccessibleChanged(true) and publishes the inserted
        /// message. That call then returns without the scan check. With a port open, it only
        /// enforces the scan timeout.
        /// </summary>
        private void CheckHW(object state)
        {
            if (serialAPI == null)
            {
                lock (this)
                CreatePort();
                if (serialAPI != null)
                {
                    log.Info($"BlueGiga HW detected and configured at: {serialAPI?.PortName}");
                    CallEvent(_accessibleChanged, true);
                    dravivioApplicationBackend.PublishMessageLastInstance(new dravivioDeviceBlueGigaInsertedMessage());
                }

                return;
            }

            if (scanInProgress)
            {
                double scanTime = DateTime.Now.Subtract(tmScanStart).TotalSeconds;
                // Example: a scan started 31 s ago gives 31 > 30 and is stopped. A negative
                // elapsed time, from a system clock moved backwards, also stops it.
                if (scanTime < 0 || scanTime > SCAN_TIMEOUT_IN_SEC)
                {
                    StopScan();
                }
            }
        }

        private void bglib_BLEEventConnectionDisconnected(object sender, BLE.Events.Connection.DisconnectedEventArgs e)
        {
            InvokeByDeviceConnection(e.connection, d => d.BLEEventConnectionDisconnected(sender, e));
        }

        /// <summary>
        /// Sends a disconnect for each handle from 0 to maxconn - 1, whether that slot is in use or
        /// not. For maxconn = 3, handles 0, 1 and 2 are disconnected.
        /// </summary>
        private void bglib_BLEResponseSystemGetConnections(object sender, BLE.Responses.System.GetConnectionsEventArgs e)
        {
            for (byte i = 0; i < e.maxconn; i++)
            {
                byte[] cmd = bglib.BLECommandConnectionDisconnect(i);
                SendCommand(cmd);
            }
        }

        /// <summary>
        /// Matched by Bluetooth address rather than by connection handle. This requires every
        /// registered device's DeviceID to be a dravivioDeviceBlueGigaID, because of the cast.
        /// </summary>
        private void ConnectionStatusEvent(object sender, BLE.Events.Connection.StatusEventArgs e)
        {
            lock (registred_devices)
            {
                foreach (var dev in registred_devices.Where(d => alroVel.Device.BLE.BleHelper.BluetoothAddressesEqual(((dravivioDeviceBlueGigaID)d.DeviceInfo.DeviceID).Address, e.address)))
                {
                    dev.ConnectionStatusEvent(sender, e);
                }
            }
        }

        private void ATTClientGroupFoundEvent(object sender, BLE.Events.ATTClient.GroupFoundEventArgs e)
        {
            InvokeByDeviceConnection(e.connection, d => d.ATTClientGroupFoundEvent(sender, e));
        }


        private void ATTClientFindInformationFoundEvent(object sender, BLE.Events.ATTClient.FindInformationFoundEventArgs e)
        {
            InvokeByDeviceConnection(e.connection, d => d.ATTClientFindInformationFoundEvent(sender, e));
        }

        private void ATTClientProcedureCompletedEvent(object sender, BLE.Events.ATTClient.ProcedureCompletedEventArgs e)
        {
            InvokeByDeviceConnection(e.connection, d => d.ATTClientProcedureCompletedEvent(sender, e));
        }


        private void ATTClientAttributeValueEvent(object sender, BLE.Events.ATTClient.AttributeValueEventArgs e)
        {
            InvokeByDeviceConnection(e.connection, d => d.ATTClientAttributeValueEvent(sender, e));
        }

        /// <summary>
        /// Security manager events carry the connection in their handle field.
        /// </summary>
        private void bglib_BLEEventSMPasskeyRequest(object sender, BLE.Events.SM.PasskeyRequestEventArgs e)
        {
            InvokeByDeviceConnection(e.handle, d => d.BLEEventSMPasskeyRequest(sender, e));
        }

        private void Bglib_BLEEventSMBondingFail(object sender, BLE.Events.SM.BondingFailEventArgs e)
        {
            InvokeByDeviceConnection(e.handle, d => d.BLEEventSMBondingFail(sender, e));
        }
        /// <summary>
        /// The list lock is held while the callbacks run, so registration from other threads waits.
        /// A callback on this thread can still change the list, because the devices are taken from
        /// a snapshot.
        /// </summary>
        private void InvokeByDeviceConnection(int connection, Action<dravivioDeviceBlueGiga> action)
        {
            lock (registred_devices)
            {
                foreach (dravivioDeviceBlueGiga dev in GetDevicesByConnection(connection))
                {
                    action(dev);
                }
            }
        }

        /// <summary>
        /// ToList takes a copy, so the caller's loop is not broken if the list changes during the
        /// callbacks.
        /// </summary>
        private IEnumerable<dravivioDeviceBlueGiga> GetDevicesByConnection(int connection)
        {
            return registred_devices.Where(d => d.ConnectionHandle == connection).ToList();
        }


        /// <summary>
        /// Set by BeginScan and cleared by StopScan. CheckHW reads it to enforce the timeout.
        /// </summary>
        bool scanInProgress = false;

        /// <summary>
        /// Only logs. The result codes 0x00 and 0x181 are logged at debug level and any other code
        /// as a warning, and the scan state is not changed.
        /// </summary>
        private void Bglib_BLEResponseGAPDiscover(object sender, BLE.Responses.GAP.DiscoverEventArgs e)
        {
            if (e.result == 0x00 || e.result == 0x181)
            {
                log.Debug("ble_evt_gap_scan_start");
            }
            else
            {
                log.Warn($"ble_evt_gap_scan_start result: {e.result}");
            }
        }

        private void Bglib_BLEResponseGAPEndProcedure(object sender, BLE.Responses.GAP.EndProcedureEventArgs e)
        {
            if (e.result == 0x00 || e.result == 0x181)
            {
                log.Debug("ble_evt_gap_scan_end");
            }
            else
            {
                log.Warn($"ble_evt_gap_scan_end result: {e.result}");
            }
        }

        /// <summary>
        /// GAP Scan Response event handler. Fires when the device complete at 
        /// attempt to transition to the scanning from nonscanning state or 
        /// when the device get a response from the client.
        /// </summary>
        /// <param name="sender">Source of the event</param>
        /// <param name="e">ble_msg_gap_scan_response_evt event structure</param>
        public void GAPScanResponseEvent(object sender, BLE.Events.GAP.ScanResponseEventArgs e)
        {
            if (log.IsDebugEnabled)
                log.Debug($"ble_evt_gap_scan_response: rssi={e.rssi}, packet_type={e.packet_type}, sender=[{alroVel.Device.BLE.BleHelper.BluetoothAddressToString(e.sender)}], address_type={e.address_type}, bond={e.bond}, data=[{BitConverter.ToString(e.data)}]");

            string deviceName = null;
            List<byte[]> adIDs = new List<byte[]>();
            byte[] data = new byte[0];
            int dataLen = 0;
            int startPos = 0;
            // Advertising data is a run of AD structures. Each has a length byte L followed by L
            // bytes, the first being the AD type. Example: 05 09 41 42 43 44 gives L = 5 and type
            // 0x09, so the name is "ABCD". A zero length byte leaves dataLen at 0, so the next
            // byte is read as a new length. A structure cut off at the end of the data is never
            // used.
            for (int currPos = 0; currPos < e.data.Length; currPos++)
            {
                if (dataLen == 0)
                {
                    dataLen = e.data[currPos];
                    data = new byte[e.data[currPos]];
                    startPos = currPos + 1;
                }
                else
                {
                    data[currPos - startPos] = e.data[currPos];
                    dataLen--;
                    if (dataLen == 0)
                    {
                        // Names are decoded as UTF-8, with NUL bytes turned into spaces and the
                        // result trimmed. A later name structure in the same packet replaces an
                        // earlier one.
                        if (data[0] == 0x09 || data[0] == 0x08) //complete or short local name
                            deviceName = Encoding.UTF8.GetString(data.Skip(1).Take(data.Length - 1).ToArray()).Replace('\0', ' ').Trim();
                        else if (data[0] == 0x02 || data[0] == 0x03)
                            adIDs.Add(data.Skip(1).Take(2).Reverse().ToArray());
                        else if (data[0] == 0x04 || data[0] == 0x05)
                            adIDs.Add(data.Skip(1).Take(4).Reverse().ToArray());
                        else if (data[0] == 0x06 || data[0] == 0x07)
                            adIDs.Add(data.Skip(1).Take(16).Reverse().ToArray());
                    }
                }
            }

            // Devices are keyed by address and address type, and are compared with IsEquivalentTo.
            dravivioDeviceInfoBlueGiga info = new dravivioDeviceInfoBlueGiga();
            info.DeviceName = deviceName;
            info.DeviceID = new dravivioDeviceBlueGigaID(e.sender, e.address_type);

            var scanFirst = scanResult.ToArray().FirstOrDefault(i => i.DeviceID.IsEquivalentTo(info.DeviceID));
            if (scanFirst != null)
                return;

            dravivioDeviceInfoBlueGiga scanTempFirst = scanTempResult.FirstOrDefault(i => i.DeviceID.IsEquivalentTo(info.DeviceID));
            // First sighting. Services are stored only when this packet listed any, and the device
            // is never promoted here, even if the packet holds both a name and services.
            if (scanTempFirst == null)
            {
                if (adIDs.Count > 0)
                {
                    info.Services = new List<Guid>();
                    foreach(var bytes in adIDs)
                        info.Services.Add(CreateGuidFromBLEID(bytes, true));
                }

                scanTempResult.Add(info);
            }
            else
            {
                // A missing name is filled from this packet. Services are filled only from a
                // packet that has no name, and they become an empty list when that packet lists no
                // UUIDs.
                if (string.IsNullOrEmpty(scanTempFirst.Name))
                    scanTempFirst.DeviceName = deviceName;

                if (scanTempFirst.Services == null && string.IsNullOrEmpty(deviceName))
                {
                    scanTempFirst.Services = new List<Guid>();
                    foreach (var bytes in adIDs)
                        scanTempFirst.Services.Add(CreateGuidFromBLEID(bytes, true));
                }

                // Promotion needs a name and a non-null service list, which may be empty. Example:
                // a first packet with only a name, then a scan response with no name and UUID
                // 0x180D, fills Services and promotes the device on that second packet.
                if (scanTempFirst.Services != null && !string.IsNullOrEmpty(scanTempFirst.Name))
                {
                    UpdateInfoAttributes(scanTempFirst);

                    // The device is flagged as a remote control only when it is named
                    // "multiremote" in any letter case and advertises the GUID_NORDIC_UART
                    // service.
                    if (scanTempFirst.Name.Equals("multiremote", StringComparison.InvariantCultureIgnoreCase) && scanTempFirst.Services.Contains(alroVel.Device.BLE.BleApi.GUID_NORDIC_UART))
                        scanTempFirst.IsRemoteControl = true;

                    // The device is moved to scanResult before DeviceDiscovered is raised, so
                    // later responses from it are ignored.
                    scanTempResult.Remove(scanTempFirst);
                    scanResult.Add(scanTempFirst);
                    CallEvent(_deviceDiscovered, scanTempFirst);
                }
            }
        }

        private void Bglib_BLEResponseSystemGetInfo(object sender, BLE.Responses.System.GetInfoEventArgs e)
        {
            bglibFWInfo = $"{e.major}.{e.minor}.{e.patch}.{e.build}, ll: {e.ll_version}, protocol: {e.protocol_version}, hw: {e.hw}";
        }

        /// <summary>
        /// Only short-form GUIDs are mapped, by comparing their short IDs. The combo service adds
        /// Speed and Cadence, heart rate adds HeartRate, and both power and SRM trainer add Power.
        /// Other services add nothing.
        /// </summary>
        private void UpdateInfoAttributes(dravivioDeviceInfoBlueGiga info)
        {
            foreach (var guid in info.Services)
            {
                if (dravivioBlueGigaManager.IsShortID(guid))
                {
                    ushort sID = dravivioBlueGigaManager.GetGuidSHortID(guid);
                    if (dravivioBlueGigaManager.GetGuidSHortID(alroVel.Device.BLE.BleApi.GUID_COMBO).CompareTo(sID) == 0)
                    {
                        info.AddSupportedAttribute(dravivioAttribute.Speed);
                        info.AddSupportedAttribute(dravivioAttribute.Cadence);
                    }
                    else if (dravivioBlueGigaManager.GetGuidSHortID(alroVel.Device.BLE.BleApi.GUID_HEARTRATE).CompareTo(sID) == 0)
                    {
                        info.AddSupportedAttribute(dravivioAttribute.HeartRate);
                    }
                    else if (dravivioBlueGigaManager.GetGuidSHortID(alroVel.Device.BLE.BleApi.GUID_POWER).CompareTo(sID) == 0)
                    {
                        info.AddSupportedAttribute(dravivioAttribute.Power);
                    }
                    else if (dravivioBlueGigaManager.GetGuidSHortID(alroVel.Device.BLE.BleApi.GUID_SRM_TRAINER).CompareTo(sID) == 0)
                    {
                        info.AddSupportedAttribute(dravivioAttribute.Power);
                    }
                }
            }
        }

        /// <summary>
        /// id must be 2, 4 or 16 bytes long. Any other length builds an array that is not 16 bytes,
        /// and the Guid constructor throws ArgumentException.
        /// </summary>
        public Guid CreateGuidFromBLEID(byte[] id, bool service)
        {
            string shortID = null;
            if (id.Length == 2 || id.Length == 4)
            {
                // Example: service bytes {0x18, 0x0D} give "180D", padded to "0000180D", and so
                // 0000180d-0000-0000-0000-000000000000. For non-service IDs the bytes are reversed
                // first.
                shortID = service ?
                    BitConverter.ToString(id).Replace("-", "") :
                    BitConverter.ToString(id.Reverse().ToArray()).Replace("-", "");
                return Guid.Parse(string.Format("{0}-0000-0000-0000-000000000000", shortID.PadLeft(8, '0')));
            }

            List<byte> bytes = new List<byte>();
            // Guid(byte[]) reads its first three groups little-endian. Reversing the 4-, 2- and
            // 2-byte groups therefore makes the Guid's text follow the byte order of id, while the
            // last 8 bytes are copied as they are.
            if (service)
            {
                bytes.AddRange(id.Take(4).Reverse());
                bytes.AddRange(id.Skip(4).Take(2).Reverse());
                bytes.AddRange(id.Skip(6).Take(2).Reverse());
                bytes.AddRange(id.Skip(8).Take(2));
                bytes.AddRange(id.Skip(10).Take(2));
                bytes.AddRange(id.Skip(12).Take(6));
            }
            else
            {
                bytes.AddRange(id.Reverse().Take(4).Reverse());
                bytes.AddRange(id.Reverse().Skip(4).Take(2).Reverse());
                bytes.AddRange(id.Reverse().Skip(6).Take(2).Reverse());
                bytes.AddRange(id.Reverse().Skip(8).Take(2));
                bytes.AddRange(id.Reverse().Skip(10).Take(2));
                bytes.AddRange(id.Reverse().Skip(12).Take(6));
            }

            return new Guid(bytes.ToArray());
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the internal list.
        /// </summary>
        public dravivioDeviceInfoBlueGiga[] ScanResult => scanResult.ToArray();
        

        public static bool HasInstance => instance != null;

        public static dravivioBlueGigaHWController Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new dravivioBlueGigaHWController();
                }
                return instance;
            }
        }

        /// <summary>
        /// The field is read once into a local, so a FreePort that clears it between the null test
        /// and the format cannot cause a NullReferenceException.
        /// </summary>
        public string GetSystemInfo()
        {
            var serialPort = serialAPI;
            if (serialPort == null) return null;

            return $"BlueGiga: {serialPort.PortName}, fw: {bglibFWInfo}";

        }

        /// <summary>
        /// Disconnects every registered device, using a snapshot, before closing the port. The
        /// field is cleared and AccessibleChanged(false) is raised even when the close throws.
        /// </summary>
        private void FreePort()
        {
            if (closingPort)
                return;
            closingPort = true;

            if (serialAPI != null)
            {
                try
                {
                    foreach (var x in registred_devices.ToArray())
                        x.Disconnect();

                    serialAPI.Close();
                }
                catch (Exception ex)
                {
                    log.Error($"BlueGiga port close fail", ex);
                }

                serialAPI = null;
                CallEvent(_accessibleChanged, false);
            }

            closingPort = false;
        }


        /// <summary>
        /// Returns true when BGLib stopped being busy within the timeout. The local named timeout
        /// holds true on success, and false triggers the error log.
        /// </summary>
        private bool BgLibWaitIsBusy(int millisecondsTimeout = 2000)
        {
            bool timeout = SpinWait.SpinUntil(() => !bglib.IsBusy(), millisecondsTimeout);

            // Check for timeout
            if (!timeout)
            {
                log.Error($"IsBusy timeout after {millisecondsTimeout}");
            }

            return timeout;
        }

        /// <summary>
        /// The timer is disposed before the port is freed, so a later tick does not try to reopen
        /// the port.
        /// </summary>
        public void Dispose()
        {
            if (_checkHwTimer != null)
            {
                _checkHwTimer.Dispose();
                _checkHwTimer = null;
            }
            FreePort();
        }

        /// <summary>
        /// Exceptions the serial port API commonly throws are logged as warnings, and anything else
        /// is logged as an error. Nothing is rethrown.
        /// </summary>
        private void LogSerialPortOperationException(Exception ex)
        {
            switch (ex)
            {
                case ArgumentOutOfRangeException argumentOutOfRangeEx:
                    log.Warn("Wrong parameter using COM port", argumentOutOfRangeEx);
                    break;
                case System.IO.IOException ioEx:
                    log.Warn("IO exception using COM port", ioEx);
                    break;
                case UnauthorizedAccessException unAuthorizedEx:
                    log.Warn("Authorization exception using COM port", unAuthorizedEx);
                    break;
                case InvalidOperationException invalidOperationEx:
                    log.Warn("Invalid operation exception using COM port", invalidOperationEx);
                    break;
                default:
                    log.Error("COM port operation problem", ex);
                    break;
            }
        }

        static ILog log = dravivioLogger.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod());
    }
}
