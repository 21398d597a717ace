/*
 * Scores a button 1 if Removeable is true and 0 otherwise, for AbstractButtonComparer. A null
 * button falls back to false and scores 0.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class RemoveableComparer : AbstractButtonComparer
    {
        public override string Name =>
            nameof(RemoveableComparer);

        public RemoveableComparer(bool stronger,
            SortType sortType)
            : base(
                stronger,
                sortType,
                button => Convert.ToInt32(button?.Removeable ?? false)
            )
        {
        }
    }
}
