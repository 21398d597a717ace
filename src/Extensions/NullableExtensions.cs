/*
 * Compares two nullables with values ordered before nulls: a value against null gives -1, null
 * against a value gives 1, two nulls give 0, and two values are decided by comparison.
 */
using System;

namespace Assets.Scripts.Extensions
{
    public static class NullableExtensions
    {
        public static int CompareTo<T>(
            this T? first,
            T? second,
            Func<T, object, int> comparison) where T : struct
        {
            if (first.HasValue && !second.HasValue) {
                return -1;
            }

            if (!first.HasValue) {
                if (second.HasValue) {
                    return 1;
                }

                return 0;
            }

            return comparison(first.Value, second.Value);
        }
    }
}
