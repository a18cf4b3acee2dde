/*
 * Identifies an instrument by its communication key plus its serial number and serves as the key
 * of instrument dictionaries such as the one the data log job walks. The constructor joins both
 * parts into one string, and Equals and GetHashCode both use that string only, so two instances
 * built from the same key and serial act as the same dictionary key. For example, Undefined with
 * serial "123" gives "Undefined_123", and ToString shows "Undefined (123)".
 */
namespace EldeTra.Core
{
    using System;
    using EldeTra.instruments;

    public class UniqueKey :  IEquatable<UniqueKey>
    {
        private string _uniqueKey;
        private EldeTra.instruments.InstrumentCommunications.KeyE _key;
        private string _serial;

        public bool Equals(UniqueKey other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // string.Equals compares ordinally, so the serial match is case-sensitive.
            if (!string.Equals(_uniqueKey, other._uniqueKey))
            {
                return false;
            }

            return true;
        }

        public static UniqueKey Get(EldeTra.instruments.InstrumentCommunications.KeyE key, string serial)
        {
            return new UniqueKey(key, serial);
        }

        public static UniqueKey Get(string key, string serial)
        {
            var k = InstrumentCommunications.KeyE.Undefined;
            // Enum.TryParse here is case-sensitive and also accepts numeric text such as "0". When
            // parsing fails the result is null, so callers must check for it.
            if (Enum.TryParse(key, out k))
            {
                return new UniqueKey(k, serial);
            }

            return null;
        }

        public string UniqueKeyAsString
        {
            get
            {
                return _uniqueKey;
            }
        }

        public InstrumentCommunications.KeyE Key
        {
            get
            {
                return _key;
            }
            private set
            {
                _key = value;
            }
        }

        public string Serial
        {
            get
            {
                return _serial;
            }
            private set
            {
                _serial = value;
            }
        }

        public UniqueKey(InstrumentCommunications.KeyE key, string serial)
        {
            _uniqueKey = string.Concat(key.ToString(), "_", serial);
            _key = key;
            _serial = serial;
        }

        public override bool Equals(Object obj)
        {
            UniqueKey uniqueKey = obj as UniqueKey;

            if (uniqueKey == null)
            {
                return false;
            }
            else
            {
                return Equals(uniqueKey);
            }
        }

        /// <summary>
        /// Hashes the same combined string that Equals compares, so equal keys always produce equal
        /// hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            if (_uniqueKey == null)
            {
                return 0;
            }
            else
            {
                return _uniqueKey.GetHashCode();
            }
        }

        public override string ToString()
        {
            return _key.ToString() + " (" + _serial + ")";
        }
    }
}
