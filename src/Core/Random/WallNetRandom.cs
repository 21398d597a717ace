/*
 * Every draw goes through one System.Random under a lock on that object, and each bounded overload
 * feeds the two-bound form of its kind, which checks the range before drawing.
 */
namespace Assets.Scripts.Core.Random
{
    /// <summary>
    /// IRandom over System.Random, with the same bounds as PcgRandom. Calls are locked, so one
    /// instance serves every thread.
    /// </summary>
    public sealed class WallNetRandom : IRandom
    {
        public static readonly WallNetRandom Instance = new WallNetRandom(new System.Random());

        private readonly System.Random _random;

        public WallNetRandom(System.Random random)
        {
            _random = random;
        }

        public int Next()
        {
            lock (_random) return _random.Next();
        }

        public int Next(int max) => Next(0, max);

        public int Next(int min, int max)
        {
            // An empty or inverted range gives min instead of System.Random's exception, so
            // Next(0) gives 0 and Next(5, 3) gives 5.
            if (max <= min) {
                return min;
            }

            lock (_random) return _random.Next(min, max);
        }

        public bool NextBool() => Next(2) == 0;

        public double NextDouble()
        {
            lock (_random) return _random.NextDouble();
        }

        public double NextDouble(double max) => NextDouble(0, max);

        public double NextDouble(double min, double max) => max <= min ? min : min + NextDouble() * (max - min);

        public float NextFloat()
        {
            lock (_random) return _random.NextSingle();
        }

        public float NextFloat(float max) => NextFloat(0, max);

        public float NextFloat(float min, float max) => max <= min ? min : min + NextFloat() * (max - min);

        /// <summary>
        /// The exclusive bound is widened to 32768 as an int, so 32767 can be drawn.
        /// </summary>
        public short NextShort() => (short) Next(short.MinValue, short.MaxValue + 1);

        public short NextShort(short min) => (short) Next(min, short.MaxValue + 1);

        /// <summary>
        /// Here max stays exclusive, so NextShort(0, 10) gives 0 to 9.
        /// </summary>
        public short NextShort(short min, short max) => (short) Next(min, max);
    }
}
