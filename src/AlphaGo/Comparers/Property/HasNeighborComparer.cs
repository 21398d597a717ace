/*
 * Scores a button 1 when TryGetRelevantNeighbor finds a neighbor and 0 otherwise, for
 * AbstractButtonComparer. The neighbor found is discarded, and a null button scores 0 without the
 * call.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;
using Assets.Scripts.Models;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class HasNeighborComparer : AbstractButtonComparer
    {
        public override string Name =>
            nameof(HasNeighborComparer);

        public HasNeighborComparer(bool stronger, SortType sortType)
            : base(
                stronger,
                sortType,
                button => Convert.ToInt32(
                    button?.TryGetRelevantNeighbor(out _) ?? false
                )
            )
        {
        }
    }
}
