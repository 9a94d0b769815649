using System;

namespace alroVel.Device
{
    /// <summary>
    /// A reported value tied to its device. It expires VALID_TIME after construction and then stays
    /// invalid.
    /// </summary>
    public class dravivioDeviceAttributeValue : dravivioAttributeValue
    {
        /*
         * public members
         */
        public DateTime TimeStamp { get; } = DateTime.Now;

        /// <summary>
        /// standard validation time -> after this time if not updated attribute becomes outdated
        /// </summary>
        public static TimeSpan VALID_TIME { get; internal set; } = TimeSpan.FromSeconds(10);

        /*
         * private und internal members
         */
        private volatile bool isValid = true;

        /*
        * Konstruktoren
        */
        public dravivioDeviceAttributeValue(dravivioDevice device, dravivioAttribute attribute, double value, int priority = 0) : base(attribute, value)
        {
            Device = device;
            Priority = priority;
        }

        /*
         * property
         */
        public dravivioDevice Device { get; private set; }

        public int Priority { get; private set; }

        /// <summary>
        /// return if the attribute is no longer valid -> takes validation time into account
        /// </summary>
        public override bool IsValid
        {
            get
            {
                if (!base.IsValid)
                {
                    return false;
                }

                if (!isValid)
                {
                    return false;
                }

                // TimeStamp is fixed at creation, so with the default 10 s a value made at
                // 12:00:00 is invalid from 12:00:10 on.
                if (DateTime.Now.Subtract(TimeStamp) >= VALID_TIME)
                {
                    // Latched: a later increase of the shared static VALID_TIME cannot make this
                    // value valid again.
                    isValid = false;
                    return false;
                }

                return true;
            }
        }

        /*
         * delegates
         */

        /// <summary>
        /// A value action in which devices can report attribute values
        /// </summary>
        public delegate void dravivioDeviceAttributeValueAction(dravivioDeviceAttributeValue val);
    }
}
