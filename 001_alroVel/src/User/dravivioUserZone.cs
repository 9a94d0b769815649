/*
 * One training zone with an id, a threshold and a display color. Color is held as a
 * System.Drawing.Color and excluded from XML, while ColorValue exposes it as a packed ARGB int. Id
 * and ColorValue both carry dravivioSynchronizationMark(false). Id is write-once, with
 * int.MinValue as the unset marker.
 */
using alroVel.Synchronization;
using System;
using System.Drawing;
using System.Xml.Serialization;

namespace alroVel.User
{
    public class dravivioUserZone : dravivioPropertyChangeNotificator
    {
        public dravivioUserZone()
        { }
        /// <summary>
        /// Writes the fields directly, so the one-time Id check and change notifications are
        /// bypassed.
        /// </summary>
        public dravivioUserZone(int id, Color color, int thresholdValue)
        {
            _id = id;
            _color = color;
            _thresholdValue = thresholdValue;
        }

        public dravivioUserZone(int id, int thresholdValue)
            : this(id, DefaultColor, thresholdValue)
        {
        }
        /// <summary>
        /// Takes a packed ARGB int and converts it through the ColorValue setter.
        /// </summary>
        public dravivioUserZone(int id, int colorValue, int thresholdValue)
        {
            _id = id;
            ColorValue = colorValue;
            _thresholdValue = thresholdValue;
        }

        /// <summary>
        /// Public static field used by every zone built without an explicit color, so reassigning
        /// it changes the color of zones created afterwards.
        /// </summary>
        public static Color DefaultColor = Color.White;

        private Color _color;
        private int _thresholdValue;
        private int _id = Int32.MinValue;

        /// <summary>
        /// Value is in percent or Watts.
        /// </summary>
        public int ThresholdValue
        {
            get
            {
                return _thresholdValue;
            }
            set
            {
                _thresholdValue = value;
                OnPropertyChanged("ThresholdValue");
            }
        }
        [XmlIgnore()]
        public Color Color
        {
            get
            {
                return _color;
            }
            set
            {
                _color = value;
                OnPropertyChanged("Color");
            }
        }

        [dravivioSynchronizationMark(false)]
        public int ColorValue
        {
            get
            {
                // Rebuilds an ARGB int from the channels, e.g. opaque red gives 0xFFFF0000, read
                // as int -65536.
                return System.Drawing.Color.FromArgb(Color.A, Color.R, _color.G, Color.B).ToArgb();
            }
            set
            {
                // Writes the field directly, so unlike the Color setter it raises no change
                // notification.
                var color = System.Drawing.Color.FromArgb(value);
                _color = color;
            }
        }

        [dravivioSynchronizationMark(false)]
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                // Once any value other than int.MinValue is stored, a further assignment throws.
                // ParseZones sets 1, 2, 3 on new zones; setting them again would throw.
                if (_id != int.MinValue)
                    throw new InvalidOperationException("Id can be set just one time !!!");
                _id = value;
            }
        }

        public void Update(dravivioUserZone o)
        {
            this.UpdateFromObject(o);
        }

        public override string ToString()
        {
            return $"{Id}:{ThresholdValue}";
        }
    }
}
