/*
 * Gives XmlSerializer a key/value pair with settable properties, which KeyValuePair<K,V> lacks,
 * and converts dictionaries to and from arrays of it so dictionaries can be saved as XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace alroVel.IO
{
    [XmlRoot("Pair")]
    [Serializable]
    public struct KeyValuePairSerializable<K, V>
    {
        public KeyValuePairSerializable(K key, V value)
        {
            this.Key = key;
            this.Value = value;
        }
        public KeyValuePairSerializable(KeyValuePair<K, V> pair)
        {
            this.Key = pair.Key;
            this.Value = pair.Value;
        }
        /// <summary>
        /// Key is written as an attribute and Value as element text, so K and V must both be types
        /// XmlSerializer can write as plain text.
        /// </summary>
        [XmlAttribute]
        public K Key { get; set; }

        [XmlText]
        public V Value { get; set; }

        public override string ToString()
        {
            return "[" + StringHelper.ToString(Key, "") + ", " + StringHelper.ToString(Value, "") + "]";
        }
    }

    public static class KeyValuePairSerializable
    { 
        public static KeyValuePairSerializable<K, V>[] DictToArray<K, V>(IDictionary<K, V> dict)
        {
            if (dict == null)
                return null;
            return dict.Select(p => new KeyValuePairSerializable<K, V>(p)).ToArray();
        }

        public static Dictionary<K, V> ArrayToDict<K, V>(KeyValuePairSerializable<K, V>[] array)
        {
            if (array == null)
                return null;
            // ToDictionary throws on a duplicate or null key, so the array must hold distinct,
            // non-null keys.
            return array.ToDictionary(i => i.Key, i => i.Value);
        }
    }
}
