/*
 * Holds the outcome that a finished command keeps. The base class records success and captures
 * DateTime.Now at construction; the command's Duration uses that as the finish moment. The fail
 * variant always reports Success false and adds an error message. The generic variant stores a
 * typed return value.
 */
using System;

namespace alroVel.Device.Command
{
    public class dravivioDeviceCommandFailResult : dravivioDeviceCommandResult
    {
        private string _errMesssage;
        public string ErrorMessage { get { return _errMesssage; } }

        public dravivioDeviceCommandFailResult(string err)
            : base(false)
        {
            _errMesssage = err;
        }
    }

    public class dravivioDeviceCommandResult
    {
        protected bool _success;
        protected object returnedValue;
        public object ReturnedValue { get { return returnedValue; } }

        public bool Success { get { return _success; } }

        private DateTime finishTime = DateTime.Now;
        public DateTime TimeOfFinish
        {
            get
            {
                return finishTime;
            }
        }
        public dravivioDeviceCommandResult(bool success)
        {
            _success = success;
        }

    }

    public class dravivioDeviceCommandResult<T> : dravivioDeviceCommandResult
    {
        /// <summary>
        /// Hides the base object property and casts the stored value back to T.
        /// </summary>
        public T ReturnedValue { get { return (T)returnedValue; } }

        public dravivioDeviceCommandResult(bool success, T ret) : base(success)
        {
            _success = success;
            returnedValue = ret;
        }
    }
}
