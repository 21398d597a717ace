using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Helper;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using Newtonsoft.Json;

namespace Assets.Scripts.Game
{
    /// <summary>
    /// A record of everything which changes during a LightsOut tick, including which
    /// Location in the state table caused the state change, and a StateChange object recording
    /// ButtonState changes at each Location.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class Move :
        IComparable<Move>, IEquatable<Move>
    {
        [DataMember]
        public readonly ButtonState Source;

        [DataMember]
        public readonly Location SourceLocation;

        [DataMember]
        public readonly Location? InteractedLocation;

        [DataMember]
        public readonly Dictionary<Location, StateChange> Changes;

        [JsonConstructor]
        Move
        (
            ButtonState source,
            Dictionary<Location, StateChange> changes,
            Location sourceLocation,
            Location? interactedLocation
        )
        {
            Source = source;
            Changes = changes;
            SourceLocation = sourceLocation;
            InteractedLocation = interactedLocation;

            // This also runs when Json.NET deserializes through the JsonConstructor, so a loaded
            // move with a null source, null changes or a null change is rejected too.
            ValidateMove(this);
        }

        private static void ValidateMove(Move move)
        {
            if (move.Source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (move.Changes == null)
            {
                throw new ArgumentNullException("changes");
            }
            foreach (var change in move.Changes.Values)
            {
                if (change == null)
                {
                    throw new ArgumentNullException("stateChange");
                }
            }
        }

        /// <summary>
        /// Build a Move from a starting and ending dictionary configuration of Location keys,
        /// ButtonState values. The Move returned will represent every state change between the
        /// two configurations, with the given source and source location.
        /// </summary>
        /// <param name="interactedLocation">The location of the button which was directly pressed, frame 0</param>
        /// <returns>A Move object containing every state change which occurred between the given starting and ending states</returns>
        public static Move FromStateDiff
        (
            ButtonState source,
            Dictionary<Location, ButtonState> before,
            Dictionary<Location, ButtonState> after,
            Location sourceLocation,
            Location? interactedLocation = null
        )
        {
            // The source location is always set here, so Build cannot fail on it. A null source
            // still throws from ValidateMove.
            return new MoveBuilder()
                .WithSource(source)
                .WithSourceLocation(sourceLocation)
                .WithInteractedLocation(interactedLocation)
                .WithStateDiff(before, after).Build();
        }

        #region IEquatable
        public sealed class MoveBuilder
        {
            ButtonState _source;
            Location? _sourceLocation;
            Location? _interactedLocation;
            readonly Dictionary<Location, StateChange> _changes;

            public MoveBuilder()
            {
                _changes = new Dictionary<Location, StateChange>();
            }

            public MoveBuilder WithSource(ButtonState source)
            {
                _source = source;
                return this;
            }

            public MoveBuilder WithSourceLocation(Location sourceLocation)
            {
                _sourceLocation = sourceLocation;
                return this;
            }

            public MoveBuilder WithInteractedLocation(Location? interactedLocation)
            {
                _interactedLocation = interactedLocation;
                return this;
            }

            public MoveBuilder WithStateDiff(Dictionary<Location, ButtonState> before, Dictionary<Location, ButtonState> after)
            {
                foreach (var pair in before)
                {
                    var location = pair.Key;
                    var beforeState = pair.Value;
                    // A location missing from after becomes null, and StateChange then throws
                    // ArgumentNullException("after"). Locations present only in after are never
                    // visited, so both snapshots must hold the same keys with non-null values.
                    if (!after.TryGetValue(location, out var afterState)) afterState = null;
                    // Unchanged buttons are left out, so Changes holds only differences and is
                    // empty when the two snapshots match.
                    if (!Equals(beforeState, afterState)) _changes[location] = new StateChange(beforeState, afterState);
                }
                return this;
            }

            public MoveBuilder WithMove(Location location, StateChange stateChange)
            {
                if (stateChange == null)
                {
                    throw new ArgumentNullException(nameof(stateChange));
                }
                // Only WithMove checks the location; WithStateDiff takes keys from the before
                // snapshot unchecked.
                if (!location.IsValid())
                {
                    throw new ArgumentException(nameof(location));
                }
                _changes[location] = stateChange;
                return this;
            }

            public Move Build()
            {
                // The built Move gets its own copy, so later WithMove or WithStateDiff calls on
                // this builder do not alter moves already built.
                var changes = new Dictionary<Location, StateChange>(_changes.Count);
                foreach (var pair in _changes) changes[pair.Key] = pair.Value;
                // The builder holds the source location as nullable so that a location never set
                // can be told apart from a default one.
                if (_sourceLocation == null)
                    throw new ArgumentException("Moves require a source location!");
                return new Move(_source, changes, (Location) _sourceLocation, _interactedLocation);
            }
        }
        /// <summary>Compares the current instance to another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.</summary>
        /// <returns>A value that indicates the relative order of the objects being compared. The return value has the following meanings: Value Meaning Less than zero This instance precedes <paramref name="other" /> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="other" />. Greater than zero This instance follows <paramref name="other" /> in the sort order.</returns>
        /// <param name="other">An object to compare with this instance.</param>
        public int CompareTo(Move other)
        {
            if (ReferenceEquals(other, this)) return 0;
            // A null other returns -1, so nulls sort after every move.
            if (other == null) return -1;

            var cmp = Source.CompareTo(other.Source);
            if (cmp != 0) return cmp;
            // Moves with the same Source but different Changes are ordered by a hash of the
            // Changes' contents, alike for equal Changes, so the order is transitive. That order
            // is stable only within one run, and distinct Changes whose hashes collide compare as
            // 0. SourceLocation and InteractedLocation are ignored here, so CompareTo returning 0
            // does not imply Equals.
            return Changes.ContentEquals(other.Changes)
                ? 0
                : Changes.ContentHashCode().CompareTo(other.Changes.ContentHashCode());
        }

        /// <summary>Indicates whether the current object is equal to another object of the same type.</summary>
        /// <returns>true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.</returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(Move other)
        {
            if (ReferenceEquals(other, this)) return true;
            if (other == null) return false;

            // Equality needs all four parts to match, while CompareTo uses only Source and
            // Changes.
            return SourceLocation.Equals(other.SourceLocation)
                   && InteractedLocation.Equals(other.InteractedLocation)
                   && Source.Equals(other.Source)
                   && Changes.ContentEquals(other.Changes);
        }

        public override bool Equals(object other)
        {
            // Any object that is not a Move becomes null and compares unequal.
            return Equals(other as Move);
        }

        public override int GetHashCode()
        {
            // Only the count of Changes is hashed, so moves that are equal by content always hash
            // alike. Moves that differ only in their change contents share a hash.
            return Objects.HashCode(Source, SourceLocation, InteractedLocation, Changes.Count);
        }

        public override string ToString()
        {
            return this.ToJson();
        }
        #endregion
    }

    [Serializable]
    [DataContract]
    public sealed class StateChange :
        IEquatable<StateChange>, IComparable<StateChange>
    {
        [DataMember]
        public readonly ButtonState Before;

        [DataMember]
        public readonly ButtonState After;

        [JsonConstructor]
        public StateChange(ButtonState before, ButtonState after)
        {
            Before = before;
            After = after;
            ValidateStateChange(this);
        }

        /// <summary>
        /// Both states are required: a StateChange always records a real before and after.
        /// </summary>
        static void ValidateStateChange(StateChange stateChange)
        {
            if (stateChange.Before == null)
            {
                throw new ArgumentNullException("before");
            }
            if (stateChange.After == null)
            {
                throw new ArgumentNullException("after");
            }
        }

        /// <summary>
        /// The copied values are not validated again.
        /// </summary>
        public StateChange(StateChange copy)
        {
            if (copy == null)
            {
                throw new ArgumentNullException(nameof(copy));
            }
            Before = copy.Before;
            After = copy.After;
        }

        public override bool Equals(object other)
        {
            return Equals(other as StateChange);
        }

        public override int GetHashCode()
        {
            return Objects.HashCode(Before, After);
        }

        public override string ToString()
        {
            return this.ToJson();
        }

        #region IEquatable
        /// <summary>Indicates whether the current object is equal to another object of the same type.</summary>
        /// <returns>true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.</returns>
        /// <param name="other">An object to compare with this object.</param>
        public bool Equals(StateChange other)
        {
            if (ReferenceEquals(other, this)) return true;
            if (other == null) return false;
            // The static Equals treats two null states as equal and defers to ButtonState's own
            // Equals otherwise.
            return Equals(Before, other.Before) && Equals(After, other.After);
        }
        #endregion

        /// <summary>Compares the current instance to another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.</summary>
        /// <returns>A value that indicates the relative order of the objects being compared. The return value has the following meanings: Value Meaning Less than zero This instance precedes <paramref name="other" /> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="other" />. Greater than zero This instance follows <paramref name="other" /> in the sort order.</returns>
        /// <param name="other">An object to compare with this instance.</param>
        public int CompareTo(StateChange other)
        {
            if (ReferenceEquals(other, this)) return 0;
            // As with Move, a null other sorts last.
            if (other == null) return -1;

            // Before decides the order; After only breaks ties.
            var cmp = Before.CompareTo(other.Before);
            return cmp != 0 ? cmp : After.CompareTo(other.After);
        }
    }
}
