/*
 * Lets XmlSerializer store a TimeSpan, which it cannot write on its own, as an XML Schema duration
 * string. Implicit operators convert the wrapper to and from TimeSpan and TimeSpan?.
 */
using System;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace alroVel.IO
{
    [Serializable]
    [XmlSchemaProvider("TimeSpanSchema")]
    public class dravivioTimeSpanXmlWrapper : IXmlSerializable
    {
        private TimeSpan _value;

        public dravivioTimeSpanXmlWrapper()
        { 
            _value = TimeSpan.Zero;
        }

        public dravivioTimeSpanXmlWrapper(TimeSpan value)
        {
            _value = value;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            _value = XmlConvert.ToTimeSpan(reader.ReadElementContentAsString());
        }

        public void WriteXml(XmlWriter writer)
        {
            // Writes text only; the serializer supplies the enclosing element. For example, 90
            // minutes is written as PT1H30M.
            writer.WriteValue(XmlConvert.ToString(_value));
        }

        public static XmlQualifiedName TimeSpanSchema(XmlSchemaSet xs)
        {
            // Declares the type as xs:duration in generated schemas.
            return new XmlQualifiedName("duration", "http://www.w3.org/2001/XMLSchema");
        }

        public static implicit operator TimeSpan?(dravivioTimeSpanXmlWrapper o)
        {
            return o?._value;
        }

        public static implicit operator dravivioTimeSpanXmlWrapper(TimeSpan? o)
        {
            if (o != null)
                return new dravivioTimeSpanXmlWrapper { _value = o.Value };
            return null;
        }

        public static implicit operator TimeSpan(dravivioTimeSpanXmlWrapper o)
        {
            if (o != null)
                return o._value;
            return default(TimeSpan);
        }

        /// <summary>
        /// Unlike the nullable conversion, this maps TimeSpan.Zero to null, so a zero value leaves
        /// no element in the XML. Converting a null wrapper back to TimeSpan gives Zero again.
        /// </summary>
        public static implicit operator dravivioTimeSpanXmlWrapper(TimeSpan o)
        {
            if (o != default(TimeSpan))
                return new dravivioTimeSpanXmlWrapper { _value = o };
            return null;
        }
    }
}
