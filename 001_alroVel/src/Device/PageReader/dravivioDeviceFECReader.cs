namespace alroVel.Device.PageReader
{
    /// <summary>
    /// The data pages (8 bytes) of an ANT+ fitness equipment (FE-C) trainer: General FE Data (page 16: speed in 0.001 m/s,
    /// heart rate) and Specific Trainer Data (page 25: cadence in rpm, 12-bit power in W); 0xFF (0xFFF) marks an
    /// invalid value.
    /// </summary>
    public class dravivioDeviceFECReader : dravivioDevicePageReader
    {
        public const byte GeneralDataPage = 0x10;
        public const byte TrainerDataPage = 0x19;

        public override dravivioAttributeValue[] ReceiveData(byte[] page)
        {
            if (page == null || page.Length < 8)
                return null;

            switch (page[0])
            {
                case GeneralDataPage:
                    var speed = new dravivioAttributeValue(dravivioAttribute.Speed, BitConverterHelper.ToUInt16(page, 4) * 0.001);
                    return page[6] == 0xFF ? new[] { speed } : new[] { speed, new dravivioAttributeValue(dravivioAttribute.HeartRate, page[6]) };
                case TrainerDataPage:
                    int power = page[5] | (page[6] & 0x0F) << 8;
                    var values = new System.Collections.Generic.List<dravivioAttributeValue>();
                    if (page[2] != 0xFF)
                        values.Add(new dravivioAttributeValue(dravivioAttribute.Cadence, page[2]));
                    if (power != 0xFFF)
                        values.Add(new dravivioAttributeValue(dravivioAttribute.Power, power));
                    return values.ToArray();
            }
            return new dravivioAttributeValue[0];
        }
    }
}
