using System.Collections.Generic;
using System.Linq;

namespace LANDALIA.TalteRo
{
    /// <summary>
    /// Extensions for the <see cref="Dictionary{TKey,TValue}"/> class.
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Contains any key from the specified enumeration.
        /// </summary>
        /// <typeparam name="TKey">The type of the key.</typeparam>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="dictionary">The dictionary.</param>
        /// <param name="keys">The keys.</param>
        /// <returns>True if the dictionary contains any key from the enumeration, false otherwise.</returns>
        public static bool ContainsAnyKey<TKey,TValue>(this Dictionary<TKey,TValue> dictionary,IEnumerable<TKey> keys)
        {
            foreach (TKey key in keys)
            {
                // Stops at the first key found. An empty keys sequence returns false, and a null
                // key makes ContainsKey throw.
                if (dictionary.ContainsKey(key))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
