/*
 * Manages serial-port trainer devices and creates only KETTLER devices. A scan lists the COM
 * ports, resolving Bluetooth serial ports through a WMI query on a background thread. It then
 * opens a temporary probe device on each port that has no permanent device. A timer reports probes
 * that connect as discovered items until no probe is still connecting or 30 seconds pass.
 * CreateDevice later turns a discovered item into a permanent device, reusing its connected probe
 * when the port matches. Between scans the same timer expires probes older than five minutes,
 * binds registered devices to their ports and refreshes the port list.
 */
using alroVel.ComponentModel;
using alroVel.Device.COM.KETTLER;
using alroVel.Device.Trainer;
using alroVel.Threading;
using log4net;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;

namespace alroVel.Device.COM
{
    public class dravivioDeviceComManager : dravivioDeviceManager
    {
        private static readonly ILog log = dravivioLogger.GetLogger(MethodInfo.GetCurrentMethod());

        /// <summary>
        /// Upper limit for one scan, checked by ConnectTimerCallback against connectionAttempStart;
        /// a scan ends earlier once no probe is still connecting.
        /// </summary>
        public const int SCAN_DURATION_IN_SEC = 30;

        /// <summary>
        /// Handshake with the background Bluetooth query: ReloadPorts sets bleDiscoverInProgress
        /// and clears bleDiscoverFinished when it starts the thread, ReloadBLEPorts sets
        /// bleDiscoverFinished when done, and the next ReloadPorts call then applies the results.
        /// </summary>
        private bool bleDiscoverFinished;
        private bool bleDiscoverInProgress;

        /// <summary>
        /// Maps a port name to its Bluetooth address; filled by ReloadBLEPorts and copied onto
        /// newly created ports.
        /// </summary>
        private Dictionary<string, string> bleAddress = new Dictionary<string, string>();
        private DateTime connectionAttempStart = DateTime.MinValue;
        /// <summary>
        /// Port names whose Bluetooth address is unusable or duplicated; ReloadPorts drops them
        /// from the port list.
        /// </summary>
        private List<string> invalidBlePorts = new List<string>();
        /// <summary>
        /// Ports owned by permanent devices; a scan never opens a probe on a port listed here.
        /// </summary>
        private Dictionary<dravivioSerialPort, dravivioDeviceCom> portDevices;
        private List<dravivioSerialPort> ports;
        private bool scanInProgress;
        /// <summary>
        /// Probe devices opened during a scan, one per port; they can stay open after the scan so
        /// CreateDevice can adopt a connected one.
        /// </summary>
        private List<dravivioDeviceCom> tempDevices = new List<dravivioDeviceCom>();
        /// <summary>
        /// Creation time of each probe, used for the five-minute expiry; RemoveTempDevice keeps it
        /// in step with tempDevices.
        /// </summary>
        private Dictionary<dravivioDeviceCom, DateTime> tempDevicesAddTime = new Dictionary<dravivioDeviceCom, DateTime>();
        private OneTickTimer tmrConnect;

        public dravivioDeviceComManager()
        {
            portDevices = new Dictionary<dravivioSerialPort, dravivioDeviceCom>();
            ports = new List<dravivioSerialPort>();
            // The timer drives ConnectTimerCallback, with 2000 passed as its interval argument.
            tmrConnect = new OneTickTimer(ConnectTimerCallback, 2000);
        }

        public override void Dispose()
        {
            tmrConnect.Dispose();
            // Probes are held only in tempDevices, so they are disconnected here, under the same
            // lock the timer callback takes.
            lock (tempDevices)
                tempDevices.ForEach(dev => dev.Disconnect());
            base.Dispose();
        }

        public override bool ScanInProgress
        {
            get { return scanInProgress; }
        }

        public override dravivioDevice CreateDevice(dravivioDeviceInfo DeviceInfo)
        {
            // Returns null for non-COM info, for info that already has a device, and when
            // RepresentedTrainerInfo is null.
            dravivioDeviceComInfo comInfo = DeviceInfo as dravivioDeviceComInfo;
            if (comInfo == null)
            {
                return null;
            }
            if (IsDeviceCreated(DeviceInfo))
            {
                return null;
            }

            dravivioDeviceCom returnDevice = null;

            if (DeviceInfo.RepresentedTrainerInfo != null)
            {
                // A probe on the same port name is reused if it is a KETTLER device and the
                // requested class is KETTLER_GENERAL. It then moves from the probe list to
                // portDevices with its connection still open. Any other probe on that port is
                // closed, and no device is returned.
                dravivioDeviceCom portDevice = tempDevices.FirstOrDefault(x => x.MainPort.PortName == comInfo.ComPortName);
                if (portDevice != null)
                {
                    if (portDevice is dravivioDeviceComKettler && DeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.KETTLER_GENERAL)
                    {
                        returnDevice = portDevice;
                        RemoveTempDevice(portDevice);
                        portDevices.Add(portDevice.MainPort, portDevice);
                    }
                    else
                    {
                        portDevice.Disconnect();
                        RemoveTempDevice(portDevice);
                    }
                }
                else if (DeviceInfo.RepresentedTrainerInfo.TrainerClass == dravivioTrainerTypeClass.KETTLER_GENERAL)
                {
                    // With no probe on the port, a new device is built from the info; the cast
                    // yields null when the info is not the KETTLER-specific type.
                    returnDevice = new dravivioDeviceComKettler(comInfo as dravivioDeviceComInfoKettler);
                }
            }



            if (returnDevice != null)
            {
                internalDeviceList.Add(returnDevice);
                // Binds the new device to its port if the port is listed and free; a reused probe
                // is already in portDevices.
                CheckPortsAsociations();
                CallEvent(_DeviceAdded, returnDevice);
                // Makes sure the timer runs, so port reloads and associations continue after the
                // device is added.
                if (!tmrConnect.Started)
                {
                    tmrConnect.Start(0);
                }
            }
            return returnDevice;
        }

        public override bool DestroyDevice(dravivioDevice dev)
        {
            dravivioDeviceCom comdev = dev as dravivioDeviceCom;
            if (comdev == null)
            {
                return false;
            }
            lock (internalDeviceList)
            {
                if (!internalDeviceList.Contains(dev))
                {
                    return false;
                }
                // Frees the port so a later scan or CheckPortsAsociations can use it again.
                if ((comdev.MainPort != null) && portDevices.ContainsKey(comdev.MainPort))
                {
                    portDevices.Remove(comdev.MainPort);
                }
                comdev.Disconnect();
                internalDeviceList.Remove(dev);
                return true;
            }
        }

        public override bool ScanForNewDevices(dravivioTrainerType trainerType)
        {
            if (trainerType == null)
            {
                return false;
            }
            // Only trainer classes that list the USB interface are handled here.
            if (!trainerType.TrainerClass.Interfaces.Contains(dravivioDeviceConnectionInterface.USB))
            {
                return false;
            }

            if (ScanInProgress)
            {
                return false;
            }


            base.ScanForNewDevices(trainerType);
            // ReloadPorts works in two passes. With no Bluetooth query running, the first call
            // starts one and returns, the wait lets it finish, and the second call applies its
            // results. If a finished query is already pending, the first call applies it, the wait
            // passes at once, and the second call starts a new query.
            ReloadPorts();
            SpinWait.SpinUntil(() => !bleDiscoverInProgress || bleDiscoverFinished);
            ReloadPorts();

            if (!tmrConnect.Started)
                tmrConnect.Start(0);

            //create devices for all ports
            lock (ports)
            lock (tempDevices)
            {
                // Iterates over a copy of the port list and skips ports owned by a permanent
                // device.
                foreach (dravivioSerialPort port in ports.ToArray())
                {
                    if (!portDevices.ContainsKey(port))
                    {
                        dravivioDeviceCom existingTempDevice = tempDevices.FirstOrDefault(x => x.MainPort == port);
                        // A probe left from an earlier scan that matches the requested KETTLER
                        // class is reported again without reopening the port. Any other probe is
                        // closed and replaced by a fresh one.
                        if (existingTempDevice != null)
                        {
                            if (existingTempDevice is dravivioDeviceComKettler && discoverTrainerType.TrainerClass == dravivioTrainerTypeClass.KETTLER_GENERAL)
                            {
                                //add it to the discovered list
                                AddDiscoveredItem(existingTempDevice);
                                continue;
                            }
                            else //not a kettler connected to a com port. Disconnect it and try again
                            {
                                existingTempDevice.Disconnect();
                                RemoveTempDevice(existingTempDevice);
                            }
                        }

                        // CreateScanDevice returns null for classes other than KETTLER_GENERAL, so
                        // no probe is opened for them.
                        dravivioDeviceCom dev = CreateScanDevice(port);
                        if (dev != null)
                        {
                            tempDevices.Add(dev);
                            tempDevicesAddTime.Add(dev, DateTime.Now);
                        }
                    }
                }
            }

            // The 30-second window starts only after all probes are created, and scanInProgress is
            // set last, so the timer does not judge a scan that is still being set up.
            connectionAttempStart = DateTime.Now;
            scanInProgress = true;
            log.Debug("COM scanning started");
            return true;
        }

        public override void StopScanningDevices()
        {
            if (!scanInProgress)
            {
                return;
            }

            // Only probes whose status is not NOT_CONNECTED are closed and dropped; those still
            // NOT_CONNECTED stay in tempDevices until the five-minute expiry. They are collected
            // first because the list cannot change while it is being enumerated.
            lock (tempDevices)
            {
                List<dravivioDeviceCom> tmpList = new List<dravivioDeviceCom>();
                foreach (dravivioDeviceCom dev in tempDevices)
                {
                    if (dev.ConnectionStatus != dravivioDeviceConnectionStatus.NOT_CONNECTED)
                    {
                        tmpList.Add(dev);
                        dev.Disconnect();
                    }
                }
                foreach (dravivioDeviceCom dev in tmpList)
                {
                    RemoveTempDevice(dev);
                }
            }


            scanInProgress = false;
            CallEvent(_DeviceDiscoverFinished, this);
            log.Debug("COM scanning stopped");
        }

        private void ConnectTimerCallback(object state)
        {
            if (scanInProgress)
            {
                double elapsedSeconds = (DateTime.Now.Subtract(connectionAttempStart)).TotalSeconds;
                // A negative value means the clock went backwards, and either case ends the scan.
                // The loop below still runs in this tick; the second stop call then returns early
                // because scanInProgress is already false.
                if (elapsedSeconds < 0 || elapsedSeconds > SCAN_DURATION_IN_SEC)
                {
                    StopScanningDevices();
                }

                // Any probe not CONNECTED keeps the scan open. With two probes, one CONNECTED and
                // one in another state, the scan continues; once both are CONNECTED, both are
                // reported and the scan stops. With no probes the flag stays false, and the scan
                // stops on the first tick.
                bool tempDeviceInProgress = false;
                //- collect all devices, set to stop if didn't connect in time
                lock (tempDevices)
                {
                    foreach (dravivioDeviceCom dev in tempDevices)
                    {
                        switch (dev.ConnectionStatus)
                        {
                            case dravivioDeviceConnectionStatus.CONNECTED:
                                // Each connected probe's info is reported once per scan, since it
                                // is checked against discoveredDevices.
                                if (!discoveredDevices.Contains(dev.DeviceInfo))
                                {
                                    AddDiscoveredItem(dev.DeviceInfo, discoverTrainerType);
                                }
                                break;
                            default:
                                tempDeviceInProgress = true;
                                break;
                        }
                    }
                }

                //- if all not connected, stop
                if (!tempDeviceInProgress)
                {
                    StopScanningDevices();
                }
            }
            else    //check temp device timeout
            {

                // Between scans, probes older than five minutes are closed and dropped; a copy is
                // iterated because RemoveTempDevice changes the list.
                lock (tempDevices)
                foreach (dravivioDeviceCom tempDev in tempDevices.ToArray())
                {
                    if (DateTime.Now.Subtract(tempDevicesAddTime[tempDev]).TotalMinutes > 5)
                    {
                        tempDev.Disconnect();
                        RemoveTempDevice(tempDev);
                    }
                }

                CheckPortsAsociations();

                // Each idle tick calls ReloadPorts, so tick by tick it starts a Bluetooth query
                // and then applies it once finished.
                ReloadPorts();
            }

        }

        /// <summary>
        /// Picks the probe type from the class being discovered; the probe takes its port through
        /// AllocatePort before it is returned.
        /// </summary>
        private dravivioDeviceCom CreateScanDevice(dravivioSerialPort port)
        {
            dravivioDeviceCom returnDevice = null;


            switch (discoverTrainerType.TrainerClass)
            {
                case var c when c == dravivioTrainerTypeClass.KETTLER_GENERAL:
                    returnDevice = new dravivioDeviceComKettler();
                    break;
                default:
                    return null;
            }


            returnDevice.AllocatePort(port);
            return returnDevice;
        }

        private void CheckPortsAsociations()
        {
            lock (ports)
            foreach (dravivioSerialPort port in ports)
            {
                // Ports with a permanent device or an open probe are left alone. Otherwise, the
                // first registered device that has no port and whose configured port name equals
                // this port's name takes the port. The cast assumes every device in
                // internalDeviceList is a COM device.
                if (!portDevices.ContainsKey(port))
                {
                    dravivioDeviceCom tmp = tempDevices.FirstOrDefault(x => x.MainPort == port);
                    if (tmp != null)
                        continue;

                    dravivioDevice newDevice = internalDeviceList.FirstOrDefault(x => ((dravivioDeviceCom)x).MainPort == null && ((dravivioDeviceComInfo)x.DeviceInfo).ComPortName == port.internalPort.PortName);
                    if (newDevice != null)
                    {
                        dravivioDeviceCom newComDevice = (dravivioDeviceCom)newDevice;
                        newComDevice.AllocatePort(port);
                        portDevices.Add(port, newComDevice);
                    }
                }
            }
        }

        private void ReloadBLEPorts()
        {
            try
            {

                bleAddress.Clear();
                invalidBlePorts.Clear();
                // Both start as empty sequences, so they hold no entries if the WMI query throws.
                IEnumerable<Tuple<string, string>> ports = new[] { new Tuple<string, string>(null, null) }.Skip(1); //fail-safe
                IEnumerable<Tuple<string, string>> allPorts = new[] { new Tuple<string, string>(null, null) }.Skip(1); //fail-safe

                using (ManagementObjectDisposer searcher = new ManagementObjectDisposer())
                {
                    // Reads DeviceID and PNPDeviceID of every serial port from WMI; DeviceID is
                    // matched against port names later, and ports whose PNP ID contains BTHENUM
                    // count as Bluetooth.
                    allPorts = searcher.Search("SELECT * FROM Win32_SerialPort").Select(m => new Tuple<string, string>((string)m["DeviceID"], (string)m["PNPDeviceID"])).ToList();
                    ports = allPorts.Where(x => x.Item2 != null && x.Item2.Contains("BTHENUM")).ToList();
                }

                foreach (Tuple<string, string> t in ports)
                {
                    string PNPDeviceID = t.Item2;
                    // The address is the fifth '&'-separated field of the PNP ID, cut at its first
                    // underscore. An ID with fewer fields throws, and the general catch ends the
                    // pass with the entries gathered so far.
                    string mac = PNPDeviceID.Split('&')[4].Split('_')[0];

                    // A value that is not 12 characters long, or that is all zeros, marks the port
                    // invalid, so it is never offered for scanning.
                    if (mac.Length != 12 || mac == "000000000000")
                    {
                        invalidBlePorts.Add(t.Item1);
                        continue;
                    }

                    // A repeated port name is logged and marked invalid, but its address is still
                    // overwritten.
                    if (bleAddress.ContainsKey(t.Item1))
                    {
                        log.Error($"COM BlueTooth port already exists: {t.Item1}, PNP: {PNPDeviceID}");
                        invalidBlePorts.Add(t.Item1);
                    }

                    bleAddress[t.Item1] = mac;
                }
            }
            catch (ManagementException e)
            {
                log.Warn($"Bluetooth port enumarating - wrong system management settings", e);
            }
            catch (UnauthorizedAccessException e)
            {
                log.Warn($"Bluetooth port enumarating access denied", e);
            }
            catch (Exception e)
            {
                log.Error("BLE port enumarating error", e);
            }
            finally
            {
                // Set in every case, failures included, so the wait in ScanForNewDevices ends and
                // the next ReloadPorts call applies whatever was gathered.
                bleDiscoverFinished = true;
            }

        }

        private void ReloadPorts()
        {
            // A configured port list, when present, replaces the names reported by the operating
            // system.
            List<string> comPortNames = new List<string>(dravivioApplicationBackendConfig.ComPortNames ?? System.IO.Ports.SerialPort.GetPortNames());
            List<dravivioSerialPort> lostPorts = new List<dravivioSerialPort>();

            if (!bleDiscoverInProgress)
            {
                bleDiscoverFinished = false;
                bleDiscoverInProgress = true;
                // The WMI query runs on a lowest-priority thread with an MTA apartment, and this
                // call returns without changing the port list.
                Thread thr = new Thread(ReloadBLEPorts);
                thr.Priority = ThreadPriority.Lowest;
                thr.TrySetApartmentState(ApartmentState.MTA);
                thr.Start();
                return;
            }
            else
            {
                if (!bleDiscoverFinished)
                    return;
            }

            // Clearing the flag makes the next call start a fresh query.
            bleDiscoverInProgress = false;

            lock (ports)
            {

                // Invalid Bluetooth ports are removed from the names before matching, so a known
                // port that becomes invalid is treated as lost.
                foreach (string p in invalidBlePorts)
                {
                    if (comPortNames.Contains(p))
                    {
                        comPortNames.Remove(p);
                    }
                }

                // Each known port that is still present uses up its name. With known ports COM3
                // and COM4 and current names COM3 and COM5, COM3 is kept, COM4 is lost and COM5 is
                // created.
                foreach (dravivioSerialPort port in ports)
                {
                    if (comPortNames.Contains(port.PortName))
                    {
                        comPortNames.Remove(port.PortName);
                        continue;
                    }
                    lostPorts.Add(port);
                }
                foreach (string name in comPortNames)
                {

                    dravivioSerialPort port = new dravivioSerialPort(name);
                    // Only ports created here get an address; existing ports keep the address they
                    // already have.
                    if (bleAddress.ContainsKey(name))
                    {
                        port.BLEAddress = bleAddress[name];
                    }

                    ports.Add(port);
                }
                // A lost port is released from its permanent device, which stays registered and
                // can be bound again by CheckPortsAsociations. Its probe is removed from tracking
                // without being disconnected.
                foreach (dravivioSerialPort port in lostPorts)
                {
                    if (portDevices.ContainsKey(port))
                    {
                        dravivioDeviceCom dev = portDevices[port];
                        portDevices.Remove(port);
                        dev.DeallocPort(port);
                    }
                    dravivioDeviceCom tempDevice = tempDevices.FirstOrDefault(x => x.MainPort == port);
                    if (tempDevice != null)
                        RemoveTempDevice(tempDevice);
                    ports.Remove(port);
                }
            }
        }

        /// <summary>
        /// Removes the probe from both collections under the list lock, so the two collections stay
        /// in step.
        /// </summary>
        private void RemoveTempDevice(dravivioDeviceCom tempDev)
        {
            lock (tempDevices)
            {
                tempDevices.Remove(tempDev);
                tempDevicesAddTime.Remove(tempDev);
            }
        }
    }
}
