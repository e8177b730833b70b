/*
 * A string-to-string map whose dictionary stays private: lookups go through Get, Contains and
 * AddOrUpdate, enumeration walks the live entries, and Values hands out a copy.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalritro.RemoteProcess.Data
{
    public class FingerprintValues : IEnumerable<KeyValuePair<string, string>>
    {
        #region FIELDS

        private readonly Dictionary<string, string> _values;

        #endregion

        #region CONSTRUCTORS

        public FingerprintValues()
        {
            _values = new Dictionary<string, string>();
        }

        /// <summary>
        /// Copies the given entries, so later changes to the source dictionary are not seen here.
        /// </summary>
        public FingerprintValues(IDictionary<string, string> values)
        {
            _values = new Dictionary<string, string>(values);
        }

        #endregion

        #region UTILS

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Returns the stored value, or the default (empty text unless one is given) when the key
        /// is missing.
        /// </summary>
        public string Get(string key, string @default = "")
        {
            string value;
            if (!_values.TryGetValue(key, out value))
            {
                value = @default;
            }

            return value;
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public void AddOrUpdate(string key, string value)
        {
            // Indexer assignment inserts a new key or overwrites an existing one, so a repeated
            // key never throws.
            _values[key] = value;
        }

        #endregion

        #region PROPERTIES

        public IDictionary<string, string> Values
        {
            // A fresh copy on each read, so edits to it never reach the stored entries.
            get { return new Dictionary<string, string>(_values); }
        }

        #endregion

        public override string ToString()
        {
            return $"{{{string.Join(",", Values.Select(kv => kv.Key.ToString() + "=" + kv.Value.ToString()).ToArray()) }}}";
        }
    }
}
