/*
 * Stores lists of values grouped under keys in one dictionary, exposed read-only through Data. Add
 * fails on an existing key, while Update replaces an entry or inserts a new one. Get and the
 * indexer create an empty list for a missing key.
 */
using System.Collections.Generic;

namespace DrawingTool
{
    /// <summary>
    /// Get by Key,Value, support multi key and multi value<para> aggregated key -> value </para>
    /// </summary>
    public class GraphicManager<TKey, TValue>
    {
        private readonly Dictionary<TKey, List<TValue>> _data = new ();

        /// <summary>
        /// Data collection
        /// </summary>
        public IReadOnlyDictionary<TKey, List<TValue>> Data => _data;

        /// <summary>
        /// Add a key,value collection
        /// </summary>
        public void Add(TKey key, List<TValue> value)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key, so use Update to replace
            // an existing entry.
            _data.Add(key, value);
        }

        /// <summary>
        /// Remove by key
        /// </summary>
        public void Remove(TKey key)
        {
            // Removing a key that is not present does nothing.
            _data.Remove(key);
        }

        /// <summary>
        /// UpdateData by key
        /// </summary>
        public void Update(TKey key, List<TValue> value)
        {
            _data[key] = value;
            
        }

        /// <summary>
        /// Get associated value by key. If not exist, initialize it
        /// </summary>
        public List<TValue> Get(TKey key)
        {
            // The empty list for a missing key is stored in the dictionary, so items added to the
            // returned list stay under that key.
            if (!_data.ContainsKey(key)) _data.Add(key, new List<TValue>());

            return _data[key];
        }

        /// <summary>
        /// Get associated value by key.
        /// </summary>
        public List<TValue> this[TKey key] => Get(key);
    }
}
