/*
 * Represents one command sent to a device. StartOnDevice hands the command to the device's
 * StartCommand and records the start time. Completion comes through the delegate from
 * FinishHandler, which stores the device and result and raises onFinish.
 * StartOnDeviceSynchronously polls Finished until a result appears or the timeout passes. The
 * generic subclass adds a typed parameter.
 */
using System;

namespace alroVel.Device.Command
{
    public class dravivioDeviceCommand : dravivioEventRaiser
    {
        protected dravivioDeviceCommandType _type;
        protected dravivioDevice _device;
        private dravivioDeviceCommandResult _result;
        private DateTime tmStart;
        protected object parameter;

        private dravivioWeakEvent<dravivioDeviceCommandAction> _onFinish;
        public event dravivioDeviceCommandAction onFinish
        {
            add { _onFinish += value; }
            remove { _onFinish -= value; }
        }

        /// <summary>
        /// Each read returns a new delegate bound to finishCallAction; invoking it sets Result, and
        /// only that turns Finished true.
        /// </summary>
        internal dravivioDeviceCommandResultAction FinishHandler { get { return new dravivioDeviceCommandResultAction(finishCallAction); } }

        public object Parameter { get { return parameter; } }

        public dravivioDeviceCommandType CommandType { get { return _type; } }
        public dravivioDeviceCommandResult Result { get { return _result; } }
        /// <summary>
        /// Once finished, the duration runs to the moment the result object was constructed; before
        /// that, it runs to now.
        /// </summary>
        public TimeSpan Duration { get { if (_result != null) return _result.TimeOfFinish.Subtract(tmStart); else return DateTime.Now.Subtract(tmStart); } }
        public bool Finished { get { return _result != null; } }

        public dravivioDevice TargetDevice { get { return _device; } }

        public dravivioDeviceCommand(dravivioDeviceCommandType type)
        {
            _type = type;
        }
        private void finishCallAction(dravivioDevice dev, dravivioDeviceCommandResult result)
        {
            _device = dev;
            _result = result;
            CallEvent(_onFinish, dev, this);
        }

        /// <summary>
        /// When the device refuses the command, this returns false and leaves TargetDevice and the
        /// start time untouched.
        /// </summary>
        public bool StartOnDevice(dravivioDevice dev)
        {
            if (!dev.StartCommand(this))
                return false;
            _device = dev;
            tmStart = DateTime.Now;
            return true;
        }

        public dravivioDeviceCommandResult StartOnDeviceSynchronously(dravivioDevice dev, TimeSpan timeout)
        {
            if (dev == null)
                return null;

            if (timeout.TotalSeconds < 0)
                return null;

            if (!StartOnDevice(dev))
                return null;

            // The device may complete the command inside StartCommand, so a result already present
            // is returned without waiting.
            if (Finished)
                return Result;

            var start = DateTime.Now;

            while (!Finished)
            {
                // Math.Abs makes a backward clock jump count as elapsed time. With TimeSpan.Zero
                // the loop stops at the first check that sees any elapsed time. The call then
                // returns null unless the result arrived within about one 5 ms sleep.
                if (Math.Abs(DateTime.Now.Subtract(start).TotalSeconds) > timeout.TotalSeconds)
                    break;
                System.Threading.Thread.Sleep(5);
            }


            return Result;
        }
    }

    public class dravivioDeviceCommand<T> : dravivioDeviceCommand
    {
        /// <summary>
        /// Hides the base object property and casts back to T the value given to the constructor.
        /// </summary>
        public T Parameter { get { return (T)parameter; } }

        public dravivioDeviceCommand(dravivioDeviceCommandType type, T parameter)
            : base(type)
        {
            this.parameter = parameter;
        }
    }
}
