using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The producer runs only on a miss, and its result is not stored.
        /// </summary>
        public static V GetOrElse<K, V>(this Dictionary<K, V> dictionary, K key, Func<V> valueProducer)
        {
            if (dictionary.TryGetValue(key, out var value)) {
                return value;
            }

            return valueProducer();
        }
        
        /// <summary>
        /// On a miss the produced value is stored, so the producer runs once per missing key.
        /// </summary>
        public static V GetOrAdd<K, V>(this Dictionary<K, V> dictionary, K key, Func<V> valueProducer)
        {
            if (dictionary.TryGetValue(key, out var value)) {
                return value;
            }
            
            return dictionary[key] = valueProducer();
        }

        /// <summary>
        /// The fallback is evaluated by the caller even when the key exists.
        /// </summary>
        public static V GetOrElse<K, V>(this Dictionary<K, V> dictionary, K key, V value)
        {
            return dictionary.GetOrElse(key, () => value);
        }

        /// <summary>
        /// When the key is absent, returns false and value is default.
        /// </summary>
        public static bool Remove<K, V>(this Dictionary<K, V> dictionary, K key, out V value)
        {
            if (dictionary.TryGetValue(key, out value)) {
                dictionary.Remove(key);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Merges two dictionaries, with rhs taking precedence over lhs (overwritten values).
        /// </summary>
        public static Dictionary<K, V> Merge<K, V>(this Dictionary<K, V> lhs, Dictionary<K, V> rhs)
        {
            // Example: lhs {a:1, b:2} and rhs {b:3} give {a:1, b:3}. Neither input is modified.
            var result = new Dictionary<K, V>(lhs.Count);

            foreach (var kvp in lhs) {
                if (!rhs.ContainsKey(kvp.Key)) {
                    result[kvp.Key] = kvp.Value;
                }
            }

            foreach (var kvp in rhs) {
                result[kvp.Key] = kvp.Value;
            }

            return result;
        }

        /// <summary>
        /// Calculates the difference between lhs and rhs, returning every element in rhs that is not equal in lhs.
        /// </summary>
        public static Dictionary<K, V> Difference<K, V>(this Dictionary<K, V> lhs, Dictionary<K, V> rhs)
        {
            // Only keys in both with unequal values are kept; keys only in rhs are left out.
            // Example: lhs {a:1, b:2}, rhs {b:3, c:4} give {b:3}.
            var result = new Dictionary<K, V>(rhs.Count);

            foreach (var kvp in rhs) {
                var key = kvp.Key;
                if (lhs.TryGetValue(key, out var value) && !Equals(value, kvp.Value)) {
                    result[key] = kvp.Value;
                }
            }

            return result;
        }

        /// <summary>
        /// With duplicate values, the last key enumerated wins. A null value throws, because it
        /// becomes a key.
        /// </summary>
        public static Dictionary<V, K> Reverse<K, V>(this Dictionary<K, V> dictionary)
        {
            var reversed = new Dictionary<V, K>(dictionary.Count);

            foreach (var kvp in dictionary) {
                reversed[kvp.Value] = kvp.Key;
            }

            return reversed;
        }

        /// <summary>
        /// Shallow copy; the values are shared.
        /// </summary>
        public static Dictionary<K, V> ToDictionary<K, V>(this Dictionary<K, V> dictionary)
        {
            return new Dictionary<K, V>(dictionary);
        }

        /// <summary>
        /// Unfortunate name, but this takes in a sequence of kvp's forming a dictionary.  Don't use on an existing dictionary.
        /// </summary>
        public static Dictionary<K, V> ToDictionary<K, V>(this IEnumerable<KeyValuePair<K, V>> prettyMuchADictionary)
        {
            // Duplicate keys throw ArgumentException.
            return prettyMuchADictionary.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        /// <summary>
        /// Checks if booth dictionaries have the same contents.  This differentiates from the default equals function in
        /// that is checks the content and not the reference.
        /// </summary>
        public static bool ContentEquals<K, V>(
            this Dictionary<K, V> dictionary,
            Dictionary<K, V> other)
        {
            if (ReferenceEquals(dictionary, other)) {
                return true;
            }

            if (ReferenceEquals(dictionary, null) || ReferenceEquals(other, null)) {
                return false;
            }

            if (dictionary.Count != other.Count) {
                return false;
            }

            // With equal counts and unique keys, no pair missing from other means equal contents.
            // Pairs are compared by both key and value.
            return !dictionary.Except(other).Any();
        }

        /// <summary>
        /// A hash of the contents, alike for dictionaries that are ContentEquals: each pair's hash is
        /// mixed, so that it depends on which value sits at which key, then summed, so that it does
        /// not depend on the dictionary's order.
        /// </summary>
        public static int ContentHashCode<K, V>(this Dictionary<K, V> dictionary)
        {
            var hash = 0;
            foreach (var pair in dictionary) {
                hash = unchecked(hash + HashCode.Combine(pair.Key, pair.Value));
            }
            return hash;
        }
    }
}
