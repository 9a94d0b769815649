/*
 * Identifies a serial-attached device by its port name and reports USB as its connection
 * interface.
 */
namespace alroVel.Device.COM
{
	public class dravivioDeviceComInfo : dravivioDeviceInfo
	{
        private string _portName;
		public string ComPortName
		{
			get
            {
                return _portName;
            }
			set
            {
                _portName = value;
            }
		}

        public override dravivioDeviceConnectionInterface ConnectionInterface
        {
            get
            {
                return dravivioDeviceConnectionInterface.USB;
            }
        }

        public override string ToString()
        {
            // When there is no represented trainer info, or it gives no name, the text reads
            // "device on [COM3]" for port COM3.
            var name = representedTrainerInfo?.GetFullName(true) ?? "device";
            return $"{name} on [{_portName}]";
        }
    }
}
