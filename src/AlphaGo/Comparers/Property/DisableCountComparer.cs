/*
 * Scores a button by its DisableCount for AbstractButtonComparer, and a null button scores -1.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class DisableCountComparer : AbstractButtonComparer
    {
        public override string Name =>
            nameof(DisableCountComparer);

        public DisableCountComparer(bool stronger, SortType sortType)
            : base(
                stronger,
                sortType,
                button => button?.DisableCount ?? -1
            )
        {
        }
    }
}
