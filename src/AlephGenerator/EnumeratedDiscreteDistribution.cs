using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core.Random;

namespace Assets.Scripts.AlephGenerator
{
    /// <summary>
    /// A draw over integer keys in proportion to their weights. The weights need not add up to
    /// 1; a weight of 0 or less is never drawn.
    /// </summary>
    public sealed class EnumeratedDiscreteDistribution
    {
        private readonly KeyValuePair<int, double>[] _weights;
        private readonly double _total;

        public EnumeratedDiscreteDistribution(Dictionary<int, double> weights)
        {
            _weights = weights.Where(pair => 0 < pair.Value).OrderBy(pair => pair.Key).ToArray();
            _total = _weights.Sum(pair => pair.Value);
        }

        /// <summary>
        /// 0 for a key that is missing or has no weight.
        /// </summary>
        public double Probability(int key)
        {
            var weight = _weights.FirstOrDefault(pair => pair.Key == key).Value;
            return 0 < weight ? weight / _total : 0;
        }

        /// <summary>
        /// Throws when no key has a weight.
        /// </summary>
        public int Sample()
        {
            if (_weights.Length == 0) {
                throw new InvalidOperationException("No key has a weight to draw.");
            }

            var point = PcgRandom.Instance.NextDouble() * _total;
            foreach (var pair in _weights) {
                point -= pair.Value;
                if (point < 0) {
                    return pair.Key;
                }
            }

            return _weights[_weights.Length - 1].Key;
        }
    }
}
