/*
 * Represents one front/rear tooth-count pair and exposes their ratio. The public constructor and
 * both setters reject counts that are not positive. The private parameterless constructor leaves
 * both counts at -1 as an unset marker.
 */
using System;
using System.Xml.Serialization;

namespace alroVel.User.Bike
{
    public class dravivioGear : dravivioPropertyChangeNotificator
    {
        private const string PN_GEAR_RATIO = "GearRatio";

        private int _frontCount;
        private int _rearCount;

        private dravivioGear() 
        {
            // With both counts at -1, GearRatio reads 1.0 (-1 / -1).
            _frontCount = -1;
            _rearCount = -1;
        }

        public dravivioGear(int frontCount, int rearCount)
        {
            if (frontCount <= 0)
            {
                throw new ArgumentOutOfRangeException("frontCount");
            }
            if (rearCount <= 0)
            {
                throw new ArgumentOutOfRangeException("rearCount");
            }
            _frontCount = frontCount;
            _rearCount = rearCount;
        }

        [XmlAttribute("front")]
        public int FrontCount
        {
            get
            {
                return _frontCount;
            }
            set
            {
                // Zero or negative counts throw, which keeps the divisor and dividend of GearRatio
                // positive once set.
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _frontCount = value;
                OnPropertyChanged("FrontCount");
                // GearRatio depends on this count, so its change is raised too. dravivioGearList
                // re-sorts in its propChanger_PropertyChanged override.
                OnPropertyChanged(PN_GEAR_RATIO);
            }
        }
        [XmlAttribute("rear")]
        public int RearCount
        {
            get
            {
                return _rearCount;
            }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                _rearCount = value;
                // A rear change alters the ratio just as a front change does.
                OnPropertyChanged(PN_GEAR_RATIO);
            }
        }

        [XmlIgnore()]
        public float GearRatio
        {
            get
            {
                // Front divided by rear as floats, e.g. 50/10 = 5.0 and 34/34 = 1.0. It is left
                // out of XML because it derives from the two counts.
                return (float)_frontCount / (float)_rearCount;
            }
        }

        public override string ToString()
        {
            // Formats as front-rear, e.g. 50-11.
            return String.Format("{0:0}-{1:0}", _frontCount, _rearCount);
        }
    }
}
