/*
 * Connects a Bluetooth LE device through the Bluegiga dongle's shared controller and drives it by
 * the dongle's event handlers below. Connect sends a direct GAP connect; ConnectionStatusEvent
 * then takes the connection handle and queues two discovery procedures, one for the primary
 * services and one for every attribute. When both complete, the characteristics the protocols read
 * are subscribed to and the status becomes Connected. Attribute values are mapped from their
 * handle back to a characteristic and handed to the controller and to BleDataReceived. The
 * connection status sits under statusLock, the discovered services and attributes under the
 * attributes list's lock, and the procedure queue under its own lock; Close resets all three.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel.Device.BLE;
using alroVel.Device.Command;
using log4net;

namespace alroVel.Device.BlueGiga
{
    /// <summary>
    /// A Bluetooth LE device connected through the Bluegiga dongle: it connects by address, finds the services, the
    /// characteristics and their configuration descriptors one attribute procedure at a time, subscribes to those the
    /// protocols read and hands the values to its controller; it answers a passkey request of a device that bonds.
    /// </summary>
    public class dravivioDeviceBlueGiga : BleDeviceBase, dravivioIBleBondableDevice
    {
        private static readonly ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        /// <summary>
        /// A Connect call finding an attempt older than this ends that GAP procedure and starts a
        /// new one.
        /// </summary>
        private const double ConnectTimeoutInSec = 10;
        /// <summary>
        /// Standard GATT attribute types: a characteristic declaration and a client characteristic
        /// configuration descriptor.
        /// </summary>
        private const ushort CharacteristicDeclaration = 0x2803, ClientConfiguration = 0x2902;

        private readonly dravivioBlueGigaHWController hw = dravivioBlueGigaHWController.Instance;
        private readonly object statusLock = new object();
        private readonly HashSet<Guid> services = new HashSet<Guid>();
        /// <summary>
        /// Every attribute handle with its type uuid, in the order Find Information reports them;
        /// Characteristics relies on a declaration being directly followed by its value.
        /// </summary>
        private readonly List<KeyValuePair<ushort, byte[]>> attributes = new List<KeyValuePair<ushort, byte[]>>();
        /// <summary>
        /// Commands waiting while another attribute procedure is at the dongle; procedureRunning is
        /// true from sending one until its completion.
        /// </summary>
        private readonly Queue<byte[]> procedures = new Queue<byte[]>();
        private bool procedureRunning;
        /// <summary>
        /// Discovery procedures still to complete: 2 once a connection is taken, 0 otherwise.
        /// </summary>
        private int discoveryLeft;
        private DateTime connectStart;
        private dravivioDeviceConnectionStatus connectionStatus = dravivioDeviceConnectionStatus.Disconnected;
        private dravivioWeakEvent<dravivioBlePairingPasskeyRequestAction> pairingPasskeyRequest;
        private dravivioWeakEvent<dravivioBleBondingFinishedAction> bondingFinished;

        public dravivioDeviceBlueGiga(dravivioDeviceInfoBlueGiga info)
        {
            DeviceInfo = info;
            ConnectionHandle = -1;
            hw.RegisterDevice(this);
        }

        public override event CharacteristicDataEvent BleDataReceived;

        public event dravivioBlePairingPasskeyRequestAction PairingPasskeyRequest
        {
            add { pairingPasskeyRequest += value; }
            remove { pairingPasskeyRequest -= value; }
        }

        public event dravivioBleBondingFinishedAction BondingFinished
        {
            add { bondingFinished += value; }
            remove { bondingFinished -= value; }
        }

        /// <summary>
        /// The dongle's handle of the connection; -1 when not connected.
        /// </summary>
        public int ConnectionHandle { get; private set; }

        public bool IsBonded { get; private set; }

        public override dravivioDeviceConnectionStatus ConnectionStatus => connectionStatus;

        public override dravivioDeviceMainType MainType => dravivioDeviceMainType.BLE;

        private dravivioDeviceBlueGigaID ID => (dravivioDeviceBlueGigaID)DeviceInfo.DeviceID;

        public override void Connect()
        {
            lock (statusLock)
            {
                // A connect pending longer than the timeout is ended and falls through to a new
                // attempt; otherwise only a Disconnected device with an accessible dongle goes on.
                if (connectionStatus == dravivioDeviceConnectionStatus.Connecting && DateTime.Now.Subtract(connectStart).TotalSeconds > ConnectTimeoutInSec)
                    hw.SendCommand(hw.BGLib.BLECommandGAPEndProcedure());
                else if (connectionStatus != dravivioDeviceConnectionStatus.Disconnected || !hw.IsAccessible)
                    return;
                connectionStatus = dravivioDeviceConnectionStatus.Connecting;
                connectStart = DateTime.Now;
            }
            // The Connecting status is announced before the connect command is sent.
            CallEvent(_ConnectionStatusChanged, this);
            hw.SendCommand(hw.BGLib.BLECommandGAPConnectDirect(ID.Address, ID.AddressType, 60, 76, 100, 0));
        }

        public override void Disconnect()
        {
            base.Disconnect();
            // A live connection is closed by its handle, a pending connect is ended; Close then
            // clears the state at once rather than waiting for the disconnected event.
            if (ConnectionHandle >= 0)
                hw.SendCommand(hw.BGLib.BLECommandConnectionDisconnect((byte)ConnectionHandle));
            else if (connectionStatus == dravivioDeviceConnectionStatus.Connecting)
                hw.SendCommand(hw.BGLib.BLECommandGAPEndProcedure());
            Close();
        }

        public void Destroy()
        {
            Disconnect();
            hw.UnregisterDevice(this);
        }

        public void EnterPairingPasskey(uint passkey)
        {
            if (ConnectionHandle >= 0)
                hw.SendCommand(hw.BGLib.BLECommandSMPasskeyEntry((byte)ConnectionHandle, passkey));
        }

        public override bool SupportCharacterictic(Guid characteristic)
        {
            // Handle gives 0 until the status is Connected, so nothing is supported during
            // discovery.
            return Handle(characteristic) != 0;
        }

        public override bool SupportService(Guid service)
        {
            lock (attributes)
                return services.Contains(service);
        }

        public override void ReadCharacteristicData(Guid characteristic)
        {
            ushort handle = Handle(characteristic);
            // The read's answer comes as an attribute value of type 0, which frees the procedure
            // queue.
            if (handle != 0)
                StartProcedure(hw.BGLib.BLECommandATTClientReadByHandle((byte)ConnectionHandle, handle));
        }

        public override bool WriteCharacteristicData(Guid characteristic, byte[] data)
        {
            return WriteCharacteristicData(characteristic, data, true);
        }

        public override bool WriteCharacteristicData(Guid characteristic, byte[] data, bool withResponse, bool wait = false)
        {
            ushort handle = Handle(characteristic);
            if (handle == 0)
                return false;
            // A write with response is a procedure and waits its turn in the queue; a write
            // command is sent straight away.
            if (withResponse)
                StartProcedure(hw.BGLib.BLECommandATTClientAttributeWrite((byte)ConnectionHandle, handle, data));
            else
                hw.SendCommand(hw.BGLib.BLECommandATTClientWriteCommand((byte)ConnectionHandle, handle, data));
            return true;
        }

        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            return Controller != null && base.StartCommand(cmd) && Controller.StartCommand(cmd);
        }

        protected override void SetSupportedCommands()
        {
            supportedCommands = Controller?.GetSupportedCommands() ?? new dravivioDeviceCommandType[0];
        }

        public void ConnectionStatusEvent(object sender, BLE.Events.Connection.StatusEventArgs e)
        {
            // Taken from every status event, before the checks below; a bonding value of 0xFF
            // counts as not bonded.
            IsBonded = e.bonding != 0xFF;
            lock (statusLock)
            {
                // Only a pending connect without a handle yet, with flag bit 0 set, takes the
                // connection, so repeated status events start discovery once.
                if (connectionStatus != dravivioDeviceConnectionStatus.Connecting || ConnectionHandle >= 0 || (e.flags & 1) == 0)
                    return;
                ConnectionHandle = e.connection;
                discoveryLeft = 2;
            }
            // Read by group type with the primary service type 0x2800 (little-endian) over the
            // whole handle range 1 to 0xFFFF.
            StartProcedure(hw.BGLib.BLECommandATTClientReadByGroupType(e.connection, 1, 0xFFFF, new byte[] { 0x00, 0x28 }));
            // Queued behind the service discovery, since only one procedure runs at a time.
            StartProcedure(hw.BGLib.BLECommandATTClientFindInformation(e.connection, 1, 0xFFFF));
        }

        public void BLEEventConnectionDisconnected(object sender, BLE.Events.Connection.DisconnectedEventArgs e)
        {
            Controller?.DeviceDisconnected();
            Close();
        }

        public void ATTClientGroupFoundEvent(object sender, BLE.Events.ATTClient.GroupFoundEventArgs e)
        {
            // A 16-bit uuid is placed in the Bluetooth base uuid: bytes {0x0D, 0x18} give
            // 0000180d-0000-1000-8000-00805f9b34fb.
            var uuid = e.uuid.Length == 2 ? new Guid($"0000{e.uuid[1]:x2}{e.uuid[0]:x2}-0000-1000-8000-00805f9b34fb") : hw.CreateGuidFromBLEID(e.uuid, false);
            lock (attributes)
                services.Add(uuid);
        }

        public void ATTClientFindInformationFoundEvent(object sender, BLE.Events.ATTClient.FindInformationFoundEventArgs e)
        {
            lock (attributes)
                attributes.Add(new KeyValuePair<ushort, byte[]>(e.chrhandle, e.uuid));
        }

        public void ATTClientProcedureCompletedEvent(object sender, BLE.Events.ATTClient.ProcedureCompletedEventArgs e)
        {
            if (e.result != 0)
                log.Warn($"Attribute procedure on {Name} ended with {e.result:X}");
            // A failed procedure still counts toward discovery; the subscriptions are queued
            // before the status turns Connected, and NextProcedure then sends the first of them.
            if (discoveryLeft > 0 && --discoveryLeft == 0)
            {
                Subscribe();
                SetStatus(dravivioDeviceConnectionStatus.Connected);
            }
            NextProcedure();
        }

        public void ATTClientAttributeValueEvent(object sender, BLE.Events.ATTClient.AttributeValueEventArgs e)
        {
            // A handle of 0 in the default pair means no characteristic matched.
            var characteristic = Characteristics().FirstOrDefault(c => c.Value == e.atthandle);
            if (characteristic.Value != 0)
                Receive(characteristic.Key, e.value);
            // the answer of a read
            if (e.type == 0)
                NextProcedure();
        }

        public void BLEEventSMPasskeyRequest(object sender, BLE.Events.SM.PasskeyRequestEventArgs e)
        {
            CallEvent(pairingPasskeyRequest, this);
        }

        public void BLEEventSMBondingFail(object sender, BLE.Events.SM.BondingFailEventArgs e)
        {
            log.Warn($"Bonding with {Name} failed: {e.result:X}");
            CallEvent(bondingFinished, this, false);
        }

        /// <summary>
        /// The characteristics' uuids and value handles: a value follows its declaration.
        /// </summary>
        private List<KeyValuePair<Guid, ushort>> Characteristics()
        {
            var found = new List<KeyValuePair<Guid, ushort>>();
            lock (attributes)
            {
                // Starts at 1 because each entry looks at the one before it: handle 10 typed
                // 0x2803 followed by handle 11 typed X maps X to value handle 11.
                for (int i = 1; i < attributes.Count; i++)
                {
                    if (IsShort(attributes[i - 1].Value, CharacteristicDeclaration))
                        found.Add(new KeyValuePair<Guid, ushort>(hw.CreateGuidFromBLEID(attributes[i].Value, false), attributes[i].Key));
                }
            }
            return found;
        }

        private static bool IsShort(byte[] uuid, ushort value)
        {
            return uuid.Length == 2 && (uuid[0] | uuid[1] << 8) == value;
        }

        private ushort Handle(Guid characteristic)
        {
            // Returns 0 while not Connected or when the characteristic was not found; callers
            // treat 0 as missing.
            return connectionStatus == dravivioDeviceConnectionStatus.Connected ? Characteristics().FirstOrDefault(c => c.Key == characteristic).Value : (ushort)0;
        }

        /// <summary>
        /// Writes the configuration descriptor (the attribute after the value) of each characteristic the protocols read.
        /// </summary>
        private void Subscribe()
        {
            var name = ((dravivioDeviceInfoBlueGiga)DeviceInfo).DeviceName ?? "";
            foreach (var c in Characteristics())
            {
                // The descriptor is expected right after the value handle; it is written only when
                // the protocols want the characteristic and that attribute is a client
                // configuration.
                var value = BleApi.GetCharacteristicConfigurationDescriptorValue(c.Key, name);
                bool hasDescriptor;
                lock (attributes)
                    hasDescriptor = attributes.Any(a => a.Key == c.Value + 1 && IsShort(a.Value, ClientConfiguration));
                // Writes {1, 0} to turn on notifications or {2, 0} to turn on indications.
                if (value != BleCharacteristicConfigurationDescriptorValue.None && hasDescriptor)
                    StartProcedure(hw.BGLib.BLECommandATTClientAttributeWrite((byte)ConnectionHandle, (ushort)(c.Value + 1), new[] { (byte)(value == BleCharacteristicConfigurationDescriptorValue.Indicate ? 2 : 1), (byte)0 }));
            }
        }

        /// <summary>
        /// The dongle runs one attribute procedure of a connection at a time: the others wait for it to complete.
        /// </summary>
        private void StartProcedure(byte[] command)
        {
            lock (procedures)
            {
                // A busy dongle leaves the command queued; NextProcedure sends it when the running
                // one completes.
                if (procedureRunning)
                {
                    procedures.Enqueue(command);
                    return;
                }
                procedureRunning = true;
            }
            hw.SendCommand(command);
        }

        private void NextProcedure()
        {
            byte[] next;
            lock (procedures)
            {
                // The flag is cleared when nothing waits, so the next StartProcedure sends
                // directly.
                procedureRunning = procedures.Count > 0;
                if (!procedureRunning)
                    return;
                next = procedures.Dequeue();
            }
            hw.SendCommand(next);
        }

        private void Close()
        {
            // Called both by Disconnect and on the dongle's disconnected event, so it only clears
            // state and cannot fail when nothing is open.
            lock (procedures)
            {
                procedures.Clear();
                procedureRunning = false;
            }
            lock (attributes)
            {
                attributes.Clear();
                services.Clear();
            }
            discoveryLeft = 0;
            ConnectionHandle = -1;
            SetStatus(dravivioDeviceConnectionStatus.Disconnected);
        }

        private void SetStatus(dravivioDeviceConnectionStatus status)
        {
            lock (statusLock)
            {
                // An unchanged status raises no event, so repeated Close calls announce
                // Disconnected once.
                if (connectionStatus == status)
                    return;
                connectionStatus = status;
            }
            log.Info($"{Name}: {status}");
            CallEvent(_ConnectionStatusChanged, this);
        }

        private void Receive(Guid characteristic, byte[] data)
        {
            // An exception from the controller is logged so BleDataReceived is still raised with
            // the data.
            try
            {
                Controller?.ReceiveData(characteristic, data);
            }
            catch (Exception ex)
            {
                log.Error($"Data of {characteristic} from {Name} not handled", ex);
            }
            BleDataReceived?.Invoke(this, characteristic, data);
        }
    }
}
