namespace alroVel.Device.ANT
{
    /// <summary>
    /// ANT+ heart rate monitor: every page ends with the computed heart rate (byte 7, bpm).
    /// </summary>
    public class dravivioDeviceAntHeartRate : dravivioDeviceAntPlus
    {
        public dravivioDeviceAntHeartRate(dravivioDeviceAntInfo info) : base(info)
        {
        }

        protected override int Period
        {
            get { return dravivioDeviceAntDefine.ANT_PERIOD_HEART_RATE; }
        }

        protected override void ReceiveRawData(byte[] data, ANT_Managed_Library.ANT_Channel channel)
        {
            if (data[7] != 0)
                RecordValue(dravivioAttribute.HeartRate, data[7], ReaderSource.HeartRateSensor);
        }
    }
}
