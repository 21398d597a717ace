/*
 * Scores a button 1 if Removed is true and 0 otherwise, for AbstractButtonComparer. A null button
 * scores 0, the same as one not removed.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class RemovedComparer : AbstractButtonComparer
    {
        public override string Name =>
            nameof(RemovedComparer);

        public RemovedComparer(bool stronger,
            SortType sortType)
            : base(
                stronger,
                sortType,
                button => Convert.ToInt32(button?.Removed ?? false)
            )
        {
        }
    }
}
