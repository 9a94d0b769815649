/*
 * Process-wide pool of ANT USB sticks and their channels. A timer polls the number of attached
 * sticks every second, configures each new stick's network keys and wraps every hardware channel
 * in a dravivioAntChannel. Managers take a channel with GetFreeChannel and claim it in the
 * associations map, which decides what counts as free. Scanning reserves one channel: other
 * channels on the same stick lose their owners and GetFreeChannel returns nothing until
 * StopScanning. A critical serial error removes the stick and its channels and raises the eject
 * and destroy events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alroVel;
using alroVel.Threading;
using ANT_Managed_Library;
using System.Threading;

namespace alroVel.Device.ANT
{
    public class dravivioDeviceAntHWSource : dravivioEventRaiser
    {
        static log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        /// <summary>
        /// Pairs a channel with the stick it belongs to, so channels can be grouped and dropped by
        /// stick.
        /// </summary>
        public class dravivioAntChannel
        {
            ANT_Managed_Library.ANT_Device _device;
            ANT_Managed_Library.ANT_Channel _channel;

            public ANT_Managed_Library.ANT_Channel Channel { get { return _channel; } }
            public ANT_Managed_Library.ANT_Device HWDevice { get { return _device; } }

            public dravivioAntChannel(ANT_Managed_Library.ANT_Device dev, ANT_Managed_Library.ANT_Channel channel)
            {
                _device = dev;
                _channel = channel;
            }
        }

        /// <summary>
        /// Stick count seen on the previous poll; the poll acts only when the live count differs
        /// from it.
        /// </summary>
        uint lastInitCount = 0;
        List<ANT_Device> devices = new List<ANT_Device>();
        List<dravivioAntChannel> channels = new List<dravivioAntChannel>();
        /// <summary>
        /// Maps each claimed channel to the manager holding it; a pool channel with no entry here
        /// is free.
        /// </summary>
        Dictionary<dravivioAntChannel, dravivioDeviceAntManager> associations = new Dictionary<dravivioAntChannel, dravivioDeviceAntManager>();
        static dravivioDeviceAntHWSource mainInstance = null;

        public static dravivioDeviceAntHWSource MainInstance
        {
            get
            {
                // Created on first access; the constructor throws if an instance is already stored
                // here.
                if (mainInstance == null)
                    mainInstance = new dravivioDeviceAntHWSource();
                return mainInstance;
            }
        }

        private dravivioWeakEvent<dravivioAntChannelAction> _ChannelCreated = new dravivioWeakEvent<dravivioAntChannelAction>();
        private dravivioWeakEvent<dravivioAntChannelAction> _ChannelDestroyd = new dravivioWeakEvent<dravivioAntChannelAction>();
        private dravivioWeakEvent<Action> _StickEjected = new dravivioWeakEvent<Action>();
        private dravivioWeakEvent<Action> _StickInserted = new dravivioWeakEvent<Action>();

        public event dravivioAntChannelAction ChannelCreated
        {
            add { _ChannelCreated += value; }
            remove { _ChannelCreated -= value; }
        }

        public event dravivioAntChannelAction ChannelDestroyd
        {
            add { _ChannelDestroyd += value; }
            remove { _ChannelDestroyd -= value; }
        }

        public event Action StickEjected
        {
            add { _StickEjected += value; }
            remove { _StickEjected -= value; }
        }

        public event Action StickInserted
        {
            add { _StickInserted += value; }
            remove { _StickInserted -= value; }
        }

        /// <summary>
        /// Counts pool channels that no manager holds.
        /// </summary>
        public int FreeChannelsCount { get { return channels.Where(obj => !associations.ContainsKey(obj)).Count(); } }

        public delegate void dravivioAntChannelAction(dravivioAntChannel channel);

        public dravivioDeviceAntHWSource()
        {
            if (mainInstance != null)
                throw new InvalidOperationException("ANT+ HW souce manager can be initialized just ONE !!!");

            // The timer fires at once and then every 1000 ms; each tick runs HardwareCheckLoop.
            tmrChecker = new System.Threading.Timer((System.Threading.TimerCallback)new alroVel.Threading.TimerCallbackMonitor(HardwareCheckLoop), null, 0, 1000);
        }

        public dravivioAntChannel GetFreeChannel()
        {
            lock (this)
            {
                // While a scan channel is set, no channel is handed out.
                if (scanChannel != null)
                    return null;

                if (FreeChannelsCount == 0)
                    return null;

                // Returns the first unclaimed channel in pool order, which is the order sticks and
                // their channels were added.
                return channels.Where(obj => !associations.ContainsKey(obj)).First();
            }
        }

        public bool AsociateChannel(dravivioAntChannel channel, dravivioDeviceAntManager manager)
        {
            // Claiming a channel the same manager already holds returns true; one held by another
            // manager returns false and keeps its owner.
            if (associations.ContainsKey(channel))
                return associations[channel] == manager;

            associations.Add(channel, manager);
            return true;
        }

        public void DeasociateChannel(dravivioAntChannel channel, dravivioDeviceAntManager manager)
        {
            // Only the holding manager can release a channel; other callers are ignored.
            if (!associations.ContainsKey(channel))
                return;

            if (associations[channel] != manager)
                return;

            associations.Remove(channel);
        }

        private ANT_Device CreateAndConfigDevice()
        {
            ANT_Device dev = null;
            try
            {
                dev = new ANT_Device();

                // Loads network keys into slots 0 and 1; if either fails, null is returned and no
                // channels are added.
                if (!dev.setNetworkKey((byte)0, dravivioDeviceAntDefine.ANT_NETWORK_KEY_BRINEDEX, 200))
                {
                    log.Error("Set network key failed");
                    return null;
                }
                if (!dev.setNetworkKey((byte)1, dravivioDeviceAntDefine.ANT_NETWORK_KEY_ANTSPORT, 200))
                {
                    log.Error("Set network key failed");
                    return null;
                }

                int nrChannels = (int)dev.getNumChannels();

                 
                // Every channel the stick reports joins the pool, so FreeChannelsCount grows by
                // that number.
                for (int i = 0; i < nrChannels; ++i)
                {
                    ANT_Managed_Library.ANT_Channel channel = dev.getChannel(i);
                    dravivioAntChannel anChannel = new dravivioAntChannel(dev, channel);
                    this.channels.Add(anChannel);
                }

                dev.serialError += new ANT_Device.dSerialErrorHandler(dev_serialError);
                log.Info("ANT+ HW device configuration succeess");
                return dev;
            }
            catch(System.Exception ex)
            {
                // Any exception during setup is logged at debug level and reported as a null
                // device.
                log.Debug("CreateAndConfigDevice", ex);
                return null;
            }
        }

        private dravivioAntChannel scanChannel;

        public void StopScanning()
        {
            scanChannel = null;
        }

        /// <summary>
        /// Marks one channel as the scanning channel; every other channel on the same stick loses
        /// its owner and raises ChannelDestroyd but stays in the pool.
        /// </summary>
        public void PrepareScanningForChannel(dravivioAntChannel scanChannel)
        {
            this.scanChannel = scanChannel;
            foreach (dravivioAntChannel chan in channels.ToArray())
            {
                if (chan != scanChannel && chan.HWDevice == scanChannel.HWDevice)
                {
                    if (associations.ContainsKey(chan))
                        associations.Remove(chan);
                    CallEvent(_ChannelDestroyd, chan);


                }
            }

        }

        private void dev_serialError(ANT_Device sender, ANT_Device.serialErrorCode error, bool isCritical)
        {
            // Errors from sticks no longer in the list are ignored, and so are non-critical
            // errors.
            if (!devices.Contains(sender))
                return;

            if (isCritical)
            {
                // Iterates over a copy because channels are removed from the list inside the loop.
                foreach (dravivioAntChannel chan in channels.ToArray())
                {
                    if (chan.HWDevice == sender)
                    {
                        if (associations.ContainsKey(chan))
                            associations.Remove(chan);
                        channels.Remove(chan);
                        CallEvent(_ChannelDestroyd, chan);
                    }
                }

                devices.Remove(sender);
                CallEvent(_StickEjected);

                // Unsubscribes after cleanup so later errors from the same stick object are not
                // handled again.
                sender.serialError -= new ANT_Device.dSerialErrorHandler(dev_serialError);
            }

        }

        System.Threading.Timer tmrChecker;
        bool checking = false;
        private void HardwareCheckLoop(object tmr)
        {
            // Skips a tick while an earlier one is still checking, so a slow stick setup is not
            // run twice.
            if (checking)
                return;

            lock (this)
            {
                checking = true;
                uint devCount = ANT_Managed_Library.ANT_Common.getNumAvailableDevices();

                // The count is stored before the stick is opened, so a failed open is not retried
                // until the count changes again. Any change to a nonzero count opens one more
                // stick; for example 0 to 1 opens one.
                if (devCount != lastInitCount)
                {
                    lastInitCount = devCount;
                    if (lastInitCount > 0)
                    {
                        log.Info("Free ANT+ HW device detected");

                        ANT_Device dev = CreateAndConfigDevice();

                        if (dev == null)
                        {
                            checking = false;
                            return;
                        }

                        devices.Add(dev);

                        CallEvent(_StickInserted);
                    }
                }
                checking = false;
            }
        }


        private void dev_deviceResponse(ANT_Response response)
        {
        }

        public int SticksCount
        {
            get { return devices.Count; }
        }

        public string GetSystemInfo()
        {
            // Null when no stick is attached; otherwise e.g. "ANT: 2 sticks".
            if (SticksCount <= 0)
                return null;

            return String.Format("ANT: {0} sticks", SticksCount);
        }

    }
}
