/*
 * Drives power-meter calibration and setup commands on one device and reports their outcome
 * through events. The constructor checks manual-zero support synchronously and starts asynchronous
 * queries for auto-zero support and state. Each incoming device value retries those queries while
 * the state is still UNKNOWN. The set operations (manual zero, auto zero, crank length) and the
 * crank-length read each keep their command in a field while in flight, allowing one of each at a
 * time. Each finish handler clears its field before raising the matching event with the device, a
 * success flag and any error message.
 */
using alroVel.Device.Command;
using System;

namespace alroVel.Device.Controller
{
    public class dravivioDevicePowerMeterController : dravivioDeviceController
    {
        /// <summary>
        /// UNKNOWN until a query answers; NOT_SUPPORTED comes only from a false auto-zero support
        /// reply, and it then blocks BeginSetAutoZero.
        /// </summary>
        public enum dravivioDevicePowerMeterAutoZeroStatus
        {
            ON,
            OFF,
            NOT_SUPPORTED,
            UNKNOWN
        }

        private dravivioDevicePowerMeterAutoZeroStatus autoZero = dravivioDevicePowerMeterAutoZeroStatus.UNKNOWN;

        public delegate void dravivioDeviceActionWithResut(dravivioDevice dev, bool success, string resultMessage);

        /// <summary>
        /// Each event wrapper adds and removes handlers on a dravivioWeakEvent field, and handlers
        /// are invoked through CallEvent.
        /// </summary>
        public event dravivioDevicePowerMeterController.dravivioDeviceActionWithResut onManualZeroSetupFinished
        {
            add
            {
                this._onManualZeroSetupFinished += value;
            }
            remove
            {
                this._onManualZeroSetupFinished -= value;
            }
        }

        public event dravivioDevicePowerMeterController.dravivioDeviceActionWithResut OnCrankLengthSetFinished
        {
            add
            {
                this._onCrankLengthSetFinished += value;
            }
            remove
            {
                this._onCrankLengthSetFinished -= value;
            }
        }

        public event dravivioDevicePowerMeterController.dravivioDeviceActionWithResut OnCrankLengthGetFinished
        {
            add
            {
                this._onCrankLengthGetFinished += value;
            }
            remove
            {
                this._onCrankLengthGetFinished -= value;
            }
        }

        public event DeviceAction onAutoZeroSetFail
        {
            add
            {
                this._onAutoZeroSetFail += value;
            }
            remove
            {
                this._onAutoZeroSetFail -= value;
            }
        }

        public event DeviceAction onAutoZeroSetSuccess
        {
            add
            {
                this._onAutoZeroSetSuccess += value;
            }
            remove
            {
                this._onAutoZeroSetSuccess -= value;
            }
        }

        public event DeviceAction onAutoZeroStatusChanged
        {
            add
            {
                this._onAutoZeroStatusChanged += value;
            }
            remove
            {
                this._onAutoZeroStatusChanged -= value;
            }
        }

        /// <summary>
        /// Set from a successful crank-length read or from the value that a successful set sent; 0
        /// until then.
        /// </summary>
        public float CrankLength { get; private set; }

        /// <summary>
        /// Returns false without sending when a manual zero is already running or base.ValidDevice
        /// is false. If StartOnDevice fails, the field is cleared so a later call can try again.
        /// True means only that the command started; the outcome arrives in
        /// onManualZeroSetupFinished.
        /// </summary>
        public bool BeginSetManualZero()
        {
            if (this.cmdSetManualZero != null)
            {
                return false;
            }
            if (!base.ValidDevice)
            {
                return false;
            }
            this.cmdSetManualZero = new dravivioDeviceCommand(dravivioDeviceCommandType.SetManualZero);
            this.cmdSetManualZero.onFinish += new dravivioDeviceCommandAction(this.cmdSetManualZero_onFinish);
            if (!this.cmdSetManualZero.StartOnDevice(this.device))
            {
                this.cmdSetManualZero = null;
                return false;
            }
            return true;
        }

        public bool BeginSetCrankLength(float leghthInMilimeters)
        {
            if (this.cmdSetCrankLength != null)
            {
                return false;
            }
            if (!base.ValidDevice)
            {
                return false;
            }
            // The length travels as the command's Parameter, which the finish handler reads back
            // to update CrankLength.
            this.cmdSetCrankLength = new dravivioDeviceCommand<float>(dravivioDeviceCommandType.SetCrankLength, leghthInMilimeters);
            this.cmdSetCrankLength.onFinish += new dravivioDeviceCommandAction(this.cmdSetCrankLength_onFinish);
            if (!this.cmdSetCrankLength.StartOnDevice(this.device))
            {
                this.cmdSetCrankLength = null;
                return false;
            }
            return true;
        }

        public bool OperationInProgress
        {
            get
            {
                // The auto-zero support and status queries are not counted here.
                return this.cmdSetAutoZero != null || this.cmdSetManualZero != null || this.cmdSetCrankLength != null || this.cmdGetCrankLength != null;
            }
        }

        private void cmdSetCrankLength_onFinish(dravivioDevice dev, dravivioDeviceCommand cmd)
        {
            if (cmd.Result.Success)
            {
                // The parameter must be read before the field is cleared; the field is cleared
                // before the event so a handler can start a new set.
                this.CrankLength = (float)this.cmdSetCrankLength.Parameter;
                this.cmdSetCrankLength = null;
                CallEvent(this._onCrankLengthSetFinished, new object[]
                {
                    dev,
                    cmd.Result.Success,
                    null
                });
                return;
            }
            this.cmdSetCrankLength = null;
            // A failure result of the fail type supplies the error message; any other failure is
            // reported with a null message.
            dravivioDeviceCommandFailResult dravivioDeviceCommandFailResult = cmd.Result as dravivioDeviceCommandFailResult;
            if (dravivioDeviceCommandFailResult != null)
            {
                CallEvent(this._onCrankLengthSetFinished, new object[]
                {
                    dev,
                    false,
                    dravivioDeviceCommandFailResult.ErrorMessage
                });
                return;
            }
            CallEvent(this._onCrankLengthSetFinished, new object[]
            {
                dev,
                false,
                null
            });
        }

        private void cmdSetManualZero_onFinish(dravivioDevice dev, dravivioDeviceCommand cmd)
        {
            // Cleared first, so handlers of the finish event may call BeginSetManualZero again.
            this.cmdSetManualZero = null;
            if (cmd.Result.Success)
            {
                CallEvent(this._onManualZeroSetupFinished, new object[]
                {
                    dev,
                    cmd.Result.Success,
                    null
                });
                return;
            }
            dravivioDeviceCommandFailResult dravivioDeviceCommandFailResult = cmd.Result as dravivioDeviceCommandFailResult;
            if (dravivioDeviceCommandFailResult != null)
            {
                CallEvent(this._onManualZeroSetupFinished, new object[]
                {
                    dev,
                    false,
                    dravivioDeviceCommandFailResult.ErrorMessage
                });
                return;
            }
            CallEvent(this._onManualZeroSetupFinished, new object[]
            {
                dev,
                false,
                null
            });
        }

        public bool BeginSetAutoZero(bool newAutoZero)
        {
            if (this.cmdSetAutoZero != null)
            {
                return false;
            }
            if (!base.ValidDevice)
            {
                return false;
            }
            // UNKNOWN does not block here, so a set may be sent before the support query has
            // answered.
            if (autoZero == dravivioDevicePowerMeterAutoZeroStatus.NOT_SUPPORTED)
            {
                return false;
            }
            this.cmdSetAutoZero = new dravivioDeviceCommand<bool>(dravivioDeviceCommandType.SetAutoZero, newAutoZero);
            this.cmdSetAutoZero.onFinish += new dravivioDeviceCommandAction(this.cmdSetAutoZero_onFinish);
            if (!this.cmdSetAutoZero.StartOnDevice(this.device))
            {
                this.cmdSetAutoZero = null;
                return false;
            }
            return true;
        }

        private void cmdSetAutoZero_onFinish(dravivioDevice dev, dravivioDeviceCommand cmd)
        {
            this.cmdSetAutoZero = null;
            if (cmd.Result.Success)
            {
                // The new state comes from the requested value, not a fresh read, and
                // status-changed fires after success even when the state did not change.
                this.autoZero = (bool)cmd.Parameter ? dravivioDevicePowerMeterAutoZeroStatus.ON : dravivioDevicePowerMeterAutoZeroStatus.OFF;
                base.CallEvent(this._onAutoZeroSetSuccess, new object[]
                {
                    dev
                });
                base.CallEvent(this._onAutoZeroStatusChanged, new object[]
                {
                    dev
                });
                return;
            }
            // On failure the stored state is left as it was and only the fail event fires.
            base.CallEvent(this._onAutoZeroSetFail, new object[]
            {
                dev
            });
        }

        public bool SupportCrankLength
        {
            get
            {
                // False until a crank-length read succeeds.
                return this.supportCrankLength;
            }
        }

        public bool SupportManualZero
        {
            get
            {
                return this.supportManualZero;
            }
        }

        public dravivioDevicePowerMeterAutoZeroStatus AutoZeroStatus
        {
            get
            {
                return this.autoZero;
            }
        }

        public override void Dispose()
        {
            if (this.device != null)
            {
                // Unhooks the NewValue handler so the device no longer calls back into this
                // controller.
                this.device.NewValue -= new dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction(this.device_NewValue);
                this.device = null;
            }
            base.Dispose();
        }

        public dravivioDevicePowerMeterController(dravivioDevice device) : base(device)
        {
            // A device without SetManualZeroSupport gets no subscription and no queries, and the
            // device field is nulled, which StartCrankLegthRequest and Dispose treat as no device.
            if (!device.SupportCommandType(dravivioDeviceCommandType.SetManualZeroSupport))
            {
                this.device = null;
                return;
            }
            // Subscribed before the queries so that values arriving while they run can retry any
            // query that fails to start.
            device.NewValue += new dravivioDeviceAttributeValue.dravivioDeviceAttributeValueAction(this.device_NewValue);
            dravivioDeviceCommand dravivioDeviceCommand = new dravivioDeviceCommand(dravivioDeviceCommandType.SetManualZeroSupport);
            // A zero timeout is passed; a null result counts as no manual-zero support, as does
            // any unsuccessful one, and a successful ReturnedValue is unboxed as bool.
            dravivioDeviceCommandResult dravivioDeviceCommandResult = dravivioDeviceCommand.StartOnDeviceSynchronously(device, TimeSpan.Zero);
            if (dravivioDeviceCommandResult != null)
            {
                this.supportManualZero = (dravivioDeviceCommandResult.Success && (bool)dravivioDeviceCommandResult.ReturnedValue);
            }
            else
            {
                this.supportManualZero = false;
            }
            cmdGetAutoZeroSupport = new dravivioDeviceCommand(dravivioDeviceCommandType.GetAutoZeroSupport);
            this.cmdGetAutoZeroSupport.onFinish += new dravivioDeviceCommandAction(this.cmdGetAutoZeroSupport_onFinish);
            // If a query cannot start, its field is set back to null, which lets device_NewValue
            // retry it.
            if (!this.cmdGetAutoZeroSupport.StartOnDevice(device))
            {
                this.cmdGetAutoZeroSupport = null;
            }
            this.cmdGetAutoZeroStatus = new dravivioDeviceCommand(dravivioDeviceCommandType.GetAutoZero);
            this.cmdGetAutoZeroStatus.onFinish += new dravivioDeviceCommandAction(this.cmdGetAutoZeroStatus_onFinish);
            if (!this.cmdGetAutoZeroStatus.StartOnDevice(device))
            {
                this.cmdGetAutoZeroStatus = null;
            }
        }

        public void StartCrankLegthRequest()
        {
            // Crank length is requested only when manual zero is supported and the device accepts
            // GetCrankLength. Otherwise, or if the command cannot start, crank length is marked
            // unsupported. The result arrives through OnCrankLengthGetFinished.
            if (this.device == null || !this.supportManualZero || !this.device.SupportCommandType(dravivioDeviceCommandType.GetCrankLength))
            {
                this.supportCrankLength = false;
                return;
            }
            this.cmdGetCrankLength = new dravivioDeviceCommand(dravivioDeviceCommandType.GetCrankLength);
            this.cmdGetCrankLength.onFinish += new dravivioDeviceCommandAction(this.CmdGetCrankLength_onFinish);
            if (!this.cmdGetCrankLength.StartOnDevice(this.device))
            {
                this.supportCrankLength = false;
                this.cmdGetCrankLength = null;
            }
        }

        private void CmdGetCrankLength_onFinish(dravivioDevice dev, dravivioDeviceCommand cmd)
        {
            this.cmdGetCrankLength = null;
            // A failed read reports through the event but leaves supportCrankLength and
            // CrankLength as they were.
            if (cmd.Result.Success)
            {
                // ReturnedValue must be a boxed float for this cast.
                this.CrankLength = (float)cmd.Result.ReturnedValue;
                this.supportCrankLength = true;
                CallEvent(this._onCrankLengthGetFinished, new object[]
                {
                    dev,
                    cmd.Result.Success,
                    null
                });
                return;
            }
            dravivioDeviceCommandFailResult dravivioDeviceCommandFailResult = cmd.Result as dravivioDeviceCommandFailResult;
            if (dravivioDeviceCommandFailResult != null)
            {
                CallEvent(this._onCrankLengthGetFinished, new object[]
                {
                    dev,
                    false,
                    dravivioDeviceCommandFailResult.ErrorMessage
                });
                return;
            }
            CallEvent(this._onCrankLengthGetFinished, new object[]
            {
                dev,
                false,
                null
            });
        }

        private void cmdGetAutoZeroStatus_onFinish(dravivioDevice dev, dravivioDeviceCommand cmd)
        {
            this.cmdGetAutoZeroStatus = null;
            // A failed status query leaves the state as it is; while it stays UNKNOWN, the next
            // device value retries.
            if (!cmd.Result.Success)
            {
                return;
            }
            // A successful reply is read as a bool, with true meaning ON and false meaning OFF;
            // the event fires only when the stored state actually changes.
            dravivioDevicePowerMeterAutoZeroStatus autoZeroStatus = (bool)cmd.Result.ReturnedValue ? dravivioDevicePowerMeterAutoZeroStatus.ON : dravivioDevicePowerMeterAutoZeroStatus.OFF;
            if (this.autoZero != autoZeroStatus)
            {
                this.autoZero = autoZeroStatus;
                CallEvent(this._onAutoZeroStatusChanged, new object[]
                {
                    dev
                });
            }
        }

        private void cmdGetAutoZeroSupport_onFinish(dravivioDevice dev, dravivioDeviceCommand cmd)
        {
            this.cmdGetAutoZeroSupport = null;
            if (!cmd.Result.Success)
            {
                return;
            }
            // Only a false reply changes anything; a true reply leaves the state for the status
            // query to fill in.
            if (!(bool)cmd.Result.ReturnedValue)
            {
                this.autoZero = dravivioDevicePowerMeterAutoZeroStatus.NOT_SUPPORTED;
                CallEvent(this._onAutoZeroStatusChanged, new object[]
                {
                    dev
                });
            }
        }

        /// <summary>
        /// Each new device value restarts whichever of the two auto-zero queries is not already in
        /// flight, as long as the state is still UNKNOWN; after ON, OFF or NOT_SUPPORTED this
        /// handler sends no more queries.
        /// </summary>
        private void device_NewValue(dravivioDeviceAttributeValue val)
        {
            if (this.device == null)
            {
                return;
            }
            if (this.autoZero == dravivioDevicePowerMeterAutoZeroStatus.UNKNOWN && this.cmdGetAutoZeroSupport == null)
            {
                this.cmdGetAutoZeroSupport = new dravivioDeviceCommand(dravivioDeviceCommandType.GetAutoZeroSupport);
                this.cmdGetAutoZeroSupport.onFinish += new dravivioDeviceCommandAction(this.cmdGetAutoZeroSupport_onFinish);
                if (!this.cmdGetAutoZeroSupport.StartOnDevice(this.device))
                {
                    this.cmdGetAutoZeroSupport = null;
                }
            }
            if (this.autoZero == dravivioDevicePowerMeterAutoZeroStatus.UNKNOWN && this.cmdGetAutoZeroStatus == null)
            {
                this.cmdGetAutoZeroStatus = new dravivioDeviceCommand(dravivioDeviceCommandType.GetAutoZero);
                this.cmdGetAutoZeroStatus.onFinish += new dravivioDeviceCommandAction(this.cmdGetAutoZeroStatus_onFinish);
                if (!this.cmdGetAutoZeroStatus.StartOnDevice(this.device))
                {
                    this.cmdGetAutoZeroStatus = null;
                }
            }
        }

        private dravivioWeakEvent<DeviceAction> _onAutoZeroSetFail;

        private dravivioWeakEvent<DeviceAction> _onAutoZeroSetSuccess;

        private dravivioWeakEvent<DeviceAction> _onAutoZeroStatusChanged;

        /// <summary>
        /// A command field is non-null only while that command is in flight; the Begin methods and
        /// OperationInProgress use this as the busy flag.
        /// </summary>
        private dravivioDeviceCommand cmdGetAutoZeroSupport;

        private dravivioDeviceCommand cmdGetAutoZeroStatus;

        private dravivioDeviceCommand cmdSetAutoZero;

        private dravivioDeviceCommand cmdSetManualZero;

        private dravivioDeviceCommand cmdGetCrankLength;

        private dravivioDeviceCommand cmdSetCrankLength;

        /// <summary>
        /// Set once in the constructor from the synchronous support query; it also gates
        /// StartCrankLegthRequest.
        /// </summary>
        private bool supportManualZero = false;

        private bool supportCrankLength = false;

        private dravivioWeakEvent<dravivioDevicePowerMeterController.dravivioDeviceActionWithResut> _onManualZeroSetupFinished;

        private dravivioWeakEvent<dravivioDevicePowerMeterController.dravivioDeviceActionWithResut> _onCrankLengthSetFinished;

        private dravivioWeakEvent<dravivioDevicePowerMeterController.dravivioDeviceActionWithResut> _onCrankLengthGetFinished;
    }
}
