/*
 * Abstract base for one ANT+ device that runs on one or more radio channels lent to it by the
 * hardware pool. AllocateChannel takes a channel and subscribes to its responses. Connect runs
 * only once exactly RequiredChannels are held; it then picks the main channel and asks the
 * subclass's ConnectToMainChannel to open it, no more often than every 10 seconds. Channel
 * responses update the search flag and the last-receive time, and ConnectionStatus reads both.
 * Data payloads are passed to ReceiveRawData, and DeallocChannel undoes the allocation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using alroVel.Threading;

namespace alroVel.Device.ANT
{
    public abstract class dravivioDeviceAnt : dravivioDevice
    {
        static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
  
        /// <summary>
        /// Channel whose traffic decides connection status; it is set by AssociateLocalChannels and
        /// cleared when that channel is deallocated.
        /// </summary>
        protected ANT_Managed_Library.ANT_Channel mainChannel;
        protected List<dravivioDeviceAntHWSource.dravivioAntChannel> allocatedChannels = new List<dravivioDeviceAntHWSource.dravivioAntChannel>();

        /// <summary>
        /// DateTime.MinValue means nothing has arrived yet, which makes the elapsed time huge and
        /// so counts as stale.
        /// </summary>
        protected DateTime lastMainChannelMessageReceive = DateTime.MinValue;
        /// <summary>
        /// DateTime.MinValue lets the next ConectToChannels call try at once.
        /// </summary>
        protected DateTime lastMainChannelConnectAtemp = DateTime.MinValue;

        public override dravivioDeviceConnectionStatus ConnectionStatus
        {
            // Disconnected without channels, Connecting while searching or when the main channel
            // is silent, otherwise Connected. A device that never received data has elapsed time
            // measured from MinValue, so it reports Connecting.
            get
            {
                if (allocatedChannels.Count == 0)
                    return dravivioDeviceConnectionStatus.Disconnected;

                if (inSearch)
                    return dravivioDeviceConnectionStatus.Connecting;

                // A negative elapsed time means the last-receive stamp lies in the future, for
                // example after the system clock was set back, so it is not trusted.
                if (DateTime.Now.Subtract(lastMainChannelMessageReceive).TotalSeconds < 0)
                    return dravivioDeviceConnectionStatus.Connecting;

                // Example: data last seen 14 seconds ago reports Connected, and at 15 seconds it
                // reports Connecting.
                if (DateTime.Now.Subtract(lastMainChannelMessageReceive).TotalSeconds >= 15)
                    return dravivioDeviceConnectionStatus.Connecting;
					
                return dravivioDeviceConnectionStatus.Connected;
            }
        }

        protected virtual void ReceiveRawData(byte[] data, ANT_Managed_Library.ANT_Channel channel)
        {
        }

        /// <summary>
        /// Prefers the user's name, then the trainer's full name, then "device", giving e.g. "ANT+
        /// device [1234]". The cast throws if the ID is not a dravivioDeviceAntID.
        /// </summary>
        public override string ToString()
        {
            if (!String.IsNullOrEmpty(devInfo.UserDefinedName))
                return devInfo.UserDefinedName;

            String name = devInfo.RepresentedTrainerInfo?.GetFullName(true) ?? "device";
            return String.Format("ANT+ {0} [{1}]", name, ((dravivioDeviceAntID)devInfo.DeviceID).DeviceID);
        }

        public virtual int RequiredChannels { get { return 1; } }

        public dravivioDeviceAnt()
        {
        }

        /// <summary>
        /// Both the info and its DeviceID must be present, or an InvalidOperationException is
        /// thrown before devInfo is set.
        /// </summary>
        public dravivioDeviceAnt(dravivioDeviceAntInfo antInfo)
        {
            if (antInfo == null)
                throw new InvalidOperationException("cannot create device without info");

            if (antInfo.DeviceID == null)
                throw new InvalidOperationException("cannot create device without ID");

			devInfo = antInfo;
        }

        internal virtual void DeallocChannel(dravivioDeviceAntHWSource.dravivioAntChannel channel)
        {
            // Channels this device does not hold are ignored, so calling this twice does nothing
            // the second time.
            if (!allocatedChannels.Contains(channel))
                return;

            allocatedChannels.Remove(channel);

            // Unsubscribes so a channel handed to another device no longer feeds this one.
            channel.Channel.channelResponse -= new ANT_Managed_Library.dChannelResponseHandler(Channel_channelResponse);

            if (channel.Channel == mainChannel )
                mainChannel = null;

                // The timestamps are reset and the channel is closed and unassigned for every held
                // channel, not only the main one; each call gets one retry with a 200 ms wait.
                lastMainChannelConnectAtemp = DateTime.MinValue;
                lastMainChannelMessageReceive = DateTime.MinValue;

                if (!channel.Channel.closeChannel(200))
                {
                    channel.Channel.closeChannel(200);
                }
                if (!channel.Channel.unassignChannel(200))
                {
                    channel.Channel.unassignChannel(200);
                }


            OnPropertyChanged("ConnectionStatus");
            CallEvent(_ConnectionStatusChanged, this);
        }

        protected virtual void AssociateLocalChannels()
        {
            // The first allocated channel becomes the main one; indexing throws if none is held,
            // which Connect prevents with its count check.
            mainChannel = allocatedChannels[0].Channel;

        }

        protected virtual void ConectToChannels()
        {

            // Reconnects only when the main channel has been silent for more than 15 seconds (or
            // its stamp is in the future), and at most once per 10 seconds. Example: with no data
            // ever received and no earlier attempt, both spans are huge and ConnectToMainChannel
            // runs; a call 3 seconds later is skipped.
            if (DateTime.Now.Subtract(lastMainChannelMessageReceive).TotalSeconds < 0 || DateTime.Now.Subtract(lastMainChannelMessageReceive).TotalSeconds > 15)
            {
                if (DateTime.Now.Subtract(lastMainChannelConnectAtemp).TotalSeconds < 0 || DateTime.Now.Subtract(lastMainChannelConnectAtemp).TotalSeconds > 10)
                {
                    // The attempt time is stamped before connecting so a slow or failing connect
                    // still holds back the next try.
                    lastMainChannelConnectAtemp = DateTime.Now;
                    ConnectToMainChannel();
                }
            }
           
        }

        protected virtual void SetMainChannelSearchTimeouts()
        {
            // Both branches set the same channel search timeout; only the low-priority search
            // timeout differs, 4 without trainer info and 0 with it. On failure the method returns
            // before setting the low-priority value.
            if (devInfo.RepresentedTrainerInfo == null)
            {
                if (!mainChannel.setChannelSearchTimeout((byte)4, 200))
                {
                    log.Error("setChannelSearchTimeout fail");
                    return;
                }
                mainChannel.setLowPrioritySearchTimeout((byte)4);
            }
            else
            {
                if (!mainChannel.setChannelSearchTimeout((byte)4, 200))
                {
                    log.Error("setChannelSearchTimeout fail");
                    return;
                }
                mainChannel.setLowPrioritySearchTimeout((byte)0);
            }
        }

        protected virtual void ConnectToMainChannel()
        {

        }

        public override void Connect()
        {
            // Returns silently while the channel count differs from RequiredChannels; the device
            // stays as it is until enough channels have been allocated.
            base.Connect();
            if (AllocatedChannels.Count() != RequiredChannels)
                return;

            AssociateLocalChannels();
            ConectToChannels();
        }

        public override void Disconnect()
        {
        }

        /// <summary>
        /// Returns true when the channel is left unassigned and ready for a new assignment. Returns
        /// false for null, when unassigning fails, or when the library throws, for example on a
        /// response timeout.
        /// </summary>
        protected bool PrepareChannel(ANT_Managed_Library.ANT_Channel channel)
        {
            
            if (channel == null)
                return false;

            try
            {
                ANT_Managed_Library.ANT_ReferenceLibrary.BasicChannelStatusCode st = channel.requestStatus(200).BasicStatus;
                if (st != ANT_Managed_Library.ANT_ReferenceLibrary.BasicChannelStatusCode.UNASSIGNED_0x0)
                {
                    // The close result is ignored; only a failed unassign aborts preparation.
                    channel.closeChannel(200);

                    if (!channel.unassignChannel(200))
                    {
                        return false;
                    }
                }

            }
            catch (ANT_Managed_Library.ANT_Exception e)
            {
                log.Warn("ANT channel prepare process timeout (closing/unassigning)", e);
                return false;
            }

            return true;
        }

        internal virtual bool AllocateChannel(dravivioDeviceAntHWSource.dravivioAntChannel channel)
        {
            // Refuses more channels than RequiredChannels, so the pool cannot give one device
            // extra channels.
            if (allocatedChannels.Count >= RequiredChannels)
            {
                return false;
            }

            allocatedChannels.Add(channel);
            channel.Channel.channelResponse += new ANT_Managed_Library.dChannelResponseHandler(Channel_channelResponse);

            OnPropertyChanged("ConnectionStatus");
            CallEvent(_ConnectionStatusChanged, this);



            return true;
        }

        public override dravivioDeviceMainType MainType
        {
            get
            {
                return dravivioDeviceMainType.ANT;
            }
        }

        /// <summary>
        /// Set when the main channel reports the event code checked below and cleared by its next
        /// data message; ConnectionStatus reports Connecting while it is set.
        /// </summary>
        private bool inSearch = false;
        protected virtual void Channel_channelResponse(ANT_Managed_Library.ANT_Response response)
        {
            switch ((ANT_Managed_Library.ANT_ReferenceLibrary.ANTMessageID)response.responseID)
            {
                case ANT_Managed_Library.ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40:
                    // Status is read before and after the flag changes so the change events fire
                    // only on a real transition.
                    if (response.messageContents[2] == 0x08 && mainChannel == response.sender)
                    {
                        var old_status = ConnectionStatus;
                        inSearch = true;

                        if(old_status != ConnectionStatus)
                        {
	                        OnPropertyChanged("ConnectionStatus");
	                        CallEvent(_ConnectionStatusChanged, this);
	                    }
                    }
                    break;
                case ANT_Managed_Library.ANT_ReferenceLibrary.ANTMessageID.CHANNEL_SEARCH_TIMEOUT_0x44:
                    // A search that timed out is closed; the close response then clears the
                    // attempt time.
                    mainChannel.closeChannel();
                    break;
                case ANT_Managed_Library.ANT_ReferenceLibrary.ANTMessageID.CLOSE_CHANNEL_0x4C:
                    // Clearing the attempt time makes the next ConectToChannels call retry at once
                    // instead of waiting 10 seconds.
                    lastMainChannelConnectAtemp = DateTime.MinValue;
                    break;
                case ANT_Managed_Library.ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E:
                case ANT_Managed_Library.ANT_ReferenceLibrary.ANTMessageID.ACKNOWLEDGED_DATA_0x4F:
                case ANT_Managed_Library.ANT_ReferenceLibrary.ANTMessageID.BURST_DATA_0x50:
                    // Only main-channel data refreshes liveness; data from other held channels is
                    // still passed on below.
                    if (mainChannel == response.sender)
                    {
                        lastMainChannelMessageReceive = DateTime.Now;
                        inSearch = false;
                    }

                    // Copies the 8-byte payload from messageContents[1..8], skipping the leading
                    // byte, so ReceiveRawData always gets exactly 8 bytes.
                    byte[] data = new byte[8];
                    data[0] = response.messageContents[1];
                    data[1] = response.messageContents[2];
                    data[2] = response.messageContents[3];
                    data[3] = response.messageContents[4];
                    data[4] = response.messageContents[5];
                    data[5] = response.messageContents[6];
                    data[6] = response.messageContents[7];
                    data[7] = response.messageContents[8];
                    
                    // The status is taken after the liveness update, so the events below fire only
                    // for changes made by ReceiveRawData.
                    var oldStatus = ConnectionStatus;

                    ReceiveRawData(data, (ANT_Managed_Library.ANT_Channel)response.sender);

                    if (oldStatus != ConnectionStatus)
                    {
                            OnPropertyChanged("ConnectionStatus");
                            CallEvent(_ConnectionStatusChanged, this);
                    }
                    
                    break;
                default:
                    break;
            }
        }


        public virtual dravivioDeviceAntHWSource.dravivioAntChannel[] AllocatedChannels
        {
            get
            {
                // Returns a copy, so callers cannot add or remove entries in the device's own
                // list.
                return allocatedChannels.ToArray();
            }
        }


    }
}
