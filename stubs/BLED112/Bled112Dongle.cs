// Stand-in for a Bluegiga BLED112 dongle and the Bluetooth LE devices in its range. It opens a pseudo-terminal (Linux)
// whose other end, PortName, takes the place of the dongle's COM port, and answers the BGAPI commands (system, GAP,
// connection, attribute client, security manager) with their responses and events: while it discovers it reports the
// advertising and scan response packets of the devices in range; a connected device's services, characteristics and
// their configuration descriptors are found, read and written; Notify sends a characteristic's value to the program
// when the program subscribed to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Kettler;

namespace BLED112
{
    /// <summary>
    /// A Bluetooth LE device: its address (least significant byte first), name and 16-bit service and characteristic
    /// uuids; each characteristic has a client configuration descriptor.
    /// </summary>
    public class Peripheral
    {
        internal readonly List<(ushort Uuid, ushort Service)> Attributes = new List<(ushort, ushort)>();
        internal readonly Dictionary<int, byte[]> Values = new Dictionary<int, byte[]>();
        internal int Connection = -1;

        public Peripheral(byte[] address, string name, params (ushort Service, ushort[] Characteristics)[] services)
        {
            Address = address;
            Name = name;
            Services = services.Select(s => s.Service).ToArray();
            foreach (var (service, characteristics) in services)
            {
                Attributes.Add((0x2800, service));
                foreach (var c in characteristics)
                    Attributes.AddRange(new[] { ((ushort)0x2803, service), (c, service), ((ushort)0x2902, service) });
            }
        }

        public byte[] Address { get; }
        public string Name { get; }
        public ushort[] Services { get; }

        /// <summary>
        /// Handles start at 1.
        /// </summary>
        internal int Handle(ushort characteristic) => Attributes.FindIndex(a => a.Uuid == characteristic) + 1;
    }

    public class Bled112Dongle : IDisposable
    {
        private readonly FileStream master;
        private readonly PseudoTerminal terminal = new PseudoTerminal();
        private readonly List<Peripheral> inRange = new List<Peripheral>();
        private volatile bool discovering;

        public Bled112Dongle()
        {
            master = terminal.Stream;
            new Thread(Read) { IsBackground = true, Name = "BLED112 stand-in" }.Start();
            new Thread(Advertise) { IsBackground = true, Name = "BLED112 stand-in radio" }.Start();
        }

        public string PortName => terminal.PortName;

        public void Add(Peripheral peripheral)
        {
            lock (inRange)
                inRange.Add(peripheral);
        }

        /// <summary>
        /// The device sends the characteristic's value; it reaches the program if it subscribed.
        /// </summary>
        public void Notify(Peripheral peripheral, ushort characteristic, byte[] value)
        {
            int handle = peripheral.Handle(characteristic);
            byte[] cccd;
            lock (peripheral.Values)
                cccd = peripheral.Values.GetValueOrDefault(handle + 1);
            if (peripheral.Connection >= 0 && cccd != null && cccd[0] != 0)
                Send(0x80, 4, 5, Concat(new[] { (byte)peripheral.Connection, (byte)handle, (byte)(handle >> 8), cccd[0], (byte)value.Length }, value));
        }

        /// <summary>
        /// While discovering, each device in range sends its advertisement and a scan response
        /// every 100 ms, whatever scan parameters were set; a real dongle gets no scan responses in
        /// passive scanning.
        /// </summary>
        private void Advertise()
        {
            try
            {
                while (true)
                {
                    Thread.Sleep(100);
                    if (!discovering)
                        continue;
                    foreach (var p in Peripherals())
                    {
                        var uuids = p.Services.SelectMany(s => new[] { (byte)s, (byte)(s >> 8) }).ToArray();
                        var name = Encoding.UTF8.GetBytes(p.Name);
                        ScanResponse(p, 0, Concat(new byte[] { 2, 0x01, 0x06, (byte)(uuids.Length + 1), 0x03 }, uuids));
                        ScanResponse(p, 4, Concat(new[] { (byte)(name.Length + 1), (byte)0x09 }, name));
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        private void ScanResponse(Peripheral p, byte packetType, byte[] data)
        {
            // Every report carries the same fixed RSSI, a public address type and the same bond
            // value for every device, unlike a real dongle, which reports the measured signal
            // strength.
            Send(0x80, 6, 0, Concat(Concat(new byte[] { unchecked((byte)-60), packetType }, p.Address), Concat(new byte[] { 0, 0xFF, (byte)data.Length }, data)));
        }

        private Peripheral[] Peripherals()
        {
            lock (inRange)
                return inRange.ToArray();
        }

        private void Read()
        {
            var header = new byte[4];
            try
            {
                while (true)
                {
                    ReadFully(header);
                    var p = new byte[(header[0] & 7) << 8 | header[1]];
                    ReadFully(p);
                    Answer(header[2], header[3], p);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        private void ReadFully(byte[] buffer)
        {
            for (int n = 0; n < buffer.Length;)
            {
                int r = master.Read(buffer, n, buffer.Length - n);
                if (r <= 0)
                    throw new IOException("closed");
                n += r;
            }
        }

        private void Answer(byte cls, byte cmd, byte[] p)
        {
            var connected = Peripherals().FirstOrDefault(d => cls == 4 && d.Connection == p[0]);
            switch (cls << 8 | cmd)
            {
                case 0x0008:
                    // Answers with a fixed firmware version, where a real dongle reports its own.
                    Send(0, 0, 8, 1, 0, 4, 0, 2, 0, 122, 0, 6, 0, 1, 1);
                    break;
                case 0x0006:
                    Send(0, 0, 6, 3);
                    break;
                case 0x0300:
                    Send(0, 3, 0, p[0], 0, 0);
                    foreach (var d in Peripherals().Where(d => d.Connection == p[0]))
                    {
                        d.Connection = -1;
                        Send(0x80, 3, 4, p[0], 0x16, 0x02);
                    }
                    break;
                case 0x0501:
                case 0x0503:
                    Send(0, 5, cmd);
                    break;
                // Passkey entry, set mode and set scan parameters only answer success; their
                // parameters are ignored, so no pairing or scan setting takes effect.
                case 0x0504:
                case 0x0601:
                case 0x0607:
                    Send(0, cls, cmd, 0, 0);
                    break;
                case 0x0602:
                    discovering = true;
                    Send(0, 6, 2, 0, 0);
                    break;
                case 0x0604:
                    Send(0, 6, 4, (byte)(discovering ? 0 : 0x81), (byte)(discovering ? 0 : 0x01));
                    discovering = false;
                    break;
                case 0x0603:
                    Connect(p);
                    break;
                case 0x0401:
                case 0x0403:
                case 0x0404:
                case 0x0405:
                case 0x0406:
                    Send(0, 4, cmd, p[0], (byte)(connected == null ? 0x86 : 0), (byte)(connected == null ? 0x01 : 0));
                    if (connected != null)
                        Attributes(connected, cmd, p);
                    break;
            }
        }

        private void Connect(byte[] p)
        {
            var address = p.Take(6).ToArray();
            var d = Peripherals().FirstOrDefault(x => x.Address.SequenceEqual(address));
            byte connection = (byte)(Peripherals().Select(x => x.Connection).DefaultIfEmpty(-1).Max() + 1);
            Send(0, 6, 3, 0, 0, connection);
            if (d == null)
                return;
            d.Connection = connection;
            Send(0x80, 3, 0, Concat(Concat(new byte[] { connection, 0x05 }, address), new byte[] { p[6], p[7], p[8], p[11], p[12], p[13], p[14], 0xFF }));
        }

        private void Attributes(Peripheral d, byte cmd, byte[] p)
        {
            byte c = p[0];
            int start = cmd == 4 || cmd == 5 || cmd == 6 ? p[1] | p[2] << 8 : 0;
            switch (cmd)
            {
                case 1:
                    // Lists every primary service and ignores the requested handle range and group
                    // uuid, which a real dongle filters on.
                    for (int i = 0; i < d.Attributes.Count; i++)
                    {
                        if (d.Attributes[i].Uuid != 0x2800)
                            continue;
                        int end = d.Attributes.FindLastIndex(a => a.Service == d.Attributes[i].Service) + 1;
                        var uuid = d.Attributes[i].Service;
                        Send(0x80, 4, 2, c, (byte)(i + 1), (byte)(i + 1 >> 8), (byte)end, (byte)(end >> 8), 2, (byte)uuid, (byte)(uuid >> 8));
                    }
                    break;
                case 3:
                    // Reports every attribute of the device and ignores the requested handle
                    // range.
                    for (int i = 0; i < d.Attributes.Count; i++)
                        Send(0x80, 4, 4, c, (byte)(i + 1), (byte)(i + 1 >> 8), 2, (byte)d.Attributes[i].Uuid, (byte)(d.Attributes[i].Uuid >> 8));
                    break;
                case 4:
                    byte[] value;
                    lock (d.Values)
                        value = d.Values.GetValueOrDefault(start) ?? new byte[0];
                    Send(0x80, 4, 5, Concat(new[] { c, p[1], p[2], (byte)0, (byte)value.Length }, value));
                    return;
                case 5:
                case 6:
                    lock (d.Values)
                        d.Values[start] = p.Skip(4).Take(p[3]).ToArray();
                    if (cmd == 6)
                        return;
                    break;
            }
            Send(0x80, 4, 1, c, 0, 0, (byte)start, (byte)(start >> 8));
        }

        private void Send(byte type, byte cls, byte id, params byte[] p)
        {
            var packet = Concat(new[] { (byte)(type | p.Length >> 8), (byte)p.Length, cls, id }, p);
            lock (master)
            {
                master.Write(packet, 0, packet.Length);
                master.Flush();
            }
        }

        private static byte[] Concat(byte[] a, byte[] b)
        {
            return a.Concat(b).ToArray();
        }

        public void Dispose()
        {
            terminal.Dispose();
        }
    }
}
