/*
 * Scores a button by its Y location on its board, for AbstractButtonComparer. A null button, or
 * one the board cannot locate, scores int.MinValue. No real Y can be lower than that, so such
 * buttons gather at one end of the order.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class YCoordinateComparer :
        AbstractButtonComparer
    {
        public override string Name =>
            nameof(YCoordinateComparer);

        public YCoordinateComparer(bool stronger, SortType sortType)
            : base(
                stronger,
                sortType,
                button => button != null
                    ? button.GameBoard.TryGetLocation(
                        button,
                        out var location
                    )
                        ? location.Y
                        : int.MinValue
                    : int.MinValue
            )
        {
        }
    }
}
