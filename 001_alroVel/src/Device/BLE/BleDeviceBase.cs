/*
 * Abstract BLE device that hands command handling, remote control and pedal data to one attached
 * BleDeviceController, while subclasses supply the actual characteristic reads, writes and data
 * events. The controller constructor assigns itself through the internal Controller setter. That
 * setter refreshes the supported commands and subscribes to later changes, so the device and its
 * controller stay paired one to one.
 */
using alroVel.Device.Command;

namespace alroVel.Device.BLE
{
    public abstract class BleDeviceBase : dravivioDevice
    {
        /// <summary>
        /// Backing field for Controller, written only through its setter so the pairing check and
        /// the event subscription run on every assignment.
        /// </summary>
        private BleDeviceController controller;
        /// <summary>
        /// Event takes: device, characteristics, data
        /// </summary>
        public abstract event CharacteristicDataEvent BleDataReceived;
        public BleDeviceController Controller {
            get {
                return controller;
            }

            internal set {
                // A controller built for another device is rejected; the controller constructor
                // sets its Device before assigning itself, so its own assignment passes this
                // check.
                if(value != null && !this.Equals(value.Device)) {
                    throw new System.ArgumentException("Try to set up device controller, that is assigned with other device then this. This will produce unexpected behavior");
                }

                // Detaching with null drops the subscription on the old controller before the
                // field is cleared.
                if(value == null && controller != null) {
                    controller.SupportedCommandsChanged -= SupportedCommandsChangedHandler;
                }

                controller = value;

                if(controller != null) {
                    SetSupportedCommands();
                    controller.SupportedCommandsChanged += SupportedCommandsChangedHandler;
                }
            }
        }

        public abstract void ReadCharacteristicData(System.Guid characteristic);
        public override alroVel.Device.dravivioIDeviceRemoteControl RemoteControl
        {
            get
            {
                // The as-cast yields null when the controller does not implement the remote
                // control interface, and also when no controller is attached.
                return this.Controller as alroVel.Device.dravivioIDeviceRemoteControl;
            }
        }
        public override alroVel.Device.PedalData.IPedalDataProvider PedalDataProvider
        {
            get {
                return this.Controller;
            }
        }
        public abstract bool SupportCharacterictic(System.Guid characteristic);
        public abstract bool SupportService(System.Guid service);
        protected TypedEventHandler<BleDeviceController, alroVel.Device.Command.dravivioDeviceCommandType[]> SupportedCommandsChangedHandler
        {
            get {
                // Each read of this property builds a new delegate that ignores its arguments and
                // recomputes the supported commands.
                return (c, cmd) => SetSupportedCommands();
            }
        }
        public override void Disconnect()
        {
            // Without a controller this does nothing; otherwise the controller's
            // DeviceDisconnected hook runs, which is empty unless a subclass overrides it.
            if(Controller != null) {
                Controller.DeviceDisconnected();
            }
        }
        public abstract bool WriteCharacteristicData(System.Guid characteristic, byte[] data);
        public abstract bool WriteCharacteristicData(System.Guid characteristic, byte[] data, bool withResponse, bool wait = false);
        public delegate void CharacteristicDataEvent(alroVel.Device.BLE.BleDeviceBase device, System.Guid characteristic, byte [] data);
    }
}
