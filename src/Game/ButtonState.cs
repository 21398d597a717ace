using System;
using System.Runtime.Serialization;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Helper;
using Assets.Scripts.Models;
using Newtonsoft.Json;

namespace Assets.Scripts.Game
{
    /// <summary>
    /// The immutable state of one button at one moment. A change always makes a new instance, so
    /// board snapshots can share states. Equal by value; no == overload, so == stays a reference
    /// check.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class ButtonState : IEquatable<ButtonState>, IComparable<ButtonState>
    {
        [DataMember] public ButtonType Type { get; private set; }
        [DataMember] public Direction Direction { get; private set; }
        /// <summary>A free counter; every button starts at 0.</summary>
        [DataMember] public int Number { get; private set; }
        /// <summary>Gone from play; removed buttons stay on the board.</summary>
        [DataMember] public bool Removed { get; private set; }
        /// <summary>Set by a tapped Next on the button it faces: the next move must start here.</summary>
        [DataMember] public bool MustUse { get; private set; }
        /// <summary>The last change came from this button's own tap.</summary>
        [DataMember] public bool Tapped { get; private set; }
        /// <summary>The last change came from dragging this button onto another.</summary>
        [DataMember] public bool Dragged { get; private set; }
        /// <summary>The last change came from another button dragged onto this one.</summary>
        [DataMember] public bool Targeted { get; private set; }

        [JsonConstructor]
        public ButtonState(ButtonType type, Direction direction, int number, bool removed, bool mustUse, bool tapped, bool dragged, bool targeted)
        {
            Type = type;
            Direction = direction;
            Number = number;
            Removed = removed;
            MustUse = mustUse;
            Tapped = tapped;
            Dragged = dragged;
            Targeted = targeted;
        }

        public bool Equals(ButtonState other)
        {
            if (ReferenceEquals(other, this)) return true;
            if (ReferenceEquals(other, null)) return false;
            return CompareTo(other) == 0;
        }

        public override bool Equals(object other)
        {
            return Equals(other as ButtonState);
        }

        public override int GetHashCode()
        {
            return Objects.ValueTypeHashCode(Type, Direction, Number, Removed, MustUse, Tapped, Dragged, Targeted);
        }

        /// <summary>
        /// Ordered by type, direction, number, then the flags (false first); null sorts last.
        /// </summary>
        public int CompareTo(ButtonState other)
        {
            if (ReferenceEquals(other, this)) return 0;
            if (ReferenceEquals(other, null)) return -1;

            var cmp = Type.CompareTo(other.Type);
            if (cmp == 0) cmp = Direction.CompareTo(other.Direction);
            if (cmp == 0) cmp = Number.CompareTo(other.Number);
            if (cmp == 0) cmp = Removed.CompareTo(other.Removed);
            if (cmp == 0) cmp = MustUse.CompareTo(other.MustUse);
            if (cmp == 0) cmp = Tapped.CompareTo(other.Tapped);
            if (cmp == 0) cmp = Dragged.CompareTo(other.Dragged);
            if (cmp == 0) cmp = Targeted.CompareTo(other.Targeted);
            return cmp;
        }

        public override string ToString()
        {
            return this.ToJson();
        }
    }
}
