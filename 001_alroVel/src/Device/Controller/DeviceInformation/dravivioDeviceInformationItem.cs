/*
 * Fetches one piece of device information with a single device command and keeps its result for
 * display. The constructor maps the information type to a command type. RefreshFromDevice runs
 * that command and hands the result to ResultProcessing, which subclasses override to fill
 * displayItems. Accessible turns true only after a successful result has produced displayItems,
 * and from then on refreshes do nothing.
 */
using alroVel.Device.Command;
using System;
using System.Threading.Tasks;

namespace alroVel.Device.Controller.DeviceInformation
{
    public class dravivioDeviceInformationItem
    {
        public dravivioDeviceInformationType Type { get; protected set; }

        public virtual bool Accessible
        {
            get
            {
                return this.cmdResult != null && this.displayItems != null && this.cmdResult.Success;
            }
        }

        /// <summary>
        /// True while a command from RefreshFromDevice exists and has not finished.
        /// </summary>
        public bool RefreshInProgress
        {
            get
            {
                return this.cmd != null && !this.cmd.Finished;
            }
        }

        public dravivioDeviceInformationDisplayItem[] UserReadableValues
        {
            get
            {
                return this.displayItems;
            }
        }

        /// <summary>
        /// Types without a case in the constructor switch keep this GetAutoZero command.
        /// </summary>
        private dravivioDeviceCommandType commandType = dravivioDeviceCommandType.GetAutoZero;

        public dravivioDeviceInformationItem(dravivioDeviceInformationType type)
        {
            this.Type = type;
            switch (type)
            {
                case dravivioDeviceInformationType.Battery_Status:
                    this.commandType = dravivioDeviceCommandType.GetBatteryStatus;
                    return;
                case dravivioDeviceInformationType.Manufacturer_Name:
                    this.commandType = dravivioDeviceCommandType.GetManufacturerName;
                    return;
                case dravivioDeviceInformationType.Firmware_Revision:
                    this.commandType = dravivioDeviceCommandType.GetFirmwareRevision;
                    return;
                case dravivioDeviceInformationType.PnP_ID:
                    this.commandType = dravivioDeviceCommandType.GetPnP_ID;
                    return;
                case dravivioDeviceInformationType.Hardware_Revision:
                    this.commandType = dravivioDeviceCommandType.GetHardwareRevision;
                    return;
                case dravivioDeviceInformationType.Software_Revision:
                    this.commandType = dravivioDeviceCommandType.GetSoftwareRevision;
                    return;
                case dravivioDeviceInformationType.BDA:
                    this.commandType = dravivioDeviceCommandType.GetBDA;
                    return;
                case dravivioDeviceInformationType.Serial_Number:
                    this.commandType = dravivioDeviceCommandType.GetSerialNumber;
                    return;
                case dravivioDeviceInformationType.Model_Number:
                    this.commandType = dravivioDeviceCommandType.GetModelNumber;
                    return;
                case dravivioDeviceInformationType.Sensor_Location:
                    this.commandType = dravivioDeviceCommandType.GetSensorLocation;
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Returns a task that has not been started, so the caller must Start it; the work inside
        /// blocks on the command with a one-second timeout.
        /// </summary>
        public Task RefreshFromDevice(dravivioDevice dev)
        {
            return new Task(delegate()
            {
                // Once an item is Accessible its value is kept and no command is sent again; a
                // device that is not connected leaves everything unchanged.
                if (this.Accessible)
                {
                    return;
                }
                if (dev.ConnectionStatus != dravivioDeviceConnectionStatus.CONNECTED)
                {
                    return;
                }
                this.cmd = new dravivioDeviceCommand(this.commandType);
                this.cmd.StartOnDeviceSynchronously(dev, TimeSpan.FromSeconds(1.0));
                // cmdResult is assigned before ResultProcessing, so overrides that read the field
                // instead of their parameter see the same result.
                this.cmdResult = this.cmd.Result;
                ResultProcessing(this.cmdResult);
            });
        }

        protected virtual void ResultProcessing(dravivioDeviceCommandResult result)
        {
            if (result == null || !result.Success)
            {
                return;
            }
            // The base display is the returned value's ToString, shown as is.
            this.displayItems = new dravivioDeviceInformationDisplayItem[]
            {
                new dravivioDeviceInformationDisplayItem(this.Type, this.cmdResult.ReturnedValue.ToString())
            };
        }

        protected dravivioDeviceCommandResult cmdResult;

        protected dravivioDeviceInformationDisplayItem[] displayItems;

        private dravivioDeviceCommand cmd;
    }
}
