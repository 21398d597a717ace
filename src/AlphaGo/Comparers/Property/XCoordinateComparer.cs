/*
 * Scores a button by its X location on its board, for AbstractButtonComparer. A null button, or
 * one the board cannot locate, scores int.MinValue. No real X can be lower than that, so such
 * buttons gather at one end of the order.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class XCoordinateComparer : AbstractButtonComparer
    {
        public override string Name =>
            nameof(XCoordinateComparer);

        public XCoordinateComparer(bool stronger, SortType sortType)
            : base(
                stronger,
                sortType,
                button => button != null
                    ? button.GameBoard.TryGetLocation(
                        button,
                        out var location
                    )
                        ? location.X
                        : int.MinValue
                    : int.MinValue
            )
        {
        }
    }
}
