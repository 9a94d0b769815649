// Stands in for Dynastream's ANT_Managed_Library (the ANT+ USB stick). A plain stick with no radio: its channels are
// assigned, set, opened and closed as the program asks, and the ANT+ sensors "in range" are a test's calls of
// ANT_Common.Transmit, which reach every open channel set to the sender's id (or to a wildcard id, which then pairs
// with the sender), or with the sender's id appended when the channel is in scan mode. What the channels send to a
// sensor is kept for ANT_Common.Received. ANT_Common.SticksPlugged is the number of sticks in the USB ports.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ANT_Managed_Library
{
    public static class ANT_ReferenceLibrary
    {
        public enum ANTMessageID : byte
        {
            RESPONSE_EVENT_0x40 = 0x40,
            CHANNEL_SEARCH_TIMEOUT_0x44 = 0x44,
            CLOSE_CHANNEL_0x4C = 0x4C,
            BROADCAST_DATA_0x4E = 0x4E,
            ACKNOWLEDGED_DATA_0x4F = 0x4F,
            BURST_DATA_0x50 = 0x50,
        }

        public enum BasicChannelStatusCode : byte
        {
            UNASSIGNED_0x0 = 0,
            ASSIGNED_0x1 = 1,
            SEARCHING_0x2 = 2,
            TRACKING_0x3 = 3,
        }

        public enum ChannelType : byte
        {
            BASE_Slave_Receive_0x00 = 0x00,
        }
    }

    public class ANT_Exception : Exception
    {
        public ANT_Exception(string message) : base(message)
        {
        }
    }

    public class ANT_ChannelStatus
    {
        public ANT_ReferenceLibrary.BasicChannelStatusCode BasicStatus { get; internal set; }
    }

    /// <summary>
    /// A message of a channel: its id and contents (the channel number, the 8 data bytes and, in scan mode, the flag
    /// 0x80 and the sender's device number, device type and transmission type).
    /// </summary>
    public class ANT_Response
    {
        public object sender;
        public byte responseID;
        public byte[] messageContents;
    }

    public delegate void dChannelResponseHandler(ANT_Response response);

    public static class ANT_Common
    {
        private static readonly List<(ushort device, byte[] data)> received = new List<(ushort, byte[])>();

        private static int sticksPlugged;

        /// <summary>The sticks in the USB ports; an opened stick pulled out reports its lost connection.</summary>
        public static int SticksPlugged
        {
            get { return sticksPlugged; }
            set
            {
                sticksPlugged = value;
                ANT_Device.Unplug(value);
            }
        }

        public static uint getNumAvailableDevices()
        {
            return (uint)SticksPlugged;
        }

        /// <summary>An ANT+ sensor in range on 2457 MHz broadcasts a data page.</summary>
        public static void Transmit(ushort deviceNumber, byte deviceType, byte transmissionType, byte[] page)
        {
            foreach (var channel in ANT_Device.Opened.SelectMany(d => d.Channels))
                channel.Hear(deviceNumber, deviceType, transmissionType, page);
        }

        /// <summary>The data the sticks' channels sent to the sensor, in order.</summary>
        public static byte[][] Received(ushort deviceNumber)
        {
            lock (received)
                return received.Where(r => r.device == deviceNumber).Select(r => r.data).ToArray();
        }

        internal static void Send(ushort deviceNumber, byte[] data)
        {
            lock (received)
                received.Add((deviceNumber, (byte[])data.Clone()));
        }
    }

    public class ANT_Device
    {
        private const int ChannelCount = 8;
        private static readonly List<ANT_Device> opened = new List<ANT_Device>();
        private readonly ANT_Channel[] channels;

        public enum serialErrorCode
        {
            DeviceConnectionLost,
        }

        public delegate void dSerialErrorHandler(ANT_Device sender, serialErrorCode error, bool isCritical);

        public event dSerialErrorHandler serialError;

        /// <summary>Opens the next stick not yet opened.</summary>
        public ANT_Device()
        {
            lock (opened)
            {
                if (opened.Count >= ANT_Common.SticksPlugged)
                    throw new ANT_Exception("no ANT device available");
                channels = Enumerable.Range(0, ChannelCount).Select(i => new ANT_Channel(this, (byte)i)).ToArray();
                opened.Add(this);
            }
        }

        internal static void Unplug(int plugged)
        {
            var pulled = new List<ANT_Device>();
            lock (opened)
            {
                while (opened.Count > Math.Max(0, plugged))
                {
                    pulled.Add(opened[opened.Count - 1]);
                    opened.RemoveAt(opened.Count - 1);
                }
            }
            foreach (var device in pulled)
                device.serialError?.Invoke(device, serialErrorCode.DeviceConnectionLost, true);
        }

        internal static ANT_Device[] Opened
        {
            get { lock (opened) return opened.ToArray(); }
        }

        internal ANT_Channel[] Channels
        {
            get { return channels; }
        }

        internal bool ExtendedMessages { get; private set; }

        public bool setNetworkKey(byte netNumber, byte[] networkKey, uint responseWaitTime)
        {
            // Only the key's length is checked here; the real library sends the key to the stick
            // and returns whether the stick accepted it.
            return networkKey != null && networkKey.Length == 8;
        }

        public byte getNumChannels()
        {
            return ChannelCount;
        }

        public ANT_Channel getChannel(int num)
        {
            return channels[num];
        }

        public bool enableRxExtendedMessages(bool enable, uint responseWaitTime)
        {
            ExtendedMessages = enable;
            return true;
        }
    }

    public class ANT_Channel
    {
        private const byte AntPlusFrequency = 57;
        private const byte EventChannelClosed = 0x07;

        private readonly ANT_Device device;
        private readonly byte number;
        private readonly object sync = new object();
        private bool assigned, open, scanMode;
        private ushort deviceNumber;
        private byte deviceType, transmissionType, frequency = 66;

        internal ANT_Channel(ANT_Device device, byte number)
        {
            this.device = device;
            this.number = number;
        }

        public event dChannelResponseHandler channelResponse;

        public bool assignChannel(ANT_ReferenceLibrary.ChannelType channelType, byte networkNumber, uint responseWaitTime)
        {
            lock (sync)
            {
                if (assigned)
                    return false;
                assigned = true;
                deviceNumber = deviceType = transmissionType = 0;
                return true;
            }
        }

        public bool unassignChannel(uint responseWaitTime)
        {
            lock (sync)
            {
                if (!assigned || open)
                    return false;
                assigned = false;
                return true;
            }
        }

        public bool setChannelID(ushort deviceNumber, bool pairingEnabled, byte deviceType, byte transmissionType, uint responseWaitTime)
        {
            lock (sync)
            {
                if (!assigned)
                    return false;
                this.deviceNumber = deviceNumber;
                this.deviceType = deviceType;
                this.transmissionType = transmissionType;
                return true;
            }
        }

        public bool setChannelPeriod(ushort messagePeriod, uint responseWaitTime)
        {
            // The period is ignored and only assignment checked; the real library sends it to the
            // stick and reports the stick's answer.
            return assigned;
        }

        public bool setChannelFreq(byte radioFrequency, uint responseWaitTime)
        {
            lock (sync)
            {
                // Stored even on an unassigned channel, though false comes back; a real stick
                // refuses the command on an unassigned channel.
                frequency = radioFrequency;
                return assigned;
            }
        }

        public bool setChannelSearchTimeout(byte searchTimeout, uint responseWaitTime)
        {
            // As with the period, the timeout is ignored here.
            return assigned;
        }

        public bool setLowPrioritySearchTimeout(byte searchTimeout)
        {
            return assigned;
        }

        public bool openChannel(uint responseWaitTime)
        {
            lock (sync)
            {
                if (!assigned || open)
                    return false;
                open = true;
                return true;
            }
        }

        /// <summary>Receives from every sender in range (extended messages give their ids).</summary>
        public bool openRxScanMode(uint responseWaitTime)
        {
            lock (sync)
            {
                if (!openChannel(responseWaitTime))
                    return false;
                scanMode = true;
                return true;
            }
        }

        public bool closeChannel()
        {
            return closeChannel(0);
        }

        public bool closeChannel(uint responseWaitTime)
        {
            lock (sync)
            {
                if (!open)
                    return false;
                open = scanMode = false;
            }
            // Raised at once on the calling thread; the real library reports the closed event
            // later, from its own receive thread.
            channelResponse?.Invoke(new ANT_Response
            {
                sender = this,
                responseID = (byte)ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40,
                messageContents = new byte[] { number, 0x01, EventChannelClosed }
            });
            return true;
        }

        public ANT_ChannelStatus requestStatus(uint responseWaitTime)
        {
            lock (sync)
            {
                // An opened channel with a device number counts as tracking at once, heard or not;
                // a real channel searches until its sensor is received.
                var status = !assigned ? ANT_ReferenceLibrary.BasicChannelStatusCode.UNASSIGNED_0x0
                    : !open ? ANT_ReferenceLibrary.BasicChannelStatusCode.ASSIGNED_0x1
                    : deviceNumber == 0 && !scanMode ? ANT_ReferenceLibrary.BasicChannelStatusCode.SEARCHING_0x2
                    : ANT_ReferenceLibrary.BasicChannelStatusCode.TRACKING_0x3;
                return new ANT_ChannelStatus { BasicStatus = status };
            }
        }

        /// <summary>Sends 8 bytes to the paired sensor (it acknowledges them).</summary>
        public bool sendAcknowledgedData(byte[] data, uint ackWaitTime)
        {
            lock (sync)
            {
                if (!open || scanMode || deviceNumber == 0 || data == null || data.Length != 8)
                    return false;
                // True here only means the data was recorded; the real call returns true only once
                // the sensor acknowledges within ackWaitTime.
                ANT_Common.Send(deviceNumber, data);
                return true;
            }
        }

        internal void Hear(ushort senderNumber, byte senderType, byte senderTransmission, byte[] page)
        {
            byte[] contents;
            lock (sync)
            {
                if (!open || frequency != AntPlusFrequency)
                    return;
                if (!scanMode)
                {
                    if ((deviceNumber != 0 && deviceNumber != senderNumber) || (deviceType != 0 && deviceType != senderType)
                        || (transmissionType != 0 && transmissionType != senderTransmission))
                        return;
                    // a wildcard channel pairs with the first sender it hears
                    deviceNumber = senderNumber;
                    deviceType = senderType;
                    transmissionType = senderTransmission;
                }
                // A page under 8 bytes gives a shorter message here; real broadcast data always
                // carries 8 bytes.
                contents = new[] { number }.Concat(page.Take(8)).ToArray();
                if (scanMode && device.ExtendedMessages)
                    contents = contents.Concat(new byte[] { 0x80, (byte)senderNumber, (byte)(senderNumber >> 8), senderType, senderTransmission }).ToArray();
            }
            channelResponse?.Invoke(new ANT_Response
            {
                sender = this,
                responseID = (byte)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E,
                messageContents = contents
            });
        }
    }
}
