/*
 * Base for controllers bound to one device: the constructor stores it, ValidDevice reports whether
 * it is still held, and Dispose drops it so ValidDevice turns false.
 */
using System;

namespace alroVel.Device.Controller
{
    public abstract class dravivioDeviceController : dravivioEventRaiser, IDisposable
    {
        protected dravivioDevice device;

        public bool ValidDevice { get { return device != null; } }

        public dravivioDeviceController(dravivioDevice device)
        {
            this.device = device;
        }

        public virtual void Dispose()
        {
            device = null;
        }
    }
}
