/*
 * Argument guards grouped under Hard. IsTrue calls the message delegate only after the condition
 * has failed, so building the message costs nothing on success. IsFalse negates its condition and
 * passes it to IsTrue.
 */
using System;

namespace Assets.Scripts.Core.Validate
{
    public static class Validate
    {
        /// <summary>
        /// Checks that throw when they fail.
        /// </summary>
        public static class Hard
        {
            public static void IsTrue(bool condition, Func<string> message)
            {
                if (!condition) {
                    throw new ArgumentException(message());
                }
            }

            public static void IsFalse(bool condition, Func<string> message)
            {
                IsTrue(!condition, message);
            }

            public static void IsNotNull(object value)
            {
                if (value == null) {
                    // The reported parameter name is "value", whatever the caller's argument was
                    // called.
                    throw new ArgumentNullException(nameof(value));
                }
            }
        }
    }
}
