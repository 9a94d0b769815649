/*
 * Plain data holders for split results: one dravivioRouteSplitResult per named split at a
 * distance, each carrying an array of per-user results. Simple values serialize as XML attributes,
 * and UserResults becomes a nested element.
 */
using System;

namespace alroVel.Route.SplitResult
{
    /// <summary>
    /// Split results of an user on a split
    /// </summary>
    public class dravivioUserSplitResult
    {
        [System.Xml.Serialization.XmlAttribute]
        public int Position { get; set; }
        private int _timeMs;
        /// <summary>
        /// _time mirrors _timeMs and is written only by the TimeMs setter, so the two stay in step:
        /// 83500 ms gives 00:01:23.500.
        /// </summary>
        private TimeSpan _time;
        [System.Xml.Serialization.XmlAttribute]
        public int TimeMs
        {
            get
            {
                return _timeMs;
            }
            set
            {
                // Skipping equal values also covers the default of 0, for which _time already
                // holds TimeSpan.Zero.
                if (_timeMs == value)
                    return;
                _timeMs = value;
                _time = TimeSpan.FromMilliseconds(_timeMs);
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public TimeSpan Time
        {
            get { return _time; }
        }

        [System.Xml.Serialization.XmlAttribute]
        public int UserId { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string UserName { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string UserAvatarURL { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string UserCountryCode { get; set; }

        /// <summary>
        /// Not serialized and not filled by the API parser, so it stays false unless something else
        /// sets it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public bool Highlight { get; set; }
    }

    /// <summary>
    /// Split results for a single split contain results for different users.
    /// </summary>
    public class dravivioRouteSplitResult
    {
        [System.Xml.Serialization.XmlAttribute]
        public int Distance { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string SplitName { get; set; }

        public dravivioUserSplitResult[] UserResults { get; set; }
    }
}
