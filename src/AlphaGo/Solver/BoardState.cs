using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Game;
using Assets.Scripts.Models;

namespace Assets.Scripts.AlphaGo.Solver
{
    /// <summary>
    /// A value snapshot of a board for the solver's set of dead states: equal when every
    /// location holds an equal state and the same number of moves is left. Twice and Half moves
    /// remove nothing, so one layout can be reached with different moves left.
    /// </summary>
    public sealed class BoardState
    {
        private readonly Dictionary<Location, ButtonState> _states;
        private readonly int _movesLeft;
        private readonly int _hash;

        public BoardState(GameBoard gameBoard)
        {
            _states = gameBoard.BoardState;
            _movesLeft = gameBoard.MovesLeft;
            unchecked {
                _hash = _states.ContentHashCode() * 31 + _movesLeft;
            }
        }

        public override bool Equals(object other)
        {
            return other is BoardState state
                   && _hash == state._hash
                   && _movesLeft == state._movesLeft
                   && _states.Count == state._states.Count
                   && _states.All(pair => state._states.TryGetValue(pair.Key, out var value) && pair.Value.Equals(value));
        }

        public override int GetHashCode()
        {
            return _hash;
        }
    }
}
