/*
 * Scores a button by how many of its four sides have a neighbor according to the board's
 * TryGetStrictNeighbor, giving 0 to 4 for AbstractButtonComparer. A null button scores -1. The
 * steps match NeighborCountComparer, and only the board lookup differs.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;
using Assets.Scripts.Models;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class StrictNeighborCountComparer :
        AbstractButtonComparer
    {
        public override string Name =>
            nameof(StrictNeighborCountComparer);

        public StrictNeighborCountComparer(bool stronger,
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
                    // Every side is checked on its own and adds at most one, so a button with
                    // strict neighbors to the left and below scores 2, and the neighbor found is
                    // discarded.
                    if (gameBoard.TryGetStrictNeighbor(
                        button,
                        Direction.Up,
                        out _))
                    {
                        counter++;
                    }

                    if (gameBoard.TryGetStrictNeighbor(
                        button,
                        Direction.Down,
                        out _))
                    {
                        counter++;
                    }

                    if (gameBoard.TryGetStrictNeighbor(
                        button,
                        Direction.Left,
                        out _))
                    {
                        counter++;
                    }

                    if (gameBoard.TryGetStrictNeighbor(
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
