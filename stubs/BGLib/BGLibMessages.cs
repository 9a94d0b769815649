// Stand-in for the responses and events of Bluegiga's BGLib (the BGAPI messages of the BLED112 dongle), under the
// namespaces the backend names them: each carries the message's parameters that the backend reads.

namespace alroVel.Device.BLE.Responses.System
{
    public delegate void GetInfoEventHandler(object sender, GetInfoEventArgs e);

    public record GetInfoEventArgs(ushort major, ushort minor, ushort patch, ushort build, ushort ll_version, byte protocol_version, byte hw);

    public delegate void GetConnectionsEventHandler(object sender, GetConnectionsEventArgs e);

    public record GetConnectionsEventArgs(byte maxconn);
}

namespace alroVel.Device.BLE.Responses.GAP
{
    public delegate void DiscoverEventHandler(object sender, DiscoverEventArgs e);

    public record DiscoverEventArgs(ushort result);

    public delegate void EndProcedureEventHandler(object sender, EndProcedureEventArgs e);

    public record EndProcedureEventArgs(ushort result);
}

namespace alroVel.Device.BLE.Events.GAP
{
    public record ScanResponseEventArgs(sbyte rssi, byte packet_type, byte[] sender, byte address_type, byte bond, byte[] data);
}

namespace alroVel.Device.BLE.Events.Connection
{
    /// <summary>
    /// Holds only connection, flags, address and bonding; the BGAPI connection status event also
    /// carries address type, connection interval, timeout and latency, which this stub leaves out.
    /// </summary>
    public record StatusEventArgs(byte connection, byte flags, byte[] address, byte bonding);

    public delegate void DisconnectedEventHandler(object sender, DisconnectedEventArgs e);

    public record DisconnectedEventArgs(byte connection);
}

namespace alroVel.Device.BLE.Events.ATTClient
{
    public record ProcedureCompletedEventArgs(byte connection, ushort result);

    public record GroupFoundEventArgs(byte connection, byte[] uuid);

    public record FindInformationFoundEventArgs(byte connection, ushort chrhandle, byte[] uuid);

    public record AttributeValueEventArgs(byte connection, ushort atthandle, byte type, byte[] value);
}

namespace alroVel.Device.BLE.Events.SM
{
    public record BondingFailEventArgs(byte handle, ushort result);

    public delegate void PasskeyRequestEventHandler(object sender, PasskeyRequestEventArgs e);

    public record PasskeyRequestEventArgs(byte handle);
}
