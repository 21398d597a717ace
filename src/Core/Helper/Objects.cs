namespace Assets.Scripts.Core.Helper
{
    /// <summary>
    /// Hash helpers for Equals/GetHashCode pairs.
    /// </summary>
    public static class Objects
    {
        /// <summary>
        /// Combines the hash codes of the given values in order; null values hash as 0.
        /// </summary>
        public static int HashCode(params object[] values)
        {
            unchecked {
                var hash = 17;
                foreach (var value in values) {
                    hash = hash * 31 + (value?.GetHashCode() ?? 0);
                }
                return hash;
            }
        }

        /// <summary>
        /// The same combination, meant for value types (boxed here).
        /// </summary>
        public static int ValueTypeHashCode(params object[] values)
        {
            return HashCode(values);
        }
    }
}
