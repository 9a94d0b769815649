/*
 * Polls a fixed list of device information items on a timer every two seconds and has each one
 * refresh itself from the device while the device is connected. ItemsRefreshed is raised after
 * each completed pass. AccessibleItems returns only the items whose Accessible flag is set.
 * Dispose stops the timer, after which no further passes start.
 */
using alroVel.Device.Controller.DeviceInformation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using alroVel.Threading;
using System.Threading.Tasks;

namespace alroVel.Device.Controller
{
    public class dravivioDeviceInformationProvider : dravivioEventRaiser, IDisposable
    {
        public event GenericValueAction<dravivioDeviceInformationProvider> ItemsRefreshed
        {
            add
            {
                _ItemsRefreshed += value;
            }
            remove
            {
                _ItemsRefreshed -= value;
            }
        } protected dravivioWeakEvent<GenericValueAction<dravivioDeviceInformationProvider>> _ItemsRefreshed;

        public dravivioDevice Device { get; private set; }

        public dravivioDeviceInformationItem[] AccessibleItems { get { return items.Where((a) => { return a.Accessible; }).ToArray(); } }

        /// <summary>
        /// Timer callback. The refreshing flag skips a pass that starts while an earlier one is
        /// still running. This can happen because each item may take up to a second, so ten items
        /// can outlast the 2000 ms period.
        /// </summary>
        private void Refresh(object state)
        {
            if (refreshing)
                return;

            // While disconnected, neither refreshing nor the event happens.
            if (this.Device.ConnectionStatus != dravivioDeviceConnectionStatus.Connected)
                return;

            refreshing = true;
            foreach (dravivioDeviceInformationItem item in items)
            {
                // Each item's task is started and then waited on for at most one second. A timeout
                // or exception from one item does not stop the rest of the list.
                try
                {
                    Task tsk = item.RefreshFromDevice(this.Device);
                    tsk.Start();
                    tsk.Wait(TimeSpan.FromSeconds(1));
                }
                catch (Exception)
                {
                }
            }
            refreshing = false;

            // Raised after every pass that got past the guards, even if some items failed or timed
            // out.
            CallEvent(_ItemsRefreshed, this);
        }

        Timer tmrRefresher;
        bool refreshing;

        /// <summary>
        /// The order of the list is the order in which items are refreshed and returned by
        /// AccessibleItems.
        /// </summary>
        List<dravivioDeviceInformationItem> items = new List<dravivioDeviceInformationItem>();
        public dravivioDeviceInformationProvider(dravivioDevice device)
        {
            items.Add(new dravivioDeviceInformationItem(dravivioDeviceInformationType.Firmware_Revision));
            items.Add(new dravivioDeviceInformationItem(dravivioDeviceInformationType.Manufacturer_Name));
            items.Add(new dravivioDevInfoItemPnP());
            items.Add(new dravivioDeviceInformationItem(dravivioDeviceInformationType.Software_Revision));
            items.Add(new dravivioDeviceInformationItem(dravivioDeviceInformationType.Hardware_Revision));
            items.Add(new dravivioDevInfoBattery());
            items.Add(new dravivioDevInfoBDA());
            items.Add(new dravivioDeviceInformationItem(dravivioDeviceInformationType.Serial_Number));
            items.Add(new dravivioDeviceInformationItem(dravivioDeviceInformationType.Model_Number));
            items.Add(new dravivioDevInfoSensorLocation());

            // Device is assigned before the timer is created because the first callback fires
            // immediately (due time 0) and reads Device.
            this.Device = device;

            tmrRefresher = new Timer(new TimerCallbackMonitor(Refresh), null, 0, 2000);
        }

        public void Dispose()
        {
            if (tmrRefresher != null)
            {
                tmrRefresher.Dispose();
                tmrRefresher = null;
            }
        }
    }
}
