/*
 * Tracks which board cells a puzzle generator may still fill. Free cells are kept in one set and
 * cells holding a button in another; a cell made invalid is dropped from the free set without
 * being added to the other. PuzzleShape's own members only read these sets. The nested Builder
 * copies an existing shape's sets, then moves cells from free to occupied or removes them, and
 * Build makes a new shape from the result. Neighbour lookups step one cell in one of four
 * directions, picking among the free ones with PcgRandom.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core.Random;
using Assets.Scripts.Models;

namespace Assets.Scripts.AlephGenerator
{
    /// <summary>
    /// The cells a puzzle may still use. Shape holds the free cells: neither occupied by a button
    /// nor made invalid. Occupied holds the cells that have a button.
    /// </summary>
    public sealed class PuzzleShape
    {
        /// <summary>
        /// Only the four straight directions are tried, so diagonal cells never count as
        /// neighbours.
        /// </summary>
        private static readonly Direction[] Directions = { Direction.Up, Direction.Right, Direction.Down, Direction.Left };

        private readonly HashSet<Location> _free;
        private readonly HashSet<Location> _occupied;

        public PuzzleShape(IEnumerable<Location> shape) : this(shape, Enumerable.Empty<Location>())
        {
        }

        /// <summary>
        /// Both sets are copied into new HashSets, so a Builder that keeps changing its own sets
        /// after Build does not alter the shape it built.
        /// </summary>
        private PuzzleShape(IEnumerable<Location> free, IEnumerable<Location> occupied)
        {
            _free = new HashSet<Location>(free);
            _occupied = new HashSet<Location>(occupied);
        }

        public IEnumerable<Location> Shape => _free;

        public IReadOnlySet<Location> Occupied => _occupied;

        public int Spaces => _free.Count;

        /// <summary>
        /// A random free cell beside from, and the direction that leads from from to it.
        /// </summary>
        public bool TryGetRandomEmptyNeighbor(Location from, out Location neighbor, out Direction direction)
        {
            // The candidates are the directions whose next cell is still free, so occupied and
            // invalid cells are skipped alike.
            var candidates = Directions.Where(d => _free.Contains(from + d)).ToList();
            if (candidates.Count == 0) {
                // On failure, the outs are set to Location.Invalid and Direction.None.
                neighbor = Location.Invalid;
                direction = Direction.None;
                return false;
            }

            direction = PcgRandom.Instance.Next(candidates);
            neighbor = from + direction;
            return true;
        }

        public bool TryGetRandomEmptyNeighbor(Location from, out Location neighbor)
        {
            return TryGetRandomEmptyNeighbor(from, out neighbor, out _);
        }

        /// <summary>
        /// The occupied cell right beside location in the direction.
        /// </summary>
        public bool TryGetExistingNeighbor(Location location, Direction direction, out Location occupied)
        {
            // The out value is set to the stepped cell even when the result is false.
            // Direction.None is rejected explicitly.
            occupied = location + direction;
            return direction != Direction.None && _occupied.Contains(occupied);
        }

        public bool IsNeighbor(Location location, Location other, Direction direction)
        {
            // The result depends only on the arguments, not on the shape's sets.
            return direction != Direction.None && location + direction == other;
        }

        public sealed class Builder
        {
            private readonly HashSet<Location> _free = new HashSet<Location>();
            private readonly HashSet<Location> _occupied = new HashSet<Location>();

            public Builder WithPuzzleShape(PuzzleShape shape)
            {
                _free.UnionWith(shape._free);
                _occupied.UnionWith(shape._occupied);
                return this;
            }

            public Builder WithOccupiedLocation(Location location)
            {
                // Occupying a cell removes it from the free set, so it is no longer offered as an
                // empty neighbour. Occupying the same cell twice changes nothing.
                _free.Remove(location);
                _occupied.Add(location);
                return this;
            }

            public Builder WithInvalidLocation(Location location)
            {
                // An invalid cell leaves the free set but is not recorded as occupied, so it is
                // neither an empty nor an existing neighbour.
                _free.Remove(location);
                return this;
            }

            public PuzzleShape Build()
            {
                return new PuzzleShape(_free, _occupied);
            }
        }
    }
}
