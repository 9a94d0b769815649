// Stand-in for Bluegiga's BGLib, the BGAPI library of the BLED112 dongle: it builds the BGAPI command packets the
// backend sends (4-byte header: message type and length, class, command; then the parameters, little-endian),
// writes them to the dongle's serial port, and parses the bytes the dongle sends back into the responses and events
// the backend handles. A command is busy until its response comes.
using System.IO.Ports;
using alroVel.Device.BLE.Events.ATTClient;
using alroVel.Device.BLE.Events.Connection;
using alroVel.Device.BLE.Events.GAP;
using alroVel.Device.BLE.Events.SM;
using alroVel.Device.BLE.Responses.GAP;
using alroVel.Device.BLE.Responses.System;

namespace alroVel.Device.BlueGiga
{
    public class BGLib
    {
        private readonly byte[] packet = new byte[2048];
        private int received;
        private volatile bool busy;

        public event GetInfoEventHandler BLEResponseSystemGetInfo;
        public event GetConnectionsEventHandler BLEResponseSystemGetConnections;
        public event DiscoverEventHandler BLEResponseGAPDiscover;
        public event EndProcedureEventHandler BLEResponseGAPEndProcedure;
        public event System.EventHandler<ScanResponseEventArgs> BLEEventGAPScanResponse;
        public event System.EventHandler<StatusEventArgs> BLEEventConnectionStatus;
        public event DisconnectedEventHandler BLEEventConnectionDisconnected;
        public event System.EventHandler<ProcedureCompletedEventArgs> BLEEventATTClientProcedureCompleted;
        public event System.EventHandler<GroupFoundEventArgs> BLEEventATTClientGroupFound;
        public event System.EventHandler<FindInformationFoundEventArgs> BLEEventATTClientFindInformationFound;
        public event System.EventHandler<AttributeValueEventArgs> BLEEventATTClientAttributeValue;
        public event System.EventHandler<BondingFailEventArgs> BLEEventSMBondingFail;
        public event PasskeyRequestEventHandler BLEEventSMPasskeyRequest;

        public byte[] BLECommandSystemGetInfo() => Command(0, 8);
        public byte[] BLECommandSystemGetConnections() => Command(0, 6);
        public byte[] BLECommandConnectionDisconnect(byte connection) => Command(3, 0, connection);
        public byte[] BLECommandATTClientReadByGroupType(byte connection, ushort start, ushort end, byte[] uuid) => Command(4, 1, Concat(new byte[] { connection, (byte)start, (byte)(start >> 8), (byte)end, (byte)(end >> 8) }, Array(uuid)));
        public byte[] BLECommandATTClientFindInformation(byte connection, ushort start, ushort end) => Command(4, 3, connection, (byte)start, (byte)(start >> 8), (byte)end, (byte)(end >> 8));
        public byte[] BLECommandATTClientReadByHandle(byte connection, ushort handle) => Command(4, 4, connection, (byte)handle, (byte)(handle >> 8));
        public byte[] BLECommandATTClientAttributeWrite(byte connection, ushort handle, byte[] data) => Command(4, 5, Concat(new byte[] { connection, (byte)handle, (byte)(handle >> 8) }, Array(data)));
        public byte[] BLECommandATTClientWriteCommand(byte connection, ushort handle, byte[] data) => Command(4, 6, Concat(new byte[] { connection, (byte)handle, (byte)(handle >> 8) }, Array(data)));
        public byte[] BLECommandSMSetBondableMode(byte bondable) => Command(5, 1, bondable);
        public byte[] BLECommandSMSetParameters(byte mitm, byte minKeySize, byte ioCapabilities) => Command(5, 3, mitm, minKeySize, ioCapabilities);
        public byte[] BLECommandSMPasskeyEntry(byte handle, uint passkey) => Command(5, 4, handle, (byte)passkey, (byte)(passkey >> 8), (byte)(passkey >> 16), (byte)(passkey >> 24));
        public byte[] BLECommandGAPSetMode(byte discover, byte connect) => Command(6, 1, discover, connect);
        public byte[] BLECommandGAPDiscover(byte mode) => Command(6, 2, mode);
        public byte[] BLECommandGAPConnectDirect(byte[] address, byte addressType, ushort intervalMin, ushort intervalMax, ushort timeout, ushort latency)
            => Command(6, 3, Concat(address, new byte[] { addressType, (byte)intervalMin, (byte)(intervalMin >> 8), (byte)intervalMax, (byte)(intervalMax >> 8), (byte)timeout, (byte)(timeout >> 8), (byte)latency, (byte)(latency >> 8) }));
        public byte[] BLECommandGAPEndProcedure() => Command(6, 4);
        public byte[] BLECommandGAPSetScanParameters(ushort interval, ushort window, byte active) => Command(6, 7, (byte)interval, (byte)(interval >> 8), (byte)window, (byte)(window >> 8), active);

        /// <summary>
        /// A command is out and its response has not come yet.
        /// </summary>
        public bool IsBusy() => busy;

        public void SendCommand(SerialPort port, byte[] command)
        {
            busy = true;
            port.Write(command, 0, command.Length);
        }

        /// <summary>
        /// Takes the next byte from the dongle; a whole packet raises its response or event.
        /// </summary>
        public void Parse(byte b)
        {
            packet[received++] = b;
            if (received < 4 || received < 4 + ((packet[0] & 7) << 8 | packet[1]))
                return;
            var p = new byte[received - 4];
            System.Array.Copy(packet, 4, p, 0, p.Length);
            received = 0;
            if ((packet[0] & 0x80) == 0)
            {
                busy = false;
                Response(packet[2], packet[3], p);
            }
            else
            {
                Event(packet[2], packet[3], p);
            }
        }

        /// <summary>
        /// Only these four responses raise an event here; any other response just clears busy and
        /// is dropped, whereas BGLib raises an event for every BGAPI response.
        /// </summary>
        private void Response(byte cls, byte cmd, byte[] p)
        {
            switch (cls << 8 | cmd)
            {
                case 0x0008:
                    BLEResponseSystemGetInfo?.Invoke(this, new GetInfoEventArgs(U16(p, 0), U16(p, 2), U16(p, 4), U16(p, 6), U16(p, 8), p[10], p[11]));
                    break;
                case 0x0006:
                    BLEResponseSystemGetConnections?.Invoke(this, new GetConnectionsEventArgs(p[0]));
                    break;
                case 0x0602:
                    BLEResponseGAPDiscover?.Invoke(this, new DiscoverEventArgs(U16(p, 0)));
                    break;
                case 0x0604:
                    BLEResponseGAPEndProcedure?.Invoke(this, new EndProcedureEventArgs(U16(p, 0)));
                    break;
            }
        }

        /// <summary>
        /// Only these events are raised and any other BGAPI event is dropped, unlike BGLib, which
        /// has an event for each; the connection status event passes on only connection, flags,
        /// address and bonding.
        /// </summary>
        private void Event(byte cls, byte id, byte[] p)
        {
            switch (cls << 8 | id)
            {
                case 0x0300:
                    BLEEventConnectionStatus?.Invoke(this, new StatusEventArgs(p[0], p[1], Slice(p, 2, 6), p[15]));
                    break;
                case 0x0304:
                    BLEEventConnectionDisconnected?.Invoke(this, new DisconnectedEventArgs(p[0]));
                    break;
                case 0x0401:
                    BLEEventATTClientProcedureCompleted?.Invoke(this, new ProcedureCompletedEventArgs(p[0], U16(p, 1)));
                    break;
                case 0x0402:
                    BLEEventATTClientGroupFound?.Invoke(this, new GroupFoundEventArgs(p[0], Slice(p, 6, p[5])));
                    break;
                case 0x0404:
                    BLEEventATTClientFindInformationFound?.Invoke(this, new FindInformationFoundEventArgs(p[0], U16(p, 1), Slice(p, 4, p[3])));
                    break;
                case 0x0405:
                    BLEEventATTClientAttributeValue?.Invoke(this, new AttributeValueEventArgs(p[0], U16(p, 1), p[3], Slice(p, 5, p[4])));
                    break;
                case 0x0501:
                    BLEEventSMBondingFail?.Invoke(this, new BondingFailEventArgs(p[0], U16(p, 1)));
                    break;
                case 0x0504:
                    BLEEventSMPasskeyRequest?.Invoke(this, new PasskeyRequestEventArgs(p[0]));
                    break;
                case 0x0600:
                    BLEEventGAPScanResponse?.Invoke(this, new ScanResponseEventArgs((sbyte)p[0], p[1], Slice(p, 2, 6), p[8], p[9], Slice(p, 11, p[10])));
                    break;
            }
        }

        private static byte[] Command(byte cls, byte cmd, params byte[] parameters)
        {
            return Concat(new byte[] { (byte)(parameters.Length >> 8 & 7), (byte)parameters.Length, cls, cmd }, parameters);
        }

        private static byte[] Concat(byte[] a, byte[] b)
        {
            var all = new byte[a.Length + b.Length];
            a.CopyTo(all, 0);
            b.CopyTo(all, a.Length);
            return all;
        }

        /// <summary>
        /// A uint8array parameter: its length, then its bytes.
        /// </summary>
        private static byte[] Array(byte[] array) => Concat(new[] { (byte)array.Length }, array);

        private static ushort U16(byte[] p, int i) => (ushort)(p[i] | p[i + 1] << 8);

        private static byte[] Slice(byte[] p, int start, int length)
        {
            var s = new byte[length];
            System.Array.Copy(p, start, s, 0, length);
            return s;
        }
    }
}
