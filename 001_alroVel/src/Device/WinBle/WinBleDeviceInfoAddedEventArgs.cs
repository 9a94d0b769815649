/*
 * Carries a scanned device description through the scanner's Added event.
 */
namespace alroVel.Device.WinBle
{
	public class WinBleDeviceInfoAddedEventArgs
	{
		public WinBleDeviceInfo DeviceInfo { get; set; }
	}
}
