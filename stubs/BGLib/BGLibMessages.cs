// Stand-in for the responses and events of Bluegiga's BGLib (the BGAPI messages of the BLED112 dongle), under the
// namespaces the backend names them: each carries the message's parameters as its fields.

namespace alroVel.Device.BLE.Responses.System
{
    public delegate void GetInfoEventHandler(object sender, GetInfoEventArgs e);

    public class GetInfoEventArgs : global::System.EventArgs
    {
        public readonly ushort major;
        public readonly ushort minor;
        public readonly ushort patch;
        public readonly ushort build;
        public readonly ushort ll_version;
        public readonly byte protocol_version;
        public readonly byte hw;

        public GetInfoEventArgs(ushort major, ushort minor, ushort patch, ushort build, ushort ll_version, byte protocol_version, byte hw)
        {
            this.major = major;
            this.minor = minor;
            this.patch = patch;
            this.build = build;
            this.ll_version = ll_version;
            this.protocol_version = protocol_version;
            this.hw = hw;
        }
    }

    public delegate void GetConnectionsEventHandler(object sender, GetConnectionsEventArgs e);

    public class GetConnectionsEventArgs : global::System.EventArgs
    {
        public readonly byte maxconn;

        public GetConnectionsEventArgs(byte maxconn)
        {
            this.maxconn = maxconn;
        }
    }
}

namespace alroVel.Device.BLE.Responses.GAP
{
    public delegate void DiscoverEventHandler(object sender, DiscoverEventArgs e);

    public class DiscoverEventArgs : global::System.EventArgs
    {
        public readonly ushort result;

        public DiscoverEventArgs(ushort result)
        {
            this.result = result;
        }
    }

    public delegate void EndProcedureEventHandler(object sender, EndProcedureEventArgs e);

    public class EndProcedureEventArgs : global::System.EventArgs
    {
        public readonly ushort result;

        public EndProcedureEventArgs(ushort result)
        {
            this.result = result;
        }
    }
}

namespace alroVel.Device.BLE.Events.GAP
{
    public delegate void ScanResponseEventHandler(object sender, ScanResponseEventArgs e);

    public class ScanResponseEventArgs : global::System.EventArgs
    {
        public readonly sbyte rssi;
        public readonly byte packet_type;
        public readonly byte[] sender;
        public readonly byte address_type;
        public readonly byte bond;
        public readonly byte[] data;

        public ScanResponseEventArgs(sbyte rssi, byte packet_type, byte[] sender, byte address_type, byte bond, byte[] data)
        {
            this.rssi = rssi;
            this.packet_type = packet_type;
            this.sender = sender;
            this.address_type = address_type;
            this.bond = bond;
            this.data = data;
        }
    }
}

namespace alroVel.Device.BLE.Events.Connection
{
    public delegate void StatusEventHandler(object sender, StatusEventArgs e);

    public class StatusEventArgs : global::System.EventArgs
    {
        public readonly byte connection;
        public readonly byte flags;
        public readonly byte[] address;
        public readonly byte address_type;
        public readonly ushort conn_interval;
        public readonly ushort timeout;
        public readonly ushort latency;
        public readonly byte bonding;

        public StatusEventArgs(byte connection, byte flags, byte[] address, byte address_type, ushort conn_interval, ushort timeout, ushort latency, byte bonding)
        {
            this.connection = connection;
            this.flags = flags;
            this.address = address;
            this.address_type = address_type;
            this.conn_interval = conn_interval;
            this.timeout = timeout;
            this.latency = latency;
            this.bonding = bonding;
        }
    }

    public delegate void DisconnectedEventHandler(object sender, DisconnectedEventArgs e);

    public class DisconnectedEventArgs : global::System.EventArgs
    {
        public readonly byte connection;
        public readonly ushort reason;

        public DisconnectedEventArgs(byte connection, ushort reason)
        {
            this.connection = connection;
            this.reason = reason;
        }
    }
}

namespace alroVel.Device.BLE.Events.ATTClient
{
    public delegate void ProcedureCompletedEventHandler(object sender, ProcedureCompletedEventArgs e);

    public class ProcedureCompletedEventArgs : global::System.EventArgs
    {
        public readonly byte connection;
        public readonly ushort result;
        public readonly ushort chrhandle;

        public ProcedureCompletedEventArgs(byte connection, ushort result, ushort chrhandle)
        {
            this.connection = connection;
            this.result = result;
            this.chrhandle = chrhandle;
        }
    }

    public delegate void GroupFoundEventHandler(object sender, GroupFoundEventArgs e);

    public class GroupFoundEventArgs : global::System.EventArgs
    {
        public readonly byte connection;
        public readonly ushort start;
        public readonly ushort end;
        public readonly byte[] uuid;

        public GroupFoundEventArgs(byte connection, ushort start, ushort end, byte[] uuid)
        {
            this.connection = connection;
            this.start = start;
            this.end = end;
            this.uuid = uuid;
        }
    }

    public delegate void FindInformationFoundEventHandler(object sender, FindInformationFoundEventArgs e);

    public class FindInformationFoundEventArgs : global::System.EventArgs
    {
        public readonly byte connection;
        public readonly ushort chrhandle;
        public readonly byte[] uuid;

        public FindInformationFoundEventArgs(byte connection, ushort chrhandle, byte[] uuid)
        {
            this.connection = connection;
            this.chrhandle = chrhandle;
            this.uuid = uuid;
        }
    }

    public delegate void AttributeValueEventHandler(object sender, AttributeValueEventArgs e);

    public class AttributeValueEventArgs : global::System.EventArgs
    {
        public readonly byte connection;
        public readonly ushort atthandle;
        public readonly byte type;
        public readonly byte[] value;

        public AttributeValueEventArgs(byte connection, ushort atthandle, byte type, byte[] value)
        {
            this.connection = connection;
            this.atthandle = atthandle;
            this.type = type;
            this.value = value;
        }
    }
}

namespace alroVel.Device.BLE.Events.SM
{
    public delegate void BondingFailEventHandler(object sender, BondingFailEventArgs e);

    public class BondingFailEventArgs : global::System.EventArgs
    {
        public readonly byte handle;
        public readonly ushort result;

        public BondingFailEventArgs(byte handle, ushort result)
        {
            this.handle = handle;
            this.result = result;
        }
    }

    public delegate void PasskeyRequestEventHandler(object sender, PasskeyRequestEventArgs e);

    public class PasskeyRequestEventArgs : global::System.EventArgs
    {
        public readonly byte handle;

        public PasskeyRequestEventArgs(byte handle)
        {
            this.handle = handle;
        }
    }
}
