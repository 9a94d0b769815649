/*
 * Extends the values reader for indoor riding. Power from the trainer's resistance controller is
 * capped at TRAINER_POWER_PRIORITY, so sources above 95 win over it. When a new speed becomes
 * current and no valid power above VIRTUAL_POWER_PRIORITY exists, power estimated by the trainer
 * from speed is fed in at priority 50, so any real power source replaces it.
 */
using alroVel.Threading;

namespace alroVel.Device.ValueReader
{
	public class dravivioDeviceIndoorValuesReader : dravivioDeviceValuesReader
	{
		public const int VIRTUAL_POWER_PRIORITY = 50;

		public const int TRAINER_POWER_PRIORITY = 95;

		private dravivioDeviceTrainer trainer;

		protected override void dataProvider_NewValue(dravivioDeviceAttributeValue val)
		{
			// Re-submitting at 95 stores the trainer's power below any source with higher
			// priority; the return skips passing the original value.
			if (val.Device == trainer.ResistanceControllerDevice && val.Attribute == dravivioAttribute.Power && val.Priority > TRAINER_POWER_PRIORITY) {
				var newVal = new dravivioDeviceAttributeValue(val.Device, val.Attribute, val.Value, TRAINER_POWER_PRIORITY);
				base.dataProvider_NewValue(newVal);
				return;
			}

			base.dataProvider_NewValue(val);

			if (!val.IsValid || val.Attribute != dravivioAttribute.Speed) return;
			// Only a speed that actually became the current value drives the estimate; a speed
			// rejected by the priority rules is ignored.
			if (GetCurrectValueByAttribute(dravivioAttribute.Speed) != val) return;
			var curPower = GetCurrectValueByAttribute(dravivioAttribute.Power);
			if (curPower != null && curPower.IsValid && curPower.Priority > dravivioDeviceIndoorValuesReader.VIRTUAL_POWER_PRIORITY) return;

			var virtualPower = 0d;
			// The value is fed only when the trainer reports it could compute power for this
			// speed.
			if (trainer.GetPowerFromSpeed(val.Value, out virtualPower)) {
				var virtualVal = new dravivioDeviceAttributeValue(val.Device, dravivioAttribute.Power, virtualPower, dravivioDeviceIndoorValuesReader.VIRTUAL_POWER_PRIORITY);
				base.dataProvider_NewValue(virtualVal);
			}
		}
		public dravivioDeviceIndoorValuesReader(dravivioIDeviceValuesProvidersContainer dataProvider, dravivioDeviceTrainer trainer) : base(dataProvider)
		{
			this.trainer = trainer;
		}
	}
}
