/*
 * Drives a serial-connected fitness trainer over a line-based ASCII protocol in which every
 * command and reply ends with CR LF. The periodic DoRoutine acts as a handshake state machine:
 * while not connected it keeps sending a probe (CM, CA, ID or KI), and ReceiveData splits incoming
 * bytes into packets that PacketInput uses to advance the internal status until the device's type,
 * ID and name are known. Once connected, CyclingRoutine polls the device and resends the target
 * power set through StartCommand. CyclingInput parses the tab-separated replies into cadence,
 * heart rate and a smoothed power value, and turns button bits and power changes made on the
 * console into remote-control events. The routine and the parser share the fields pacST,
 * waitForWatConfirm, confirmedWat and resistanceWat. In BLE mode without redirection, the class
 * also drives the console's digit displays and button lights with TI-prefixed commands.
 */
#define Debug
#define Trace

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using alroVel.Device.Command;
using alroVel.User.Bike;

namespace alroVel.Device.COM.KETTLER
{
    public class dravivioDeviceComKettler : dravivioDeviceCom, dravivioIDeviceRemoteControl, dravivioIDeviceTrainingController
    {
        /// <summary>
        /// Backing store for OnRemoteControlAction. CyclingInput raises it through CallEvent for
        /// button presses and for each 5 W step of a power change made on the console.
        /// </summary>
        protected dravivioWeakEvent<RemoteControlAction> _onRemoteControlAction;

        /// <summary>
        /// Largest rise of watEffect per second of elapsed time. Because elapsed is capped at 1 s,
        /// one parsed packet raises the smoothed power by at most 40 W.
        /// </summary>
        const int WATT_EFFECT_UP_SPEED = 40;
        /// <summary>
        /// Largest fall of watEffect per second. One parsed packet can lower it by at most 50 W.
        /// </summary>
        const int WATT_EFFECT_DOWN_SPEED = 50;

        /// <summary>
        /// Set by CyclingInput when the first reply after the BLE open sequence contains ERROR.
        /// From then on BLETrainer is false, so this instance uses the serial-style path: 200 ms
        /// period, ST/ES1 polling and no display writes.
        /// </summary>
        bool bleRedirected = false;
        /// <summary>
        /// 0 until a handshake completes, then 1 if it succeeded with the 9600 baud method or 2
        /// with the 57600 baud method. While it is 0, OpenCom alternates the method on every open,
        /// and a 5 second silence during searching closes the port.
        /// </summary>
        int ergoNewState;
        /// <summary>
        /// True selects the 57600 baud method. With it, OpenCom skips the RS write and a serial
        /// Connecting pass jumps straight to TypeSearching without the CM exchange.
        /// </summary>
        bool ergoNewStateSwitch;
        /// <summary>
        /// Last gear reported by Gears_SelectedGearChanged. It is shown on the BLE display for 3
        /// seconds after each change.
        /// </summary>
        dravivioGear gear;
        /// <summary>
        /// The BLE display init sequence in CyclingRoutine runs only while this is 0.
        /// ApplyConnectionStatus sets it to 1, so a connection applied that way skips the sequence.
        /// </summary>
        int initCounter;
        /// <summary>
        /// Last accepted cadence. GetCadencePowerPerc uses it to scale power, and below 10 it
        /// forces the smoothed power to 0.
        /// </summary>
        int lastCadence;
        /// <summary>
        /// Light state last written by LightButtons(bool, bool). A request for the same state
        /// returns without writing anything.
        /// </summary>
        bool LightOn = false;
        string nativeName;
        /// <summary>
        /// Armed by OpenCom in BLE mode and cleared by the first 6-character packet. While it is
        /// set, an ERROR reply marks the port as redirected.
        /// </summary>
        bool redirectCheck;
        string resistanceText;
        /// <summary>
        /// Counts ACK or RUN replies while Connecting. The fourth one moves the handshake on to
        /// TypeSearching.
        /// </summary>
        int startMsgCounter;
        /// <summary>
        /// When true in serial mode, CyclingInput ignores console power readings until the device
        /// reports lastSetWat. This keeps the power command just sent from being mistaken for a
        /// manual change.
        /// </summary>
        bool waitForWatConfirm = false;

        /// <summary>
        /// CR LF. KettlerWrite appends it to every command, and ReceiveData uses it as the main
        /// packet delimiter.
        /// </summary>
        readonly string EndString = Encoding.ASCII.GetString(new byte[] { (byte)13, (byte)10 });
        /// <summary>
        /// Time of the last CM keep-alive. CyclingRoutine sends another once more than 30 seconds
        /// have passed, or if the clock went backwards.
        /// </summary>
        DateTime cmLastSend = DateTime.Now;
        string commBuffer = "";
        /// <summary>
        /// Time of the last pass made while not connected. DoRoutine uses it to allow at most one
        /// such pass per second.
        /// </summary>
        DateTime conenctingSend = DateTime.MinValue;
        /// <summary>
        /// Power most recently reported by the device. Int32.MinValue differs from any target, so
        /// CyclingRoutine sends PW on its first resend tick.
        /// </summary>
        int confirmedWat = Int32.MinValue;
        /// <summary>
        /// Digits of the previous 6-character button packet. An event fires only when a digit
        /// differs from the stored one, so holding a button does not repeat it.
        /// </summary>
        int[] gearstate = new int[6];
        /// <summary>
        /// Start of the current connect window. In Connecting, the port is closed once the window
        /// is older than 20 seconds, and the window restarts once it is older than 30.
        /// </summary>
        DateTime lastConnectAttemp = DateTime.MinValue;
        /// <summary>
        /// The last resistanceText seen by the display code. A change restarts the 2 second
        /// resistance display.
        /// </summary>
        string lastDisplayResistanceStr = string.Empty;
        /// <summary>
        /// Time resistanceText last changed. It is shown for 2 seconds after this moment.
        /// </summary>
        DateTime lastDisplayResistanceTimeStamp = DateTime.MinValue;
        /// <summary>
        /// Time of the last gear change. Gears are shown for 3 seconds after this moment.
        /// </summary>
        DateTime lastGearDisplay = DateTime.MinValue;
        /// <summary>
        /// Time the last packet arrived. More than 5 seconds of silence sends the status back into
        /// connecting.
        /// </summary>
        DateTime lastInput = DateTime.MinValue;
        /// <summary>
        /// Value of the last PW command sent. A reading equal to it clears waitForWatConfirm.
        /// </summary>
        int lastSetWat=25;
        /// <summary>
        /// Upper clamp for SetPower. It is 600 for ERGORACE and ERGORACER types and 1000 in BLE
        /// mode.
        /// </summary>
        int maximWat = 1000;
        /// <summary>
        /// Tick counter for CyclingRoutine. PW is resent at 10 ticks on serial ports and at 20 in
        /// BLE mode. Button presses set it to 5 and connecting resets it to 0.
        /// </summary>
        int pacST = 10;
        /// <summary>
        /// Display code for each decimal digit 0 to 9. GetNumberPattern indexes it by digit.
        /// </summary>
        byte[] pattern = new byte[] { 238, 130, 220, 214, 178, 118, 126, 194, 254, 242 };
        /// <summary>
        /// Target power, always a multiple of 5 between 25 and maximWat, set by
        /// StartCommand(SetPower). CyclingRoutine sends it as PW until the device reports it back.
        /// </summary>
        int resistanceWat = 25;

        /// <summary>
        /// Chosen from the type code during TypeSearching. Only cycling runs CyclingRoutine, and
        /// only cycling or walking input is parsed.
        /// </summary>
        dravivioDeviceComKettlerSport sport_type = dravivioDeviceComKettlerSport.cycling;

        /// <summary>
        /// Handshake state. It is finer than the public ConnectionStatus, which collapses every
        /// searching state into Connecting.
        /// </summary>
        dravivioDeviceComKettlerConnectionStatus status = dravivioDeviceComKettlerConnectionStatus.Disconnected;

        /// <summary>
        /// Rolling window of tab-separated fields, kept across packets so a record split over
        /// several packets can still be parsed. It is capped at 100 entries.
        /// </summary>
        List<string> tmpStrs = new List<string>();
        /// <summary>
        /// Smoothed power recorded as the Power attribute. It follows confirmedWat scaled by
        /// cadence, limited to the up and down rates.
        /// </summary>
        float watEffect = 25f;
        /// <summary>
        /// Time of the last smoothing step. MinValue makes the first step use the full 1 second
        /// cap.
        /// </summary>
        DateTime watEffectLastCalc = DateTime.MinValue;

        public dravivioDeviceComKettler()
            : base()
        {
        }

        public dravivioDeviceComKettler(dravivioDeviceComInfoKettler info)
            : base(info)
        {
        }

        public dravivioDeviceComKettler(dravivioDeviceComInfoKettler info, dravivioSerialPort port)
            : base(info, port)
        {
        }

        public event RemoteControlAction OnRemoteControlAction
        {
            add
            {
                _onRemoteControlAction += value;
            }
            remove
            {
                _onRemoteControlAction -= value;
            }
        }


        /// <summary>
        /// Reports the internal handshake state, but only after the base class says the port is
        /// Connected. Type, name and ID searching all count as Connecting.
        /// </summary>
        public override dravivioDeviceConnectionStatus ConnectionStatus
        {
            get
            {
                if (base.ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
                {
                    return base.ConnectionStatus;
                }

                switch (status)
                {
                    case dravivioDeviceComKettlerConnectionStatus.Disconnected:
                        return dravivioDeviceConnectionStatus.Disconnected;

                    case dravivioDeviceComKettlerConnectionStatus.Connecting:
                    case dravivioDeviceComKettlerConnectionStatus.TypeSearching:
                    case dravivioDeviceComKettlerConnectionStatus.TypeNameSearching:
                    case dravivioDeviceComKettlerConnectionStatus.IdSearching:
                        return dravivioDeviceConnectionStatus.Connecting;

                    case dravivioDeviceComKettlerConnectionStatus.Connected:
                        return dravivioDeviceConnectionStatus.Connected;

                    default:
                        return dravivioDeviceConnectionStatus.Disconnected;
                }
            }
        }

        public string ResistanceText
        {
            get
            {
                return this.resistanceText;
            }
            set
            {
                this.resistanceText = value;
            }
        }

        public string TrainingDisplayText { get; set; }

        /// <summary>
        /// True for a BLE port whose trainer has not answered the open probe with ERROR. It selects
        /// the fast 20 ms period, the display writes and the TIKP/ST polling.
        /// </summary>
        private bool BLETrainer
        {
            get
            {
                return mainPort.BLEMode && !bleRedirected;
            }
        }


        /// <summary>
        /// Marks this instance connected using the handshake result of another instance (see
        /// CreateConnectHelperDevice) instead of running its own.
        /// </summary>
        public override void ApplyConnectionStatus(dravivioDevice dev, dravivioSerialPort portFuture)
        {
            base.ApplyConnectionStatus(dev, portFuture);

            ChangeStatus(dravivioDeviceComKettlerConnectionStatus.Connected);
            // pacST starts at 0, so the first PW resend comes a full cycle after connecting.
            // initCounter is set to 1, so CyclingRoutine skips the BLE init display sequence.
            pacST = 0;
            initCounter = 1;

            dravivioDeviceComInfoKettler info = (dravivioDeviceComInfoKettler)DeviceInfo;


            // BLE ports allow up to 1000 W and ERGORACE/ERGORACER types 600 W. Any other type
            // keeps its current limit.
            if (portFuture.BLEMode)
            {
                maximWat = 1000;
            }
            else if (info.KettlerType == dravivioDeviceComKettlerType.ERGORACE || info.KettlerType == dravivioDeviceComKettlerType.ERGORACER)
            {
                maximWat = 600;
            }
        }

        /// <summary>
        /// A helper is built only for a device with a non-empty stored ID, since PacketInput
        /// rejects a device whose ID does not match it. Otherwise null is returned.
        /// </summary>
        public override dravivioDeviceCom CreateConnectHelperDevice(dravivioSerialPort port)
        {
            if (devInfo != null && !(devInfo.DeviceID == null) && !(String.IsNullOrEmpty(devInfo.DeviceID.IDValue)))
            {
                return new dravivioDeviceComKettler((dravivioDeviceComInfoKettler)devInfo, port);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Turns the button lights off on a worker thread because LightButtons sleeps between
        /// writes. It also detaches the gear handler that StartTraining attached.
        /// </summary>
        public void EndTraining()
        {
            Task.Run(() => LightButtons(false, false));

            // The handler is removed only when the settings are a user-defined environment,
            // mirroring the condition in StartTraining.
            if (settings is dravivioDeviceUserDefinedEnvironment)
            {
                ((dravivioDeviceUserDefinedEnvironment)settings).Bike.Gears.SelectedGearChanged -= Gears_SelectedGearChanged;
            }
        }

        /// <summary>
        /// Lights off while paused, on a worker thread. The gear subscription stays in place.
        /// </summary>
        public void PauseTraining()
        {
            Task.Run(() => LightButtons(false, false));
        }

        /// <summary>
        /// Lights back on after a pause, on a worker thread.
        /// </summary>
        public void ResumeTraining()
        {
            Task.Run(() => LightButtons(true, false));
        }

        /// <summary>
        /// Handles a command only after the base class accepts it, and returns true for any
        /// accepted command, including types without a case here.
        /// </summary>
        public override bool StartCommand(dravivioDeviceCommand cmd)
        {
            if (base.StartCommand(cmd))
            {
                switch (cmd.CommandType)
                {
                    case dravivioDeviceCommandType.SetPower:
                        // A SetPower command without a parameter is rejected. It is not finished
                        // with a result.
                        if (cmd.Parameter == null)
                        {
                            return false;
                        }

                        // Clamps to 25..maximWat and then rounds down to a multiple of 5. For
                        // example, 333 becomes 330, 10 becomes 25, and 1200 with a 600 W limit
                        // becomes 600.
                        int watRaw = Math.Min(maximWat, Math.Max((int)cmd.Parameter, 25));
                        int wat = watRaw / 5;
                        wat *= 5;

                        // Only the target is stored here and nothing is written to the port.
                        // CyclingRoutine sends PW on its next resend tick while the reported power
                        // differs.
                        if (wat != resistanceWat)
                        {
                            resistanceWat = wat;
                        }

                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult(true));
                        break;

                    case dravivioDeviceCommandType.GetResistanceControlType:
                        // The trainer is always driven by target power, so the control mode is
                        // reported as PowerControl.
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<dravivioDeviceTrainerControlMode>(true, dravivioDeviceTrainerControlMode.PowerControl));
                        break;

                    case dravivioDeviceCommandType.SupportGearing:
                        FinishCommandWithResult(cmd, new dravivioDeviceCommandResult<bool>(true, true));
                        break;
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Lights on via a worker thread. It also attaches the gear handler so gear changes appear
        /// on the BLE display.
        /// </summary>
        public void StartTraining()
        {
            Task.Run(() => LightButtons(true, false));

            if (settings is dravivioDeviceUserDefinedEnvironment)
            {
                ((dravivioDeviceUserDefinedEnvironment)settings).Bike.Gears.SelectedGearChanged += Gears_SelectedGearChanged;
            }
        }

        /// <summary>
        /// Prefers the name read during TypeNameSearching, then the detected type. The ID is
        /// appended in brackets when present.
        /// </summary>
        public override string ToString()
        {
            if (devInfo == null)
            {
                return $"KETTLER trainer";

            }

            if (!String.IsNullOrEmpty(nativeName))
            {
                if (devInfo.DeviceID != null && !String.IsNullOrEmpty(devInfo.DeviceID.IDValue))
                {
                    return $"KETTLER {nativeName} [{devInfo.DeviceID.IDValue}]";
                }
                else
                {
                    return $"KETTLER {nativeName}";
                }
            }

            dravivioDeviceComInfoKettler info = (dravivioDeviceComInfoKettler)devInfo;
            if (devInfo.DeviceID != null && !String.IsNullOrEmpty(devInfo.DeviceID.IDValue))
            {
                return $"KETTLER {info.KettlerType.ToString()} [{devInfo.DeviceID.IDValue}]";
            }
            else
            {
                return $"KETTLER {info.KettlerType.ToString()}";
            }
        }

        /// <summary>
        /// The internal status is reset before the base closes the port, so listeners get a
        /// ConnectionStatus change if the device was Connected.
        /// </summary>
        protected override void ClosePort()
        {
            ChangeStatus(dravivioDeviceComKettlerConnectionStatus.Disconnected);

            base.ClosePort();
        }

        protected override void DoRoutine()
        {
            // Silence over 20 seconds or a negative span (the clock moved back) restarts the
            // measurement. This way a stale or MinValue lastInput does not trigger the 5 second
            // timeout on the first pass.
            TimeSpan silence = DateTime.Now.Subtract(lastInput);

            if (silence.TotalSeconds > 20 || silence.TotalSeconds < 0)
            {
                lastInput = DateTime.Now;
                silence = TimeSpan.Zero;
            }

            // While not connected, a pass less than one second after the previous one returns at
            // once. This throttles probe commands regardless of RoutinePeriod.
            if (status != dravivioDeviceComKettlerConnectionStatus.Connected)
            {
                var sinceSent = DateTime.Now.Subtract(conenctingSend);
                if (sinceSent.TotalSeconds > 0 && sinceSent.TotalSeconds < 1)
                {
                    return;
                }

                conenctingSend = DateTime.Now;
            }

            // After 5 seconds without input, a searching state closes the port only while no
            // method has ever worked (ergoNewState 0), so the next open tries the other baud rate.
            // A connected device drops back to Connecting and redoes the handshake.
            if (silence.TotalSeconds > 5)
            {
                switch (status)
                {
                    case dravivioDeviceComKettlerConnectionStatus.IdSearching:
                    case dravivioDeviceComKettlerConnectionStatus.TypeNameSearching:
                    case dravivioDeviceComKettlerConnectionStatus.TypeSearching:
                        if (ergoNewState == 0)
                        {
                            ClosePort();
                        }

                        break;

                    case dravivioDeviceComKettlerConnectionStatus.Connected:
                        ChangeStatus(dravivioDeviceComKettlerConnectionStatus.Connecting);
                        break;
                }
            }

            // The connected polling interval is 20 ms in BLE mode and 200 ms on serial ports.
            // Every other state runs once per second.
            if (BLETrainer)
            {
                RoutinePeriod = (status == dravivioDeviceComKettlerConnectionStatus.Connected) ? 20 : 1000;
            }
            else
            {
                RoutinePeriod = (status == dravivioDeviceComKettlerConnectionStatus.Connected) ? 200 : 1000;
            }

            switch (status)
            {
                case dravivioDeviceComKettlerConnectionStatus.Connecting:

                    // With the 57600 baud method on a serial port, no CM exchange is needed, so
                    // type detection starts directly.
                    if (ergoNewStateSwitch && !BLETrainer)
                    {
                        ChangeStatus(dravivioDeviceComKettlerConnectionStatus.TypeSearching);
                        return;
                    }

                    // A window older than 30 seconds or in the future restarts at zero. For
                    // example, in serial mode "CM " is sent on each pass from 5 to 20 seconds into
                    // the window, and after 20 seconds the port is closed.
                    TimeSpan sinceAttemp = DateTime.Now.Subtract(lastConnectAttemp);

                    if (sinceAttemp.TotalSeconds < 0 || sinceAttemp.TotalSeconds > 30)
                    {
                        lastConnectAttemp = DateTime.Now;
                        sinceAttemp = TimeSpan.Zero;
                    }

                    if (sinceAttemp.TotalSeconds > 20)
                    {
                        ClosePort();
                    }
                    else
                    {
                        if (BLETrainer)
                        {
                            // BLE ports start probing after 2 seconds; note that the BLE command
                            // has no trailing space.
                            if (sinceAttemp.TotalSeconds > 2)
                            {
                                KettlerWrite("CM");
                            }
                        }
                        else
                        {
                            if (sinceAttemp.TotalSeconds > 5)
                            {
                                KettlerWrite("CM ");
                            }
                        }
                    }

                    break;

                // Each searching state resends its query once per second until PacketInput
                // receives a reply and moves the status on.
                case dravivioDeviceComKettlerConnectionStatus.TypeSearching:
                    KettlerWrite("CA");
                    break;

                case dravivioDeviceComKettlerConnectionStatus.IdSearching:
                    KettlerWrite("ID");
                    break;

                case dravivioDeviceComKettlerConnectionStatus.TypeNameSearching:
                    KettlerWrite("KI");
                    break;

                case dravivioDeviceComKettlerConnectionStatus.Connected:
                    // Only cycling machines are polled. Other sport types stay connected without
                    // traffic until the 5 second silence check fires.
                    if (sport_type == dravivioDeviceComKettlerSport.cycling)
                    {
                        CyclingRoutine();
                    }

                    break;
            }
        }

        /// <summary>
        /// Stores the new state. Property and event notifications are raised only on transitions
        /// into or out of Connected; moves between searching states are silent.
        /// </summary>
        protected void ChangeStatus(dravivioDeviceComKettlerConnectionStatus nSTatus)
        {
            if (status == nSTatus)
            {
                return;
            }

            dravivioDeviceComKettlerConnectionStatus oldStatus = status;
            status = nSTatus;

            if (status == dravivioDeviceComKettlerConnectionStatus.Connected || oldStatus == dravivioDeviceComKettlerConnectionStatus.Connected)
            {
                OnPropertyChanged(nameof(ConnectionStatus));
                CallEvent(_ConnectionStatusChanged, this);
            }
        }

        /// <summary>
        /// Chooses the baud rate before opening the port. While no method has worked yet, each open
        /// alternates between them: for a device without a stored ID, the first open uses 57600,
        /// the next 9600, and so on.
        /// </summary>
        protected override bool OpenCom()
        {
            try
            {
                waitForWatConfirm = false;

                // ergoNewState 1 or 2 fixes the method that worked last time instead of
                // alternating.
                if (ergoNewState == 0)
                {
                    ergoNewStateSwitch = !ergoNewStateSwitch;
                }
                else if (ergoNewState == 1)
                {
                    ergoNewStateSwitch = false;
                }
                else
                {
                    ergoNewStateSwitch = true;
                }

                dravivioDeviceComInfoKettler info = null;
                if (devInfo != null)
                {
                    info = devInfo as dravivioDeviceComInfoKettler;
                }

                // BLE ports always run at 19200 baud, and ergoNewStateSwitch keeps the value
                // chosen above.
                if (mainPort.BLEMode)
                {
                    MainPort.internalPort.BaudRate = 19200;
                }
                else
                {
                    if (info == null || info.DeviceID == null || String.IsNullOrEmpty(info.DeviceID.IDValue))
                    {
                        if (ergoNewStateSwitch)
                        {
                            mainPort.internalPort.BaudRate = 57600;
                        }
                        else
                        {
                            mainPort.internalPort.BaudRate = 9600;
                        }
                    }
                    else
                    {
                        // A known device uses the method saved with its info when it last
                        // connected. This overrides the alternation above.
                        ergoNewStateSwitch = info.ConnectionNewMethod;

                        if (info.ConnectionNewMethod)
                        {
                            mainPort.internalPort.BaudRate = 57600;
                        }
                        else
                        {
                            mainPort.internalPort.BaudRate = 9600;
                        }
                    }
                }


                if (base.OpenCom())
                {
                    try
                    {
                        mainPort.internalPort.RtsEnable = true;
                        mainPort.internalPort.DtrEnable = true;
                    }
                    catch (System.IO.IOException ex)
                    {
                        // a port without modem lines (a pseudo-terminal)
                        CatchComOperationException(ex);
                    }

                    // The old serial method begins with an RS command before probing.
                    if (!ergoNewStateSwitch && !BLETrainer)
                    {
                        KettlerWrite("RS");
                    }

                    ChangeStatus(dravivioDeviceComKettlerConnectionStatus.Connecting);

                    // Arms redirectCheck and writes a fixed binary open sequence. If the reply
                    // contains ERROR, CyclingInput marks the port as redirected.
                    if (BLETrainer)
                    {
                        redirectCheck = true;
                        byte[] data = new byte[] { 2, 0, 1, 1, 0, 18, 229, 147, 208, 179, 189, 147, 24, 230, 235, 63, 41, 38, 152, 69, 62, 76, 255, 59, 3, 31, 240, 2, 0, 90, 16, 34, 0, 0, 3, 188, 0 };
                        mainPort.internalPort.Write(data, 0, data.Length);
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                CatchComOperationException(ex);
                return false;
            }
        }

        /// <summary>
        /// Handles one complete reply line. The current handshake state decides whether the line
        /// advances the handshake or, once connected, carries training data. Any packet refreshes
        /// lastInput, which keeps the silence timeouts in DoRoutine from firing.
        /// </summary>
        protected virtual void PacketInput(string p)
        {
            // A missing info object is created so the detected type, ID and name have somewhere to
            // be stored.
            if (devInfo == null)
            {
                devInfo = new dravivioDeviceComInfoKettler();
            }
            dravivioDeviceComInfoKettler info = (dravivioDeviceComInfoKettler)devInfo;

            lastInput = DateTime.Now;

            if (log.IsDebugEnabled)
            {
                log.Debug($"COM incoming packet:{p}");
            }

            switch (status)
            {
                case dravivioDeviceComKettlerConnectionStatus.Connecting:
                case dravivioDeviceComKettlerConnectionStatus.Disconnected:
                    // Four ACK or RUN replies are needed before type detection, and they need not
                    // arrive in a row.
                    if (p.IndexOf("ACK") > -1 || p.IndexOf("RUN") > -1)
                    {
                        startMsgCounter++;

                        if (startMsgCounter == 4)
                        {
                            startMsgCounter = 0;
                            ChangeStatus(dravivioDeviceComKettlerConnectionStatus.TypeSearching);
                        }
                    }

                    // ERROR also moves on to type detection, right away and with the counter
                    // reset.
                    if (p.IndexOf("ERROR") > -1)
                    {
                        startMsgCounter = 0;
                        ChangeStatus(dravivioDeviceComKettlerConnectionStatus.TypeSearching);
                        return;
                    }

                    break;

                case dravivioDeviceComKettlerConnectionStatus.TypeSearching:
                    int typeID = 0;
                    dravivioDeviceComKettlerType type = dravivioDeviceComKettlerType.UNKNOWN;
                    // Reset before mapping, so any code not listed below is treated as cycling.
                    sport_type = dravivioDeviceComKettlerSport.cycling;

                    // ERROR to the type query marks the OLD type, and the handshake continues with
                    // ID detection.
                    if (p.IndexOf("ERROR") > -1)
                    {
                        type = dravivioDeviceComKettlerType.OLD;
                    }
                    else
                    {
                        // A reply containing '-' (other than "-1") or one that is not an integer
                        // skips straight to ID detection. In that case no type is recorded.
                        if (p.Contains("-") && p.Trim() != "-1")
                        {
                            ChangeStatus(dravivioDeviceComKettlerConnectionStatus.IdSearching);
                            return;
                        }

                        if (!int.TryParse(p, out typeID))
                        {
                            ChangeStatus(dravivioDeviceComKettlerConnectionStatus.IdSearching);
                            return;
                        }

                        // Maps numeric type codes to a model type and sport. A code with no case
                        // leaves the type UNKNOWN. The ERGORACER and ERGORACE codes also lower
                        // maximWat to 600.
                        switch (typeID)
                        {
                            case 4:
                            case 5:
                            case 322:
                            case 999:
                                type = dravivioDeviceComKettlerType.RX1;
                                break;

                            case 600:
                            case 602:
                            case 603:
                                type = dravivioDeviceComKettlerType.X7;
                                break;

                            case 402:
                            case 403:
                                type = dravivioDeviceComKettlerType.AXIOMP2;
                                break;

                            case 101:
                                type = dravivioDeviceComKettlerType.MX1;
                                break;

                            case 601:
                            case 604:
                                type = dravivioDeviceComKettlerType.RX7;
                                break;

                            case 8:
                                type = dravivioDeviceComKettlerType.XTR1;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;

                            case 421:
                            case 621:
                                type = dravivioDeviceComKettlerType.XTR2;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;

                            case 460:
                            case 461:
                            case 462:
                            case 622:
                                type = dravivioDeviceComKettlerType.SynCrossV3;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;

                            case -1:
                                type = dravivioDeviceComKettlerType.XROWE3;
                                sport_type = dravivioDeviceComKettlerSport.rowing;
                                break;

                            case 10:
                            case 205:
                                type = dravivioDeviceComKettlerType.MARATHON;
                                sport_type = dravivioDeviceComKettlerSport.running;
                                break;

                            case 15:
                            case 103:
                                type = dravivioDeviceComKettlerType.BOSTON;
                                sport_type = dravivioDeviceComKettlerSport.running;
                                break;

                            case 2:
                            case 3:
                                type = dravivioDeviceComKettlerType.DX1;
                                break;

                            case 301:
                            case 380:
                                type = dravivioDeviceComKettlerType.ErgoCoach;
                                sport_type = dravivioDeviceComKettlerSport.rowing;
                                break;

                            case 53:
                            case 504:
                                type = dravivioDeviceComKettlerType.X1;
                                break;

                            case 326:
                                type = dravivioDeviceComKettlerType.X3;
                                break;

                            case 506:
                                type = dravivioDeviceComKettlerType.E3;
                                break;

                            case 324:
                                type = dravivioDeviceComKettlerType.X5;
                                break;

                            case 329:
                            case 330:
                                type = dravivioDeviceComKettlerType.E5;
                                break;

                            case 500:
                            case 502:
                                type = dravivioDeviceComKettlerType.EX1;
                                break;

                            case 369:
                                type = dravivioDeviceComKettlerType.ELYX5;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;

                            case 300:
                            case 360:
                            case 363:
                                type = dravivioDeviceComKettlerType.CTR2;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;

                            case 41:
                            case 340:
                            case 341:
                            case 343:
                            case 480:
                                type = dravivioDeviceComKettlerType.ERGORACER;
                                maximWat = 600;
                                break;

                            case 650:
                                type = dravivioDeviceComKettlerType.ERGORACE;
                                maximWat = 600;
                                break;

                            case 365:
                            case 366:
                                type = dravivioDeviceComKettlerType.SATURA;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;

                            case 720:
                                type = dravivioDeviceComKettlerType.ELYX7;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;

                            case 446:
                            case 623:
                            case 624:
                            case 625:
                                type = dravivioDeviceComKettlerType.SATURA_EXT;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;

                            case 660:
                                type = dravivioDeviceComKettlerType.EXT7;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;

                            case 370:
                                type = dravivioDeviceComKettlerType.UNIX_E;
                                sport_type = dravivioDeviceComKettlerSport.walking;
                                break;
                        }
                    }

                    // A new device records the detected type. For a stored device, a known type
                    // that differs means a different machine, so the handshake restarts. UNKNOWN
                    // never causes a mismatch.
                    if (info.DeviceID == null || String.IsNullOrEmpty(info.DeviceID.IDValue))
                    {
                        info.KettlerType = type;
                    }
                    else
                    {
                        if (info.KettlerType != type && type != dravivioDeviceComKettlerType.UNKNOWN)
                        {
                            ChangeStatus(dravivioDeviceComKettlerConnectionStatus.Connecting);
                            startMsgCounter = 0;
                            return;
                        }
                    }

                    ChangeStatus(dravivioDeviceComKettlerConnectionStatus.IdSearching);
                    break;

                case dravivioDeviceComKettlerConnectionStatus.IdSearching:
                    // Spaces and tabs are stripped before the reply is compared with or stored as
                    // the ID.
                    string n = p.Replace(" ", "").Replace("\t", "");

                    // On ERROR the state is kept, and the next DoRoutine pass asks for the ID
                    // again.
                    if (!n.Contains("ERROR"))
                    {
                        if (info.DeviceID == null || String.IsNullOrEmpty(info.DeviceID.IDValue))
                        {
                            info.DeviceID = new dravivioDeviceID() { IDValue = n };
                        }
                        else
                        {
                            // A stored device whose ID does not match is not accepted, and the
                            // handshake starts over.
                            if (info.DeviceID.IDValue != n)
                            {
                                ChangeStatus(dravivioDeviceComKettlerConnectionStatus.Connecting);
                                startMsgCounter = 0;
                                return;
                            }
                        }

                        ChangeStatus(dravivioDeviceComKettlerConnectionStatus.TypeNameSearching);
                    }

                    break;

                case dravivioDeviceComKettlerConnectionStatus.TypeNameSearching:
                    if (!p.Contains("ERROR"))
                    {
                        // With tab-separated replies, the name is taken from the last field.
                        if (p.Contains("\t"))
                        {
                            string[] ns = p.Split('\t');
                            nativeName = ns[ns.Length - 1];
                        }
                        else
                        {
                            nativeName = p;
                        }
                    }

                    // When the code gave no type, the name is searched. Later checks override
                    // earlier ones, so a name containing both "e3" and "race" becomes ERGORACE.
                    if (info.KettlerType == dravivioDeviceComKettlerType.UNKNOWN || info.KettlerType == (dravivioDeviceComKettlerType)0)
                    {
                        dravivioDeviceComKettlerType namedType = info.KettlerType;

                        if (p.ToLower().Contains("e5"))
                        {
                            namedType = dravivioDeviceComKettlerType.E5;
                        }

                        if (p.ToLower().Contains("e3"))
                        {
                            namedType = dravivioDeviceComKettlerType.E3;
                        }

                        if (p.ToLower().Contains("e7"))
                        {
                            namedType = dravivioDeviceComKettlerType.E7;
                        }

                        if (p.ToLower().Contains("race"))
                        {
                            namedType = dravivioDeviceComKettlerType.ERGORACE;
                            maximWat = 600;
                        }

                        info.KettlerType = namedType;
                    }

                    // BLE trainers get a fallback name when none was read, and always the 1000 W
                    // limit.
                    if (BLETrainer)
                    {
                        if (String.IsNullOrEmpty(nativeName))
                        {
                            nativeName = "KETTLER RACER S";
                        }

                        maximWat = 1000;
                    }

                    if (String.IsNullOrEmpty(devInfo.UserDefinedName) && !String.IsNullOrEmpty(nativeName))
                    {
                        devInfo.UserDefinedName = $"KETTLER {nativeName}";
                    }

                    // Records which method worked (2 for 57600 baud, 1 for 9600). OpenCom then
                    // stops alternating, and the 5 second silence check no longer closes the port
                    // while searching.
                    if (ergoNewStateSwitch)
                    {
                        ergoNewState = 2;
                    }
                    else
                    {
                        ergoNewState = 1;
                    }

                    if (null != mainPort)
                    {
                        info.ComPortName = mainPort.PortName;
                    }

                    // Makes sure DeviceID exists for the log line and for later comparisons, even
                    // when ID detection stored nothing.
                    if (info.DeviceID == null)
                    {
                        info.DeviceID = new dravivioDeviceID() { IDValue = "" };
                    }

                    log.Info($"KETTLER connected ID={info.DeviceID.IDValue}");
                    // The working method is saved with the device info so a later open of this
                    // device uses the same baud rate at once.
                    info.ConnectionNewMethod = ergoNewStateSwitch;
                    ChangeStatus(dravivioDeviceComKettlerConnectionStatus.Connected);
                    break;

                // Cycling and walking machines share the same parser. Rowing and running replies
                // are dropped.
                case dravivioDeviceComKettlerConnectionStatus.Connected:
                    switch (sport_type)
                    {
                        case dravivioDeviceComKettlerSport.cycling:
                        case dravivioDeviceComKettlerSport.walking:
                            CyclingInput(p);
                            break;

                        case dravivioDeviceComKettlerSport.rowing:
                        case dravivioDeviceComKettlerSport.running:
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Decodes the bytes as ASCII and appends them to the buffer. Every complete CR LF line is
        /// extracted first, then every LF CR line. A trailing fragment stays buffered for the next
        /// call: for example, "12\r\n34" passes "12" to PacketInput and leaves "34".
        /// </summary>
        protected override void ReceiveData(byte[] data)
        {
            string din = Encoding.ASCII.GetString(data);
            commBuffer += din;

            while (commBuffer.IndexOf(EndString) > -1)
            {
                string data1 = commBuffer.Substring(0, commBuffer.IndexOf(EndString));

                // The +2 skips the two terminator characters. When nothing follows them, the
                // buffer is simply emptied.
                if (commBuffer.IndexOf(EndString) + 2 >= commBuffer.Length)
                {
                    commBuffer = "";
                }
                else
                {
                    commBuffer = commBuffer.Substring(commBuffer.IndexOf(EndString) + 2);
                }

                PacketInput(data1);
            }

            // A line ended with LF CR is found only after no CR LF is left in the buffer.
            while (commBuffer.IndexOf("\n\r") > -1)
            {
                string data1 = commBuffer.Substring(0, commBuffer.IndexOf("\n\r"));

                if (commBuffer.IndexOf("\n\r") + 2 >= commBuffer.Length)
                {
                    commBuffer = "";
                }
                else
                {
                    commBuffer = commBuffer.Substring(commBuffer.IndexOf("\n\r") + 2);
                }

                PacketInput(data1);
            }
        }

        protected override void SetSupportedCommands()
        {
            supportedCommands = new dravivioDeviceCommandType[] { dravivioDeviceCommandType.SetPower, dravivioDeviceCommandType.GetResistanceControlType, dravivioDeviceCommandType.SupportGearing };
        }

        /// <summary>
        /// Parses one connected-mode reply. A 6-character reply carries button state. Anything else
        /// is split on tabs and matched against a record layout anchored on a field that contains
        /// ':'.
        /// </summary>
        private void CyclingInput(string sInput)
        {
            // In BLE mode, an ERROR while the open probe is still unconfirmed switches this
            // instance permanently to the redirected, serial-style behaviour.
            if (sInput.IndexOf("ERROR") > -1)
            {
                if (BLETrainer && redirectCheck)
                {
                    bleRedirected = true;
                }
            }

            // Each character becomes a digit (a non-digit gives 0). Digit 5 bits 1 and 4 mean Left
            // and bits 2 and 8 mean Right; digit 2 bit 4 means Middle, bit 2 Left and bit 8 Right.
            // For example, digit 5 changing from 0 to 5 raises Left twice.
            if (sInput.Length == 6)
            {
                redirectCheck = false;
                int[] g = new int[6];

                for (int i = 0; i < g.Length; i++)
                {
                    int.TryParse(sInput.Substring(i, 1), out g[i]);
                }

                if ((g[5] & 1) > 0 && gearstate[5] != g[5])
                {
                    CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Left);
                    pacST = 5;
                }

                if ((g[5] & 2) > 0 && gearstate[5] != g[5])
                {
                    CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Right);
                    pacST = 5;
                }

                if ((g[5] & 4) > 0 && gearstate[5] != g[5])
                {
                    CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Left);
                    pacST = 5;
                }

                if ((g[5] & 8) > 0 && gearstate[5] != g[5])
                {
                    CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Right);
                    pacST = 5;
                }

                if ((g[2] & 4) > 0 && gearstate[2] != g[2])
                {
                    CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Middle);
                    pacST = 5;
                }

                if ((g[2] & 2) > 0 && gearstate[2] != g[2])
                {
                    CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Left);
                    pacST = 5;
                }

                if ((g[2] & 8) > 0 && gearstate[2] != g[2])
                {
                    CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Right);
                    pacST = 5;
                }

                for (int i = 0; i < g.Length; i++)
                {
                    gearstate[i] = g[i];
                }

                return;
            }

            string[] sParts = sInput.Split('\t');

            // Fields from several packets are appended, and only the latest 100 are kept. This
            // bounds memory when no ':' field ever arrives.
            tmpStrs.AddRange(sParts);

            while (tmpStrs.Count > 100)
            {
                tmpStrs.RemoveAt(0);
            }

            // Repeats until no field with ':' is left. The first such field at index j anchors a
            // record: power is at j-2, cadence at j-5 and heart rate at j-6. For example, with j =
            // 7, power is read from index 5, cadence from 2 and heart rate from 1.
            bool found = true;
            while (found)
            {
                found = false;

                int i = 0;
                // After fields are removed, the foreach is left at once with break and the outer
                // loop starts a fresh enumeration. Changing the list in the middle of the
                // enumeration would throw.
                foreach (var s in tmpStrs)
                {
                    if (s.Contains(":"))
                    {
                        int j = i;

                        i -= 2;

                        if (i >= 0)
                        {
                            string sSpeed = tmpStrs[i];

                            int newWat = 0;
                            if (Int32.TryParse(sSpeed, out newWat))
                            {
                                // On serial ports, a reading different from the last confirmed
                                // power means the rider changed resistance on the console. Each 5
                                // W step becomes one Right (up) or Left (down) event.
                                if (!BLETrainer)
                                {
                                    if (waitForWatConfirm)
                                    {
                                        if (newWat == lastSetWat)
                                        {
                                            waitForWatConfirm = false;
                                        }
                                    }
                                    else
                                    {
                                        if (newWat != confirmedWat)
                                        {
                                            int diff = 0;

                                            // A jump of more than 300 W is treated as wrapping
                                            // past an end of the range. For example, with
                                            // confirmedWat 400 and newWat 30, diff = ((100 - 0) /
                                            // 5 + 5) / 5 = 5 Right events. The reverse case, 30 to
                                            // 400, gives 5 Left events.
                                            if (Math.Abs(newWat - confirmedWat) > 300)
                                            {
                                                if (confirmedWat > 300)
                                                {
                                                    diff = ((100 - (confirmedWat % 100)) / 5 + (newWat - 25)) / 5;

                                                    for (int cc = 0; cc < diff; cc++)
                                                    {
                                                        CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Right);
                                                    }
                                                }
                                                else
                                                {
                                                    diff = ((100 - (newWat % 100)) / 5 + (confirmedWat - 25)) / 5;

                                                    for (int cc = 0; cc < diff; cc++)
                                                    {
                                                        CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Left);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A normal change gives one event per 5 W. For
                                                // example, going from 100 to 115 gives 3 Right
                                                // events.
                                                diff = Math.Abs(newWat - confirmedWat) / 5;

                                                for (int cc = 0; cc < diff; cc++)
                                                {
                                                    if (newWat > confirmedWat)
                                                    {
                                                        CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Right);
                                                    }
                                                    else
                                                    {
                                                        CallEvent(_onRemoteControlAction, this, RemoteControlActionType.Left);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // The confirmed value is updated on every port type.
                                // CyclingRoutine compares it with resistanceWat to decide whether
                                // PW must be resent.
                                confirmedWat = newWat;
                            }
                        }

                        i -= 3;

                        int newCadValue;

                        // Cadence must lie between 0 and 250. Values under 10 are recorded as 0,
                        // which also zeroes the smoothed power below.
                        if (i >= 0 && int.TryParse(tmpStrs[i], out newCadValue) && newCadValue >= 0 && newCadValue <= 250)
                        {
                            if (newCadValue < 10)
                                newCadValue = 0;

                            lastCadence = newCadValue;
                            RecordValue(dravivioAttribute.Cadence, newCadValue, ReaderSource.Kettler);
                        }

                        i -= 1;

                        int newHRValue;

                        // Heart rate is accepted only between 0 and 250. It is recorded without
                        // any other change.
                        if (i >= 0 && int.TryParse(tmpStrs[i], out newHRValue) && newHRValue >= 0 && newHRValue <= 250)
                        {
                            RecordValue(dravivioAttribute.HeartRate, newHRValue, ReaderSource.Kettler);
                        }

                        // Removes the anchor field and everything before it (j + 1 fields), so
                        // each record is consumed once.
                        for (int c = 0; c <= j; c++)
                        {
                            tmpStrs.RemoveAt(0);
                        }

                        // Moves watEffect toward the cadence-scaled reported power at a limited
                        // rate. For example, with confirmedWat 200 and cadence 50, the target is
                        // 200 × 0.75 = 150. From 25, with 0.2 s elapsed, watEffect rises by 8 to
                        // 33.
                        double elapsed = Math.Min(1.0, DateTime.Now.Subtract(watEffectLastCalc).TotalSeconds);

                        float wattToCalc = confirmedWat * GetCadencePowerPerc(lastCadence);

                        if (wattToCalc > watEffect)
                        {
                            if (wattToCalc - watEffect > WATT_EFFECT_UP_SPEED * elapsed)
                            {
                                watEffect += (float)(WATT_EFFECT_UP_SPEED * elapsed);
                            }
                            else
                            {
                                watEffect = wattToCalc;
                            }
                        }
                        else
                        {
                            if (watEffect - wattToCalc > WATT_EFFECT_DOWN_SPEED * elapsed)
                            {
                                watEffect -= (float)(WATT_EFFECT_DOWN_SPEED * elapsed);
                            }
                            else
                            {
                                watEffect = wattToCalc;
                            }
                        }

                        watEffectLastCalc = DateTime.Now;

                        // Below 10 rpm the recorded power is 0. Otherwise it is rounded to whole
                        // watts, and the rounded value carries over into the next step.
                        if (lastCadence < 10)
                        {
                            watEffect = 0;
                        }
                        else
                        {
                            watEffect = (float)Math.Round(watEffect);
                        }

                        RecordValue(dravivioAttribute.Power, watEffect, ReaderSource.Kettler);

                        found = true;
                        break;
                    }
                    else
                    {
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Runs on each connected tick for cycling machines. It sends a CM keep-alive, a one-time
        /// BLE display init, PW resends on a fixed tick cycle, BLE display updates and a status
        /// poll.
        /// </summary>
        private void CyclingRoutine()
        {
            double t = DateTime.Now.Subtract(cmLastSend).TotalSeconds;

            // The CM keep-alive takes the whole tick, and nothing else is sent on that pass.
            if (t < 0 || t > 30)
            {
                KettlerWrite("CM");
                this.cmLastSend = DateTime.Now;
                return;
            }

            // The init sequence plus 50 TILK writes sleep for about 640 ms in total (64 × 10 ms),
            // blocking this pass. It runs once per connection that did not go through
            // ApplyConnectionStatus.
            if (BLETrainer && initCounter == 0)
            {
                InitialSeqence();

                for (int i = 5; i <= 250; i += 5)
                {
                    KettlerWrite("TILK" + i.ToString());
                    Thread.Sleep(10);
                }

                initCounter = 1;
            }

            if (waitForWatConfirm)
            {
                if (resistanceWat < 100)
                {
                    KettlerWrite("PW 0" + resistanceWat);
                }
                else
                {
                    KettlerWrite("PW " + resistanceWat);
                }

                lastSetWat = resistanceWat;
                waitForWatConfirm = true;
            }

            // pacST counts 0..9 and fires when it reaches 10 (20 in BLE mode). The cycle is 11
            // ticks on serial ports (about 2.2 s at 200 ms) and 21 ticks in BLE mode (about 420 ms
            // at 20 ms). A firing tick sends nothing but the possible PW.
            if (
                (BLETrainer && pacST == 20) ||
                (!BLETrainer && pacST == 10)
               )
            {
                pacST = 0;

                if (confirmedWat != resistanceWat)
                {
                    // Below 100 W a leading zero keeps the value three digits wide: 75 is sent as
                    // "PW 075", 150 as "PW 150".
                    if (resistanceWat < 100)
                    {
                        KettlerWrite("PW 0" + resistanceWat);
                    }
                    else
                    {
                        KettlerWrite("PW " + resistanceWat);
                    }

                    lastSetWat = resistanceWat;
                    // Only serial ports wait for the echo. In BLE mode the next resend tick simply
                    // compares again.
                    waitForWatConfirm = !BLETrainer;
                }

                return;
            }
            else
            {
                pacST++;
            }

            if (BLETrainer)
            {
                // Every fifth tick refreshes both three-digit displays. Gear counts have priority
                // for 3 s after a gear change, then resistanceText for 2 s after it changes,
                // otherwise power (falling back to the target) on the left and heart rate on the
                // right.
                if (pacST % 5 == 0)
                {
                    if (DateTime.Now.Subtract(lastGearDisplay).TotalSeconds < 3)
                    {
                        int[] nFront = GetNumberPattern(gear.FrontCount);
                        int[] nRear = GetNumberPattern(gear.RearCount);

                        KettlerWrite("TIL1" + nFront[0].ToString());
                        KettlerWrite("TIL2" + nFront[1].ToString());
                        KettlerWrite("TIL3" + nFront[2].ToString());

                        KettlerWrite("TIR1" + nRear[0].ToString());
                        KettlerWrite("TIR2" + nRear[1].ToString());
                        KettlerWrite("TIR3" + nRear[2].ToString());
                    }
                    else
                    {
                        if (lastDisplayResistanceStr != resistanceText)
                        {
                            lastDisplayResistanceTimeStamp = DateTime.Now;
                            lastDisplayResistanceStr = resistanceText;
                        }

                        if (DateTime.Now.Subtract(lastDisplayResistanceTimeStamp).TotalSeconds < 2)
                        {
                            int[] res = GetresistanceTextPattern();

                            KettlerWrite("TIL1" + res[0].ToString());
                            KettlerWrite("TIL2" + res[1].ToString());
                            KettlerWrite("TIL3" + res[2].ToString());
                        }
                        else
                        {
                            dravivioDeviceAttributeValue powerValue = GetCurrectValueByAttribute(dravivioAttribute.Power);

                            int watt = 0;

                            if (powerValue != null &&
                                powerValue.IsValid)
                            {
                                watt = (int)powerValue.Value;
                            }
                            else
                            {
                                watt = resistanceWat;
                            }

                            int[] wattP = GetNumberPattern(watt);

                            KettlerWrite("TIL1" + wattP[0].ToString());
                            KettlerWrite("TIL2" + wattP[1].ToString());
                            KettlerWrite("TIL3" + wattP[2].ToString());

                            dravivioDeviceAttributeValue heartRateValue = GetCurrectValueByAttribute(dravivioAttribute.HeartRate);

                            int hr = 0;
                            if (heartRateValue.IsValid)
                            {
                                hr = (int)heartRateValue.Value;
                            }

                            int[] hrP = GetNumberPattern(hr);

                            KettlerWrite("TIR1" + hrP[0].ToString());
                            KettlerWrite("TIR2" + hrP[1].ToString());
                            KettlerWrite("TIR3" + hrP[2].ToString());
                        }
                    }
                }

                // Polls with TIKP on most ticks and with ST when pacST % 10 is 9, for example at 9
                // and 19.
                if (pacST % 10 < 9)
                {
                    KettlerWrite("TIKP");
                }
                else
                {
                    KettlerWrite("ST");
                }
            }
            else
            {
                // Serial ports poll with ST when connected by the 9600 baud method and with ES1
                // otherwise.
                if (ergoNewState == 1)
                {
                    KettlerWrite("ST");
                }
                else
                {
                    KettlerWrite("ES1");
                }
            }
        }

        /// <summary>
        /// Remembers the new gear and starts its 3 second display window. The display itself is
        /// updated by CyclingRoutine.
        /// </summary>
        private void Gears_SelectedGearChanged(dravivioGear value)
        {
            gear = value;
            lastGearDisplay = DateTime.Now;
        }

        /// <summary>
        /// Factor applied to reported power. It is 0.5 below 20 rpm and rises linearly to about 1
        /// at 80 (50 rpm gives 0.75). It is 1 from 80 to 110, falls back toward 0.5 between 111 and
        /// 159 (135 gives 0.75), and is 0.5 from 160 up.
        /// </summary>
        private float GetCadencePowerPerc(int cad)
        {
            if (cad < 20)
            {
                return 0.5f;
            }
            else if (cad < 80)
            {
                return (float)(cad - 20) / 60 * 0.5f + 0.5f;
            }
            else if (cad > 110 && cad < 160)
            {
                return (160 - cad) / 50f * 0.5f + 0.5f;
            }
            else if (cad > 120)
            {
                return 0.5f;
            }
            else
            {
                return 1;
            }
        }

        /// <summary>
        /// Turns a number into three display codes. Negative numbers become 0 and the number is
        /// padded to three digits. Each digit is looked up in pattern, and leading zeros are
        /// blanked to 0, so 7 gives [0, 0, pattern[7]]. Above 999, only the first three digits are
        /// used.
        /// </summary>
        private int[] GetNumberPattern(int number)
        {
            if (number < 0)
            {
                number = 0;
            }

            string strNoOrig = number.ToString();
            strNoOrig = strNoOrig.PadLeft(3, '0');

            int[] r = new int[3];

            for (int t = 0; t < r.Length; t++)
            {
                int indChr;
                if (int.TryParse(strNoOrig[t].ToString(), out indChr))
                {
                    r[t] = pattern[indChr];
                }
                else
                {
                    r[t] = 0;
                }
            }

            if (number < 100)
            {
                r[0] = 0;
            }

            if (number < 10)
            {
                r[1] = 0;
            }

            return r;
        }

        /// <summary>
        /// Display codes for resistanceText. When the text is null, the target power is written
        /// into it as text first. A dot is removed and the middle code is increased by 1, so "2.5"
        /// gives [0, pattern[2] + 1, pattern[5]]. Int32.Parse throws if the rest is not an integer.
        /// </summary>
        private int[] GetresistanceTextPattern()
        {
            if (resistanceText == null)
            {
                resistanceText = resistanceWat.ToString();
            }

            int[] val = null;

            if (resistanceText.Contains("."))
            {
                val = GetNumberPattern(Int32.Parse(resistanceText.Replace(".", "")));
                val[1] = val[1] + 1;
            }
            else
            {
                val = GetNumberPattern(Int32.Parse(resistanceText));
            }

            return val;
        }

        /// <summary>
        /// Writes a fixed series of display and light settings 10 ms apart. It blocks the caller
        /// for about 140 ms.
        /// </summary>
        private void InitialSeqence()
        {
            KettlerWrite("TIB10");
            Thread.Sleep(10);
            KettlerWrite("TIB20");
            Thread.Sleep(10);
            KettlerWrite("TIB30");
            Thread.Sleep(10);
            KettlerWrite("TIB40");
            Thread.Sleep(10);
            KettlerWrite("TIB50");
            Thread.Sleep(10);
            KettlerWrite("TIB60");
            Thread.Sleep(10);
            KettlerWrite("TIB7250");
            Thread.Sleep(10);
            KettlerWrite("TIB80");
            Thread.Sleep(10);
            KettlerWrite("TILK0");
            Thread.Sleep(10);
            KettlerWrite("TIDT0");
            Thread.Sleep(10);
            KettlerWrite("TILU0");
            Thread.Sleep(10);
            KettlerWrite("TILL0");
            Thread.Sleep(10);
            KettlerWrite("TILT0");
            Thread.Sleep(10);
            KettlerWrite("TILB0");
            Thread.Sleep(10);
        }

        /// <summary>
        /// Appends CR LF to the command and writes it. Any failure goes to
        /// CatchComOperationException, so callers keep sending the commands that follow.
        /// </summary>
        private void KettlerWrite(string s)
        {
            try
            {
                mainPort.internalPort.Write(s + EndString);
            }
            catch (Exception e)
            {
                CatchComOperationException(e);
            }
        }

        /// <summary>
        /// Writes one level value to a fixed group of button and display commands, 2 ms apart. TIB7
        /// is included only when okAlso is set.
        /// </summary>
        private void LightButtons(int val, bool okAlso)
        {
            if (mainPort == null || !mainPort.internalPort.IsOpen)
            {
                return;
            }

            KettlerWrite("TIB2" + val);
            Thread.Sleep(2);
            KettlerWrite("TIB5" + val);
            Thread.Sleep(2);
            KettlerWrite("TIB6" + val);
            Thread.Sleep(2);
            KettlerWrite("TIB8" + val);
            Thread.Sleep(2);
            KettlerWrite("TIDT" + val);
            Thread.Sleep(2);

            if (okAlso)
            {
                Thread.Sleep(2);
                KettlerWrite("TIB7" + val);
            }
        }

        /// <summary>
        /// Ramps the lights from 5 up to 250 or from 245 down to 0 in steps of 5 (50 steps each),
        /// at least about 500 ms of sleeps. The lock on mainPort keeps ramps started on worker
        /// threads from overlapping, and the LightOn check inside it drops a repeated request.
        /// </summary>
        private void LightButtons(bool on, bool okAlso)
        {
            if (mainPort == null || !mainPort.internalPort.IsOpen)
            {
                return;
            }

            lock (mainPort)
            {
                if (LightOn == on)
                {
                    return;
                }

                try
                {
                    if (on)
                    {
                        for (int i = 5; i <= 250; i += 5)
                        {
                            LightButtons(i, okAlso);
                        }
                    }
                    else
                    {
                        for (int i = 245; i >= 0; i -= 5)
                        {
                            LightButtons(i, okAlso);
                        }
                    }
                }
                catch (Exception e)
                {
                    CatchComOperationException(e);
                }

                // Records the new state even when the ramp failed part way, so the same request
                // will not be retried.
                LightOn = on;
            }
        }

        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
    }
}
