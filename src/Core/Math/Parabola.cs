namespace Assets.Scripts.Core.Math
{
    /// <summary>
    /// A parabola over [0, span] that is 0 at both ends and reaches peak at span / 2.
    /// </summary>
    public sealed class Parabola
    {
        private readonly float _peak;
        private readonly float _span;

        public Parabola(float peak, float span)
        {
            _peak = peak;
            _span = span;
        }

        /// <summary>
        /// False outside [0, span], or when span is not positive.
        /// </summary>
        public bool ValueAt(float t, out float value)
        {
            if (_span <= 0 || t < 0 || _span < t) {
                value = 0;
                return false;
            }

            value = 4 * _peak * t * (_span - t) / (_span * _span);
            return true;
        }
    }
}
