using System;
using System.Runtime.Serialization;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Helper;
using Assets.Scripts.Models;
#if UNITY
using UnityEngine;
#endif

namespace Assets.Scripts.AlephGenerator.Models
{
    /// <summary>
    /// State of a logical move including the <see cref="Location"/>
    /// and the <see cref="Button"/>.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class MoveElement : IEquatable<MoveElement>
    {
        /// <summary>
        /// Reference flag to indicate if this move had been selected by an actor.
        /// </summary>
        [DataMember]
        public readonly bool Actor;

        /// <summary>
        /// The logical location of the move.
        /// </summary>
        [DataMember]
        public readonly Location Location;

        /// <summary>
        /// Reference to the button this move will be executed.
        /// </summary>
        [DataMember]
        public readonly Button Button;

        #region ctor

        /// <summary>
        /// Ctor.
        /// </summary>
        /// <param name="location">The location this move should map.</param>
        /// <param name="button">The button this move can be executed.</param>
        /// <param name="actor">Flag which indicates if the move had been selected by an actor.</param>
        public MoveElement(Location location, Button button, bool actor = false)
        {
            Location = location;
            Button = button ?? throw new ArgumentNullException(nameof(button));
            Actor = actor;
        }

        /// <summary>
        /// Copy ctor.
        /// </summary>
        /// <param name="other">Other instance to copy.</param>
        public MoveElement(MoveElement other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            
            Location = other.Location;
            Button = other.Button;
            Actor = other.Actor;
        }

        #endregion

        #region implementation of IEquatable<MoveElement>

        /// <inheritdoc />
        public bool Equals(MoveElement other)
        {
            if (ReferenceEquals(other, this)) return true;
            if (other == null) return false;
            return Actor == other.Actor && Location == other.Location && Equals(Button, other.Button);
        }
        
        #endregion

        #region overrides of object

        /// <inheritdoc />
        public override bool Equals(object other)
        {
            return Equals(other as MoveElement);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return Objects.HashCode(Actor, Location, Button);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return this.ToJson();
        }

        #endregion
    }
}
