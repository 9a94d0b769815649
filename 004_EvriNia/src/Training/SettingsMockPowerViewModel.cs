/*
 * Lets the user set the power reported by mock devices. The constructor collects each device whose
 * info is mock info, the getter reads the first one, the setter writes to all of them, and
 * DoUnload saves the bike only after a change.
 */
using System.Linq;
using alroVel.Device;
using alroVel.Device.Mock;
using alroVel.User;

namespace EvriNia.Training
{

	public class SettingsMockPowerViewModel : ViewModelBase
	{
		private const int GUI_POWER_NA = -10;

		private dravivioUser _user;
		private dravivioDeviceMockInfo[] _mockTrainerInfo;
		private bool _saveBike;
		
		public SettingsMockPowerViewModel(dravivioUser user)
		{
			_user = user;

			dravivioDevice[] devices = _user.DeviceManager.Devices;
			_mockTrainerInfo = (from x in devices select x.DeviceInfo as dravivioDeviceMockInfo into info
				where info != null select info).ToArray();
		}		

		public int MockPower
		{
			get
			{
				// With no mock devices the value reads as -1, and any negative power maps to
				// GUI_POWER_NA, so MockPowerStr shows "N/A".
				int res = _mockTrainerInfo.Length == 0 ? -1 : _mockTrainerInfo[0].Power;
				return res >= 0 ? res : GUI_POWER_NA;
			}
			set
			{
				// Negative input is stored as -1: setting -5 stores -1, which reads back as -10
				// and shows "N/A".
				if (value < 0)
				{
					value = -1;
				}
				if (_mockTrainerInfo.Length == 0 || _mockTrainerInfo[0].Power == value)
                {
					return;
                }					
				foreach (dravivioDeviceMockInfo info in _mockTrainerInfo)
				{
					info.Power = value;
				}
				_saveBike = true;
				NotifyOfPropertyChange(nameof(MockPower));
				NotifyOfPropertyChange(nameof(MockPowerStr));
			}
		}

		public string MockPowerStr
		{
			get
			{
				int power = MockPower;
				return power >= 0 ? $"{power:0} W" : "N/A";
			}
		}

		public bool ShowMockPower
		{
			get
			{
				return _mockTrainerInfo != null;
			}
		}

		protected override void DoUnload()
		{
			if (_saveBike)
			{
				_user.Bike.Save();
			}
		}

	}

}
