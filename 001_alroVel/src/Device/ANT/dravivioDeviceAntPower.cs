namespace alroVel.Device.ANT
{
    /// <summary>
    /// ANT+ bicycle power meter: the standard power-only page (0x10) gives the instantaneous cadence (byte 3, rpm,
    /// 0xFF when not sent) and power (bytes 6-7, W).
    /// </summary>
    public class dravivioDeviceAntPower : dravivioDeviceAntPlus
    {
        private const byte PowerOnlyPage = 0x10;

        public dravivioDeviceAntPower(dravivioDeviceAntInfo info) : base(info)
        {
        }

        protected override int Period
        {
            get { return dravivioDeviceAntDefine.ANT_PERIOD_POWERMETER; }
        }

        protected override void ReceiveRawData(byte[] data, ANT_Managed_Library.ANT_Channel channel)
        {
            if (data[0] != PowerOnlyPage)
                return;
            RecordValue(dravivioAttribute.Power, data[6] | data[7] << 8, ReaderSource.PowerMeter_general);
            if (data[3] != 0xFF)
                RecordValue(dravivioAttribute.Cadence, data[3], ReaderSource.PowerMeter_general);
        }
    }
}
