/*
 * Holds one career level's display data: its order, name, two logo URLs, level count and colour.
 * With XmlSerializer, Order is written as an attribute and the other read/write properties as
 * elements; NameUpperCase and ColorHexString are read-only views derived from the stored name and
 * colour.
 */
using System;
using System.Xml.Serialization;

namespace alroVel.User
{
    /// <summary>
    /// Contains career level information.
    /// </summary>
    public class dravivioUserCareerLevel
    {
        private int _order;
        private string _name;
        private string _logoVerticalUrl;
        private string _logoHorizontalUrl;
        private int _levelCount;
        private string _color;

        [XmlAttribute]
        public int Order
        {
            set { _order = value; }
            get { return _order; }
        }

        public string Name
        {
            get 
            {
                return _name;
            }
            set 
            {
                _name = value;
            }
        }

        /// <summary>
        /// Upper-cases the stored name through the string helper on every read; nothing is cached.
        /// </summary>
        public string NameUpperCase
        {
            get
            {
                return StringHelper.ToUpper(_name);
            }
        }

        public string LogoHorizontalUrl
        {
            set { _logoHorizontalUrl = value; }
            get { return _logoHorizontalUrl; }
        }

        public string LogoVerticalUrl
        {
            set { _logoVerticalUrl = value; }
            get { return _logoVerticalUrl; }
        }

        public int LevelCount
        {
            set { _levelCount = value; }
            get { return _levelCount; }
        }

        public string Color
        {
            set { _color = value; }
            get { return _color; }
        }

        /// <summary>
        /// Prefixes the stored colour with a hash, so ff8800 becomes #ff8800; a null or empty
        /// colour gives null rather than a lone #.
        /// </summary>
        public string ColorHexString
        {
            get
            {
                return string.IsNullOrEmpty(_color) ? null : "#" + _color;
            }
        }
    }//class
}
