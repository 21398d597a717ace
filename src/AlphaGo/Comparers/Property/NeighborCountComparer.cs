/*
 * Scores a button by how many of its four sides have a neighbor according to the board's
 * TryGetNeighbor, giving 0 to 4 for AbstractButtonComparer. A null button scores -1, one below the
 * lowest real count. Each side is tested on its own, and the neighbor found is discarded.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;
using Assets.Scripts.Models;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class NeighborCountComparer : AbstractButtonComparer
    {
        public override string Name =>
            nameof(NeighborCountComparer);

        public NeighborCountComparer(bool stronger,
            SortType sortType)
            : base(
                stronger,
                sortType,
                button =>
                {
                    if (button == null)
                    {
                        return -1;
                    }

                    var gameBoard = button.GameBoard;
                    var counter = 0;
                    // Each side adds at most one. For example, neighbors found above and to the
                    // right give 2. StrictNeighborCountComparer runs the same steps with
                    // TryGetStrictNeighbor.
                    if (gameBoard.TryGetNeighbor(
                        button,
                        Direction.Up,
                        out _))
                    {
                        counter++;
                    }

                    if (gameBoard.TryGetNeighbor(
                        button,
                        Direction.Down,
                        out _))
                    {
                        counter++;
                    }

                    if (gameBoard.TryGetNeighbor(
                        button,
                        Direction.Left,
                        out _))
                    {
                        counter++;
                    }

                    if (gameBoard.TryGetNeighbor(
                        button,
                        Direction.Right,
                        out _))
                    {
                        counter++;
                    }

                    return counter;
                }
            )
        {
        }
    }
}
