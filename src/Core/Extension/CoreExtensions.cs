/*
 * Small extension helpers: JSON text through JsonStringify, shuffling with the shared PcgRandom,
 * and switching a component's GameObject on or off.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core.Random;
using Assets.Scripts.Core.Serialization;
using UnityEngine;

namespace Assets.Scripts.Core.Extension
{
    public static class CoreExtensions
    {
        public static string ToJson(this object value)
        {
            return value.JsonStringify();
        }

        /// <summary>
        /// Shuffles the list in place (Fisher-Yates).
        /// </summary>
        public static void Shuffle<T>(this IList<T> list)
        {
            for (var i = list.Count - 1; i > 0; i--) {
                // j ranges from 0 to i inclusive because Next's max is exclusive. For 3 items, i
                // takes the values 2 then 1, and an empty or single-item list is left unchanged.
                var j = PcgRandom.Instance.Next(i + 1);
                (list[i], list[j]) = (list[j], list[i]);
            }
        }

        /// <summary>
        /// A shuffled copy; the source is left as it is.
        /// </summary>
        public static IEnumerable<T> Shuffled<T>(this IEnumerable<T> source)
        {
            // ToList builds a new list, so the shuffle never reorders the caller's collection.
            var list = source.ToList();
            list.Shuffle();
            return list;
        }

        public static void Activate(this Component component)
        {
            component.gameObject.SetActive(true);
        }

        public static void Deactivate(this Component component)
        {
            component.gameObject.SetActive(false);
        }
    }
}
