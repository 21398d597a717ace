/*
 * Checks core pieces on plain objects, with no game running and no shared state between the tests.
 * Levels and move lists must come back equal after a JSON round trip, with present and absent
 * directions kept apart. Both random sources must keep to their half-open ranges and reach every
 * value in them. The cyclic buffer must hold only its newest items, in the order they were added.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core.DataStructures;
using Assets.Scripts.Core.Random;
using Assets.Scripts.Core.Serialization;
using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Xunit;
using Button = Assets.Scripts.Models.Button;

namespace Scripts.Tests
{
    public class CoreTests
    {
        [Fact]
        public void LevelRoundTripsThroughJson()
        {
            // The board mixes directed buttons, a button built without a direction and an empty
            // one, so the round trip has to carry both present and missing directions.
            var level = new Level(7, "007", 8, 5, 12, new Dictionary<Location, Button> {
                [new Location(0, 0)] = new Button(ButtonType.Destroy, Direction.Up),
                [new Location(0, 1)] = new Button(ButtonType.Half),
                [new Location(4, 7)] = new Button(ButtonType.Next, Direction.Left),
                [new Location(2, 3)] = Button.Empty(),
            });

            var json = level.JsonStringify();
            var back = json.JsonDeserialize<Level>();

            Assert.Equal(level, back);
            // Equality of the whole level is backed up by direct reads: Left must stay Left, and a
            // direction that was never given must come back as null.
            Assert.Equal(Direction.Left, back.Board[new Location(4, 7)].Direction);
            Assert.Null(back.Board[new Location(0, 1)].Direction);
        }

        [Fact]
        public void MovesRoundTripThroughJson()
        {
            // The two states differ only in type (Twice_First to Twice_Second) and in the sixth
            // constructor flag, so the diff at one location records exactly that change.
            var before = new ButtonState(ButtonType.Twice_First, Direction.None, 0, false, false, false, false, false);
            var after = new ButtonState(ButtonType.Twice_Second, Direction.None, 0, false, false, true, false, false);
            var location = new Location(1, 2);
            var move = Move.FromStateDiff(before,
                new Dictionary<Location, ButtonState> { [location] = before },
                new Dictionary<Location, ButtonState> { [location] = after },
                location, new Location(3, 4));
            var moves = new List<Move> { move };

            var back = moves.JsonStringify().JsonDeserialize<List<Move>>();

            Assert.Equal(moves, back);
            // Beyond list equality, the nested After state in the change map must survive
            // deserialization.
            Assert.Equal(after, back[0].Changes[location].After);
        }

        [Fact]
        public void RandomStaysInItsBounds()
        {
            // Both generators go through the same checks, as IRandom.
            foreach (IRandom random in new IRandom[] { PcgRandom.Instance, WallNetRandom.Instance }) {
                var seen = new HashSet<int>();
                for (var i = 0; i < 2000; i++) {
                    // The upper bound is exclusive, so Next(3, 7) may only give 3, 4, 5 or 6.
                    var n = random.Next(3, 7);
                    Assert.InRange(n, 3, 6);
                    seen.Add(n);
                    Assert.InRange(random.Next(5), 0, 4);
                    Assert.InRange(random.NextDouble(), 0d, 0.9999999999);
                    Assert.InRange(random.NextFloat(), 0f, 0.99999994f);
                }
                // Over 2000 draws, all four values 3 to 6 must appear.
                Assert.Equal(4, seen.Count);
                // Degenerate ranges return the lower bound: an empty range (4, 4) and a reversed
                // one (4, 2) both give 4.
                Assert.Equal(4, random.Next(4, 4));
                Assert.Equal(4, random.Next(4, 2));
            }
            // 500 draws of NextEnum must produce five distinct Direction values.
            var directions = Enumerable.Range(0, 500).Select(_ => PcgRandom.Instance.NextEnum<Direction>()).Distinct();
            Assert.Equal(5, directions.Count());
        }

        [Fact]
        public void CyclicBufferKeepsOrderAndDropsTheOldest()
        {
            // Capacity is 3, and Append adds each new item at the end.
            var buffer = new CyclicBuffer<int>(3, BufferAddMethod.Append);
            buffer.Add(1);
            buffer.Add(2);
            Assert.Equal(new[] { 1, 2 }, buffer);
            buffer.Add(3);
            buffer.Add(4);
            Assert.Equal(3, buffer.Count);
            // Adding 4 to a full buffer of 1, 2, 3 drops the oldest item, 1; enumeration runs from
            // oldest to newest.
            Assert.Equal(new[] { 2, 3, 4 }, buffer);
            // The last index holds the newest item.
            Assert.Equal(4, buffer[buffer.Count - 1]);
            buffer.Clear();
            Assert.Empty(buffer);
        }
    }
}
