/*
 * Base of the devices, keeping the last reading of each attribute and starting commands. Every
 * RecordValue overload ends in the one taking a dravivioAttributeValue. That overload binds the
 * value to this device, stores it under its attribute and raises NewValue. The values dictionary
 * is locked for every access, so readers get snapshots. Support for a command is judged by the
 * supportedCommands array that SetSupportedCommands fills. Subclasses start the command and end it
 * through FinishCommandWithResult.
 */
using alroVel.Device.Command;
using alroVel.Device.PedalData;
using alroVel.Device.ValueReader;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device
{
    public delegate void DeviceAction(dravivioDevice dev);

    /// <summary>
    /// A connected device (trainer, sensor or remote control): it records the values it reads and runs commands.
    /// </summary>
    public abstract class dravivioDevice : dravivioPropertyChangeNotificator, IDeviceValuesProvider
    {
        protected dravivioDeviceInfo devInfo;
        protected dravivioDeviceCommandType[] supportedCommands;
        /// <summary>
        /// One entry per attribute; a newer reading replaces the older one whatever their
        /// priorities.
        /// </summary>
        private readonly Dictionary<dravivioAttribute, dravivioDeviceAttributeValue> values = new Dictionary<dravivioAttribute, dravivioDeviceAttributeValue>();

        protected dravivioWeakEvent<DeviceAction> _ConnectionStatusChanged;
        public event DeviceAction ConnectionStatusChanged
        {
            add { _ConnectionStatusChanged += value; }
            remove { _ConnectionStatusChanged -= value; }
        }

        protected dravivioWeakEvent<dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction> _NewValue;
        public event dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction NewValue
        {
            add { _NewValue += value; }
            remove { _NewValue -= value; }
        }

        public dravivioDevice()
        {
            // This virtual call runs before devInfo is set and before any derived constructor body
            // runs.
            SetSupportedCommands();
        }

        public dravivioDevice(dravivioDeviceInfo info) : this()
        {
            devInfo = info;
        }

        public dravivioDeviceInfo DeviceInfo
        {
            get { return devInfo; }
            protected set { devInfo = value; }
        }

        public string Name
        {
            get { return devInfo?.Name; }
        }

        public abstract dravivioDeviceConnectionStatus ConnectionStatus { get; }

        public abstract dravivioDeviceMainType MainType { get; }

        public virtual dravivioIDeviceRemoteControl RemoteControl
        {
            // The device itself when it implements the interface, otherwise null.
            get { return this as dravivioIDeviceRemoteControl; }
        }

        public virtual IPedalDataProvider PedalDataProvider
        {
            get { return this as IPedalDataProvider; }
        }

        protected dravivioIDeviceEnvironment settings;
        public dravivioIDeviceEnvironment Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        public virtual void Connect()
        {
        }

        public virtual void Disconnect()
        {
        }

        #region commands
        protected virtual void SetSupportedCommands()
        {
            supportedCommands = new dravivioDeviceCommandType[0];
        }

        public bool SupportCommandType(dravivioDeviceCommandType type)
        {
            // Reading the field once into a local keeps the check on one array even if the field
            // is replaced meanwhile; null counts as no command supported.
            var commands = supportedCommands;
            return commands != null && commands.Contains(type);
        }

        /// <summary>
        /// Starts the command; false if the device does not support it. The device finishes it with a result.
        /// </summary>
        public virtual bool StartCommand(dravivioDeviceCommand cmd)
        {
            // Only checks support; overriding devices add the actual start.
            return cmd != null && SupportCommandType(cmd.CommandType);
        }

        public void FinishCommandWithResult(dravivioDeviceCommand cmd, dravivioDeviceCommandResult result)
        {
            // The command's own FinishHandler receives the result, so cmd must not be null here.
            cmd.FinishHandler(this, result);
        }

        public void FinishCommandWithFailResult(dravivioDeviceCommand cmd, string errMessage)
        {
            FinishCommandWithResult(cmd, new dravivioDeviceCommandFailResult(errMessage));
        }
        #endregion

        #region values
        public void RecordValue(dravivioAttribute attribute, double value, int priority)
        {
            RecordValue(new dravivioDeviceAttributeValue(this, attribute, value, priority));
        }

        public void RecordValue(dravivioAttribute attribute, double value, ReaderSource source)
        {
            // For example, PowerMeter_Crank gives 99 for any attribute, while HeartRateSensor
            // gives 60 for Power and 100 for HeartRate.
            RecordValue(attribute, value, dravivioDevicePriorities.GetPriorityForReader(source, attribute));
        }

        public void RecordValue(dravivioAttributeValue value)
        {
            var devValue = value as dravivioDeviceAttributeValue;
            // A plain value, or one bound to another device, is rebound to this device; a plain
            // value gets priority 0, and another device's value keeps its priority.
            if (devValue == null || devValue.Device != this)
            {
                devValue = new dravivioDeviceAttributeValue(this, value.Attribute, value.Value, devValue?.Priority ?? 0);
            }
            lock (values)
            {
                values[devValue.Attribute] = devValue;
            }
            // Raised after the lock is released.
            CallEvent(_NewValue, devValue);
        }

        public void RecordValues(dravivioAttributeValue[] newValues, ReaderSource source)
        {
            // Null entries are skipped, but the array itself must not be null. Each value takes
            // the priority of the source, not any priority it carried.
            foreach (var value in newValues)
            {
                if (value != null)
                {
                    RecordValue(value.Attribute, value.Value, source);
                }
            }
        }

        public dravivioDeviceAttributeValue[] CurrentValues
        {
            get
            {
                lock (values)
                {
                    // A copy, so callers can enumerate it while new values are recorded.
                    return values.Values.ToArray();
                }
            }
        }

        public dravivioDeviceAttributeValue GetCurrectValueByAttribute(dravivioAttribute attribute)
        {
            lock (values)
            {
                // Null for an attribute that was never recorded.
                return values.GetValueOrDefault(attribute);
            }
        }
        #endregion

        public override string ToString()
        {
            // Falls back to the type name when no device info is set.
            return devInfo?.ToString() ?? GetType().Name;
        }
    }
}
