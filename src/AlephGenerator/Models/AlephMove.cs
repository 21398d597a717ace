using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Helper;
using Assets.Scripts.Models;
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
#if UNITY
using UnityEngine;
#endif

namespace Assets.Scripts.AlephGenerator.Models
{
    /// <summary>
    /// Represents the logical move of a <see cref="Location"/> to another one.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class AlephMove : IEquatable<AlephMove>
    {
        /// <summary>
        /// The source <see cref="Location"/>. 
        /// </summary>
        [DataMember]
        public readonly Location Source;

        /// <summary>
        /// The optional destination <see cref="Location"/>.
        ///
        /// The location can be null which means that the piece
        /// on the <see cref="Source"/> will be removed.
        /// </summary>
        [DataMember]
        public readonly Location? Destination;

        // For deserialization
        private AlephMove()
        {
        }

        #region ctor
        /// <summary>
        /// Ctors an move by the defined source and destination.
        /// </summary>
        /// <param name="source">Source location to create a <see cref="AlephMove"/>.</param>
        /// <param name="destination">Optional destination location.</param>
        [JsonConstructor]
        public AlephMove(Location source, Location? destination = null)
            : this()
        {
            Source = source;
            Destination = destination;
        }
        #endregion

        #region ctor

        /// <summary>
        /// Copy ctor.
        /// </summary>
        /// <param name="other">Other instance to copy.</param>
        public AlephMove(AlephMove other)
        {
            this.Source = other.Source;
            this.Destination = other.Destination;
        }

        #endregion

        #region implementation of IEquatable<AlephMove>

        /// <inheritdoc />
        public bool Equals(AlephMove other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            return Source.Equals(other.Source) &&
                   Destination.Equals(other.Destination);
        }

        #endregion

        #region overrides of object

        /// <inheritdoc />
        public override bool Equals(object other)
        {
            return Equals(other as AlephMove);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return Objects.HashCode(Source, Destination);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return this.ToJson();
        }

        #endregion
        
    }
}
