using alroVel.Device.PageReader.BLE;

namespace alroVel.Device.ANT
{
    /// <summary>
    /// ANT+ bike speed and cadence sensors. The combined sensor's page holds the time of the last crank event and the
    /// crank revolutions (bytes 0-3), then the time of the last wheel event and the wheel revolutions (bytes 4-7); the
    /// speed-only and cadence-only sensors' pages end with their event time and revolutions (bytes 4-7). Times in 1/1024 s.
    /// </summary>
    public class dravivioDeviceAntSpeedCadence : dravivioDeviceAntPlus
    {
        private readonly dravivioDeviceBleRevolutionsReader.RevolutionCounter crank = new dravivioDeviceBleRevolutionsReader.RevolutionCounter(ushort.MaxValue, 1024);
        private readonly dravivioDeviceBleRevolutionsReader.RevolutionCounter wheel = new dravivioDeviceBleRevolutionsReader.RevolutionCounter(ushort.MaxValue, 1024);

        public dravivioDeviceAntSpeedCadence(dravivioDeviceAntInfo info) : base(info)
        {
        }

        private int DeviceType
        {
            get { return AntID.TypeID; }
        }

        protected override int Period
        {
            get
            {
                switch (DeviceType)
                {
                    case dravivioDeviceAntDefine.ANT_DEVICE_TYPE_SPEED_ONLY:
                        return dravivioDeviceAntDefine.ANT_PERIOD_SPEEDONLY;
                    case dravivioDeviceAntDefine.ANT_DEVICE_TYPE_CADENCE_ONLY:
                        return dravivioDeviceAntDefine.ANT_PERIOD_CADENCE_ONLY;
                    default:
                        return dravivioDeviceAntDefine.ANT_PERIOD_COMBO;
                }
            }
        }

        protected override void ReceiveRawData(byte[] data, ANT_Managed_Library.ANT_Channel channel)
        {
            if (DeviceType == dravivioDeviceAntDefine.ANT_DEVICE_TYPE_COMBO)
                RecordCadence(crank.Record((uint)(data[2] | data[3] << 8), (ushort)(data[0] | data[1] << 8)));

            double? rate = (DeviceType == dravivioDeviceAntDefine.ANT_DEVICE_TYPE_CADENCE_ONLY ? crank : wheel)
                .Record((uint)(data[6] | data[7] << 8), (ushort)(data[4] | data[5] << 8));
            if (DeviceType == dravivioDeviceAntDefine.ANT_DEVICE_TYPE_CADENCE_ONLY)
                RecordCadence(rate);
            else if (rate.HasValue)
                RecordValue(dravivioAttribute.Speed, rate.Value * (Settings?.Circumference ?? User.Bike.dravivioBike.DEFAULT_PERIMETER), ReaderSource.ComboSensor);
        }

        private void RecordCadence(double? rate)
        {
            if (rate.HasValue)
                RecordValue(dravivioAttribute.Cadence, rate.Value * 60, ReaderSource.ComboSensor);
        }
    }
}
