/*
 * Averages grid locations into a Vector2 centre point and returns Location.Invalid for an empty
 * sequence.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Models;
using UnityEngine;

namespace Assets.Scripts.Extensions
{
    public static class IEnumerableExtensions
    {
        public static Vector2 Average(this IEnumerable<Location> locations)
        {
            // The sequence is turned into a collection once, so a lazy query is not enumerated
            // twice, once for Count and once for the sums.
            var collection = locations as ICollection<Location> ?? locations.ToArray();
            if (collection.Count <= 0) {
                return Location.Invalid;
            }

            var totalX = 0f;
            var totalY = 0f;

            foreach (var location in collection) {
                totalX += location.X;
                totalY += location.Y;
            }

            // E.g. (0,0) and (1,2) average to (0.5, 1).
            var x = totalX / collection.Count;
            var y = totalY / collection.Count;
            return new Vector2(x, y);
        }
    }
}
