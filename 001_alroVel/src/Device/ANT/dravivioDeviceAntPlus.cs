using ANT_Managed_Library;

namespace alroVel.Device.ANT
{
    /// <summary>
    /// An ANT+ device on one channel: the channel takes the device's number, type and transmission type on the ANT+
    /// network and frequency with the message period of its profile; the 8-byte data pages come to ReceiveRawData.
    /// </summary>
    public abstract class dravivioDeviceAntPlus : dravivioDeviceAnt
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

        protected dravivioDeviceAntPlus(dravivioDeviceAntInfo info) : base(info)
        {
        }

        /// <summary>
        /// The message period of the profile (1/32768 s).
        /// </summary>
        protected abstract int Period { get; }

        protected dravivioDeviceAntID AntID
        {
            get { return (dravivioDeviceAntID)devInfo.DeviceID; }
        }

        protected override void ConnectToMainChannel()
        {
            if (!PrepareChannel(mainChannel))
                return;

            var id = AntID;
            if (!mainChannel.assignChannel(ANT_ReferenceLibrary.ChannelType.BASE_Slave_Receive_0x00, dravivioDeviceAntDefine.ANT_NETWORK_ID_ANTSPORT, 200)
                || !mainChannel.setChannelID((ushort)id.DeviceID, false, (byte)id.TypeID, (byte)id.TransmissionID, 200)
                || !mainChannel.setChannelPeriod((ushort)Period, 200)
                || !mainChannel.setChannelFreq(dravivioDeviceAntDefine.ANT_FREQENCY_SENSORS, 200))
            {
                log.Error($"ANT+ channel setup failed for {id}");
                return;
            }
            SetMainChannelSearchTimeouts();
            if (!mainChannel.openChannel(200))
            {
                log.Error($"ANT+ channel open failed for {id}");
            }
        }
    }
}
