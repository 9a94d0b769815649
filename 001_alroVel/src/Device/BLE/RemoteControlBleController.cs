/*
 * Turns button reports from a remote control, received on the Nordic UART RX characteristic, into
 * RemoteControlAction events. Subscribers are added and removed through the event accessors, which
 * forward to a weak event field.
 */
using alroVel.Device.Command;
using System;

namespace alroVel.Device.BLE
{
    public class RemoteControBleController : BleDeviceController, dravivioIDeviceRemoteControl
    {
        public const String DeviceNameLowerCase = "multiremote";
        public const String ManufactureNameLowerCase = "o_synce";

        public event RemoteControlAction OnRemoteControlAction
        {
            add
            {
                onRemoteControlAction += value;
            }
            remove
            {
                onRemoteControlAction -= value;
            }
        }
        protected dravivioWeakEvent<RemoteControlAction> onRemoteControlAction;

        public RemoteControBleController(BleDeviceBase device) : base(device)
        {
        }

        public override void ReceiveData(Guid characteristic, byte[] data)
        {
            base.ReceiveData(characteristic, data);
            // The base handles the data first, and with no subscribers nothing more happens. Each
            // set bit in byte 0 raises its own event in the order below, so 0x11 raises Right and
            // then RightLong, while bits 0x08 and 0x80 raise nothing.
            if (characteristic == BleApi.GUID_CHAR_NORDIC_UART_RX && onRemoteControlAction != null)
            {
                // raise event for each pressed button
                if ((data[0] & 0x01) > 0) onRemoteControlAction.Call(this, RemoteControlActionType.Right);
                if ((data[0] & 0x02) > 0) onRemoteControlAction.Call(this, RemoteControlActionType.Middle);
                if ((data[0] & 0x04) > 0) onRemoteControlAction.Call(this, RemoteControlActionType.Left);
                if ((data[0] & 0x10) > 0) onRemoteControlAction.Call(this, RemoteControlActionType.RightLong);
                if ((data[0] & 0x20) > 0) onRemoteControlAction.Call(this, RemoteControlActionType.Middle);
                if ((data[0] & 0x40) > 0) onRemoteControlAction.Call(this, RemoteControlActionType.LeftLong);
            }
        }
    }
}
