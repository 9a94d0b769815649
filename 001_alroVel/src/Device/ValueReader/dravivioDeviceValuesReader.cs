/*
 * Keeps one current value per attribute from all attached providers, chooses between sources by
 * priority, and raises ValueChanged for each accepted value. Provider values arrive through
 * dataProvider_NewValue. Values from the left and right devices of a distributed pedal system are
 * merged into values attributed to the pedal checker's final device, with power summed and a
 * balance derived. A timer created with 2000 and started at once calls InvalidationCheck to report
 * values that have become invalid. Dispose detaches from the provider and stops the timer.
 */
using alroVel.Collections;
using alroVel.Device.Controller;
using alroVel.Threading;
using System;
using System.Collections.Generic;
using System.Linq;

namespace alroVel.Device.ValueReader
{
	public class dravivioDeviceValuesReader : dravivioEventRaiser, dravivioIValuesReader, IDisposable
	{
		private Dictionary<dravivioAttribute, dravivioDeviceAttributeValue> curValues = new Dictionary<dravivioAttribute, dravivioDeviceAttributeValue>();
		private dravivioValidCheckHelper<dravivioAttribute> valuesValidCheckHelper = new dravivioValidCheckHelper<dravivioAttribute>();

		private readonly dravivioDevicePedalCheck pedalCheck = new dravivioDevicePedalCheck();

		private dravivioIDeviceValuesProvidersContainer dataProvider;
		private OneTickTimer tmrInvalidator;

		public dravivioDeviceValuesReader(dravivioIDeviceValuesProvidersContainer dataProvider)
		{
			tmrInvalidator = new OneTickTimer(InvalidationCheck, 2000);
			tmrInvalidator.Start(0);
			this.dataProvider = dataProvider;
			dataProvider.NewValue += dataProvider_NewValue;
		}

		private void InvalidationCheck(object sender)
		{
			List<dravivioDeviceAttributeValue> invalidatedValues;
			// Invalid values are collected under the lock, but events are raised after it is
			// released, so handlers run without holding curValues.
			lock (curValues) {
				invalidatedValues = valuesValidCheckHelper.GetNewInvalidValues(curValues.Values, v => v.Attribute).ToList();
			}
			foreach (var val in invalidatedValues)
				CallEvent(_ValueChanged, val);
			pedalCheck.InvalidationCheck();
		}

		public dravivioDevicePedalCheck PedalController => pedalCheck;

		protected virtual void dataProvider_NewValue(dravivioDeviceAttributeValue val)
		{
			// Invalid values and values without a device are dropped and never stored or raised.
			if (!val.IsValid || val.Device == null) return;

			// Power from a device the pedal check rejects is discarded before any merging.
			if (val.Attribute == dravivioAttribute.Power && !pedalCheck.CheckDevice(val.Device))
				return;

			if (pedalCheck.LeftPedal == val.Device || pedalCheck.RightPedal == val.Device) {
				if (pedalCheck.DistributedSystem) {
					if (val.Attribute == dravivioAttribute.Power) {
						var otherDevice = pedalCheck.LeftPedal == val.Device ? pedalCheck.RightPedal : pedalCheck.LeftPedal;
						var otherPower = otherDevice?.GetCurrectValueByAttribute(dravivioAttribute.Power);
						// When the other pedal has no valid power, this pedal's value is doubled,
						// e.g. 110 W becomes 220 W.
						if (otherPower != null && otherPower.IsValid) {
							double balance;
							// Balance is the right pedal's share in percent: left 120 W with right
							// 80 W, or right 80 W with left 120 W, both give 80 / 200 * 100 = 40.
							if (val.Device == pedalCheck.LeftPedal)
								balance = otherPower.Value / (val.Value + otherPower.Value) * 100;
							else
								balance = val.Value / (val.Value + otherPower.Value) * 100;
							// With both pedals at 0 W the division above gives NaN, so balance is
							// forced to 50.
							if (val.Value + otherPower.Value == 0)
								balance = 50;
							// The balance goes through this method recursively before the summed
							// power, e.g. 120 + 80 = 200 W on the final device at the incoming
							// priority.
							val = new dravivioDeviceAttributeValue(pedalCheck.FinalDevice, dravivioAttribute.Power, otherPower.Value + val.Value, val.Priority);
							dataProvider_NewValue(new dravivioDeviceAttributeValue(
								pedalCheck.FinalDevice,
								dravivioAttribute.PowerBalance,
								balance,
								dravivioDevicePriorities.GetPriorityForReader(ReaderSource.PowerMeter_Pedal, dravivioAttribute.PowerBalance)));
						} else
							val = new dravivioDeviceAttributeValue(pedalCheck.FinalDevice, dravivioAttribute.Power, val.Value * 2, val.Priority);
					} else if (val.Attribute == dravivioAttribute.Cadence) {
						var otherDevice = pedalCheck.LeftPedal == val.Device ? pedalCheck.RightPedal : pedalCheck.LeftPedal;
						var otherCadence = otherDevice?.GetCurrectValueByAttribute(dravivioAttribute.Cadence);
						// Cadence from two pedals takes the larger value rather than a sum.
						if (otherCadence != null && otherCadence.IsValid)
							val = new dravivioDeviceAttributeValue(pedalCheck.FinalDevice, dravivioAttribute.Cadence, Math.Max(otherCadence.Value, val.Value), val.Priority);
						else
							val = new dravivioDeviceAttributeValue(pedalCheck.FinalDevice, dravivioAttribute.Cadence, val.Value, val.Priority);
					} else if (val.Device != pedalCheck.FinalDevice)
						val = new dravivioDeviceAttributeValue(pedalCheck.FinalDevice, val.Attribute, val.Value, val.Priority);
				}
			}
			// A stored valid value with higher priority wins; at equal priority the stored device
			// keeps the slot until its value becomes invalid, while the same device updates it. An
			// invalid stored value is always replaced.
			lock (curValues) {
				var curVal = curValues.GetValueOrDefault(val.Attribute);
				if (curVal != null && curVal.IsValid) {
					if (curVal.Priority > val.Priority) return;
					if (curVal.Priority == val.Priority && curVal.Device != val.Device) return;
				}
				curValues[val.Attribute] = val;
			}
			CallEvent(_ValueChanged, val);
		}

		public dravivioDeviceAttributeValue[] CurrentValues {
			get {
				lock (curValues)
					return curValues.Values.ToArray();
			}
		}

		/// <summary>
		/// Scans a fresh snapshot copy and returns null for an attribute never stored; a stored
		/// value that has since become invalid is still returned.
		/// </summary>
		public dravivioDeviceAttributeValue GetCurrectValueByAttribute(dravivioAttribute AttributeType)
		{
			return CurrentValues.FirstOrDefault(obj => obj.Attribute == AttributeType);
		}

		dravivioAttributeValue[] dravivioIValuesReader.CurrentValues => CurrentValues;

		dravivioAttributeValue dravivioIValuesReader.GetCurrectValueByAttribute(dravivioAttribute AttributeType)
		{
			return GetCurrectValueByAttribute(AttributeType);
		}

		public event dravivioAttributeValue.dravivioAttributeValueAction ValueChanged {
			add { _ValueChanged += value; }
			remove { _ValueChanged -= value; }
		}

		private dravivioWeakEvent<dravivioAttributeValue.dravivioAttributeValueAction> _ValueChanged;

		/// <summary>
		/// Removes the provider subscription; the timer field is nulled so a second call skips
		/// disposing it again.
		/// </summary>
		public void Dispose()
		{
			dataProvider.NewValue -= dataProvider_NewValue;
			pedalCheck.Dispose();
			if (tmrInvalidator != null) {
				tmrInvalidator.Dispose();
				tmrInvalidator = null;
			}
		}
	}
}
