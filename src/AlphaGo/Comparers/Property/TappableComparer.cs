/*
 * Scores a button 1 if CanTap is true and 0 otherwise, for AbstractButtonComparer. A null button
 * falls back to false and scores 0.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class TappableComparer : AbstractButtonComparer
    {
        public override string Name =>
            nameof(TappableComparer);

        public TappableComparer(bool stronger, SortType sortType)
            : base(
                stronger,
                sortType,
                button => Convert.ToInt32(button?.CanTap ?? false)
            )
        {
        }
    }
}
