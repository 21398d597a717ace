/*
 * Scores a button 1 if it can be dragged and 0 otherwise, for AbstractButtonComparer.
 * Convert.ToInt32 maps the bool, and a null button scores 0.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class DraggableComparer : AbstractButtonComparer
    {
        public override string Name =>
            nameof(DraggableComparer);

        public DraggableComparer(bool stronger, SortType sortType)
            : base(
                stronger,
                sortType,
                button => Convert.ToInt32(button?.CanDrag ?? false)
            )
        {
        }
    }
}
