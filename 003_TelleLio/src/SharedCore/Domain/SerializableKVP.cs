/*
 * Converts between a string dictionary and a list of key/value objects in both directions, with
 * equality and hashing based on Key alone.
 */
using System;
using System.Collections.Generic;

namespace SharedCore.Domain
{
    public class SerializableKVP
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public static List<SerializableKVP> ListFromDictionary(Dictionary<string, string> pItems) 
        {
            List<SerializableKVP> rtnLst = new List<SerializableKVP>();
            // The list follows the dictionary's enumeration order.
            foreach (var item in pItems)
            {
                rtnLst.Add(new SerializableKVP(item.Key, item.Value));
            }
            return rtnLst;
        }

        public static Dictionary<string, string> ToDictionary(List<SerializableKVP> pItems)
        {
            Dictionary<string, string> rtnKeys = new Dictionary<string, string>();
            foreach (var item in pItems)
            {
                // Dictionary.Add throws on a repeated key or a null key, so the list must hold
                // unique, non-null keys.
                rtnKeys.Add(item.Key, item.Value);
            }
            return rtnKeys;
        }

        public SerializableKVP() { }

        public SerializableKVP(string k, string v) 
        {
            Key = k;
            Value = v;
        }

        /// <summary>
        /// This throws when Key is null; two pairs with the same key but different values hash and
        /// compare as equal.
        /// </summary>
        public override int GetHashCode()
        {
            return Key.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            SerializableKVP other = obj as SerializableKVP;
            if (other == null)
            {
                return false;
            }

            return Object.Equals(Key, other.Key);
        }
    }
}
