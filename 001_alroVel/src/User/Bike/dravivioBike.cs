/*
 * Holds a bike's stored settings (weight, wheel perimeter, gear list and device configuration) and
 * reports changes through its base class's property-change notifications. Weight and Perimeter
 * fall back to their defaults when the stored value is outside a plausible range. Every add,
 * change or remove in Gears is relayed as one change of the Gears property, using a handler wired
 * in the constructor. EnsureDeviceConfiguration and EnsureGears fill in a configuration and a
 * default gear set only when none exists.
 */
using System;
using alroVel.Device;
using alroVel.Synchronization;

namespace alroVel.User.Bike
{
    public class dravivioBike : dravivioStorableObject
    {
        public const float DEFAULT_WEIGHT = 11;
        public const float DEFAULT_PERIMETER = 2.1f;

        /// <summary>
        /// Holds the raw value as set. Only the getter applies the range check, so an out-of-range
        /// value is kept but never returned.
        /// </summary>
        float _weight = DEFAULT_WEIGHT;
        float _perimeter = DEFAULT_PERIMETER;

        /// <summary>
        /// Created with the object, so Gears is not null when the constructor subscribes to its
        /// events.
        /// </summary>
        public dravivioGearList Gears { get; private set; } = new dravivioGearList();
        public dravivioBike()
        {
            Gears.ItemAdded += _gearList_ItemAction;
            Gears.ItemChanged += _gearList_ItemAction;
            Gears.ItemRemoved += _gearList_ItemAction;
        }

        /// <summary>
        /// Shared handler for all three list events. It turns any gear-list edit into a Gears
        /// property change, so listeners on the bike see edits made inside the list.
        /// </summary>
        void _gearList_ItemAction(object sender, EventArgs e)
        {
            OnPropertyChanged("Gears");
        }

        [System.Xml.Serialization.XmlElement()]
        public dravivioDeviceMainManagerConfiguration DeviceConfiguration { get; set; }

        /// <summary>
        /// In kilograms.
        /// </summary>
        public float Weight
        {
            get
            {
                // Values outside 1..50 kg are replaced on read. For example, a stored 0 or 80
                // reads as 11. The setter stores and notifies without checking.
                if (_weight < 1 || _weight > 50)
                {
                    return DEFAULT_WEIGHT;
                }
                return _weight;
            }
            set
            {
                _weight = value;
                OnPropertyChanged("Weight");
            }
        }

        /// <summary>
        /// In meters.
        /// </summary>
        public float Perimeter
        {
            get
            {
                // Valid range is 0.05..10 m. For example, a stored 0 reads as 2.1.
                if (_perimeter < 0.05 || _perimeter > 10)
                {
                    return DEFAULT_PERIMETER;
                }
                return _perimeter;
            }
            set
            {
                _perimeter = value;
                OnPropertyChanged("Perimeter");
            }
        }

        /// <summary>
        /// Creates a configuration only when none is set, so an existing one is kept.
        /// </summary>
        public void EnsureDeviceConfiguration()
        {
            if (DeviceConfiguration != null)
                return;

            DeviceConfiguration = new dravivioDeviceMainManagerConfiguration();
        }

        /// <summary>
        /// Seeds the list only when it is empty. Each Add re-sorts by ratio, so the final order is
        /// ascending front/rear ratio rather than the order written here. For example, 34-34 (1.0)
        /// ends first and 50-10 (5.0) ends last.
        /// </summary>
        public void EnsureGears()
        {
            if (Gears.Count > 0)
                return;

            Gears.Add(new dravivioGear(53, 11));
            Gears.Add(new dravivioGear(50, 10));
            Gears.Add(new dravivioGear(50, 11));
            Gears.Add(new dravivioGear(50, 12)); 
            Gears.Add(new dravivioGear(50, 13));
            Gears.Add(new dravivioGear(50, 14));
            Gears.Add(new dravivioGear(50, 15));
            Gears.Add(new dravivioGear(50, 17));
            Gears.Add(new dravivioGear(50, 19));
            Gears.Add(new dravivioGear(50, 23));
            Gears.Add(new dravivioGear(34, 11));
            Gears.Add(new dravivioGear(34, 12));
            Gears.Add(new dravivioGear(34, 14)); 
            Gears.Add(new dravivioGear(34, 15));
            Gears.Add(new dravivioGear(34, 17));
            Gears.Add(new dravivioGear(34, 19));
            Gears.Add(new dravivioGear(34, 21));
            Gears.Add(new dravivioGear(34, 23));
            Gears.Add(new dravivioGear(34, 25));
            Gears.Add(new dravivioGear(34, 27));
            Gears.Add(new dravivioGear(34, 30));
            Gears.Add(new dravivioGear(34, 34));
        }
    }
}
