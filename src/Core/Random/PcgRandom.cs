/*
 * Each output advances a 64-bit linear congruential state, then derives a 32-bit value from the
 * old state by an xor-shift and a rotation chosen by its top bits. The other methods scale that
 * value: doubles divide it into [0, 1), floats use its top 24 bits, and bounded ints scale a
 * double over the range. The shared Instance is seeded from the current UTC tick count.
 */
namespace Assets.Scripts.Core.Random
{
    /// <summary>
    /// A permuted congruential generator (PCG-XSH-RR, 64-bit state, 32-bit output). Max bounds
    /// are exclusive; a max at or below min gives min. Calls are locked, so one instance serves
    /// every thread.
    /// </summary>
    public sealed class PcgRandom : IRandom
    {
        private const ulong Multiplier = 6364136223846793005UL;
        private const ulong Increment = 1442695040888963407UL;

        public static readonly PcgRandom Instance = new PcgRandom((ulong) System.DateTime.UtcNow.Ticks);

        private readonly object _lock = new object();
        private ulong _state;

        public PcgRandom(ulong seed)
        {
            // The seed is offset and one output is discarded, so the first value a caller receives
            // comes from a state that has already been stepped once.
            _state = seed + Increment;
            NextUInt();
        }

        private uint NextUInt()
        {
            lock (_lock) {
                var old = _state;
                _state = unchecked(old * Multiplier + Increment);
                // The output is taken from the old state, before the step above. The cast to uint
                // keeps the low 32 bits of the shifted value.
                var xorShifted = (uint) (((old >> 18) ^ old) >> 27);
                // The top five bits give a rotation from 0 to 31. With -rotation & 31, a rotation
                // of 0 shifts left by 0, and the result is unchanged.
                var rotation = (int) (old >> 59);
                return (xorShifted >> rotation) | (xorShifted << (-rotation & 31));
            }
        }

        /// <summary>
        /// Dropping the top bit keeps the result from being negative.
        /// </summary>
        public int Next() => (int) (NextUInt() >> 1);

        public int Next(int max) => Next(0, max);

        public int Next(int min, int max)
        {
            if (max <= min) {
                return min;
            }

            // The range is widened to long so a span such as int.MinValue to int.MaxValue cannot
            // overflow. For example, Next(2, 5) scales a double in [0, 1) by 3, truncates to 0, 1
            // or 2, and adds 2.
            return (int) (min + (long) (NextDouble() * ((long) max - min)));
        }

        public bool NextBool() => (NextUInt() & 1) == 0;

        public double NextDouble() => NextUInt() / 4294967296.0;

        public double NextDouble(double max) => NextDouble(0, max);

        public double NextDouble(double min, double max) => max <= min ? min : min + NextDouble() * (max - min);

        /// <summary>
        /// Using only the top 24 bits makes every result exactly representable as a float, and the
        /// result stays below 1.
        /// </summary>
        public float NextFloat() => (float) (NextUInt() >> 8) / (1 << 24);

        public float NextFloat(float max) => NextFloat(0, max);

        public float NextFloat(float min, float max) => max <= min ? min : min + NextFloat() * (max - min);

        /// <summary>
        /// The max is short.MaxValue + 1 because bounds are exclusive, which lets short.MaxValue
        /// itself be drawn.
        /// </summary>
        public short NextShort() => (short) Next(short.MinValue, short.MaxValue + 1);

        public short NextShort(short min) => (short) Next(min, short.MaxValue + 1);

        public short NextShort(short min, short max) => (short) Next(min, max);
    }
}
