using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Core.Random
{
    public static class RandomExtensions
    {
        /// <summary>
        /// A uniform draw over the enum's declared values.
        /// </summary>
        public static T NextEnum<T>(this IRandom random) where T : struct, System.Enum
        {
            var values = System.Enum.GetValues<T>();
            return values[random.Next(values.Length)];
        }

        /// <summary>
        /// A uniform element of the sequence; the default value for an empty one.
        /// </summary>
        public static T Next<T>(this IRandom random, IEnumerable<T> source)
        {
            var list = source as IList<T> ?? source.ToList();
            return list.Count == 0 ? default : list[random.Next(list.Count)];
        }
    }
}
