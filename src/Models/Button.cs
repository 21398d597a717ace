using System;
using System.Runtime.Serialization;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Helper;
using Newtonsoft.Json;

namespace Assets.Scripts.Models {
    /// <summary>
    /// Model class for Button logic.
    /// </summary>
    [Serializable]
    [DataContract]
    public sealed class Button : IEquatable<Button>, IComparable<Button> {
        #region Public Fields

        /// <summary>
        /// Gets the type of the button.
        /// </summary>
        [DataMember]
        public readonly ButtonType Type;

        /// <summary>
        /// Gets the direction of the button in case of DIRECTIONAL button type.
        /// </summary>
        [DataMember]
        public readonly Direction? Direction;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Button" /> class.
        /// </summary>
        /// <param name="type">The type of the button.</param>
        /// <param name="direction">The direction of the button.</param>
        [JsonConstructor]
        public Button(ButtonType type, Direction? direction = null) {
            // Type and Direction are stored as given. A direction is not required or rejected for
            // any button type.
            Type = type;
            Direction = direction;
        }

        /// <summary>
        /// Returns an empty instance of Button model class.
        /// </summary>
        /// <returns>An empty instance of Button model class.</returns>
        public static Button Empty() {
            // Each call returns a new instance with no direction, so compare it with Equals, not
            // by reference.
            return new Button(ButtonType.Empty);
        }

        #endregion

        #region Interface Impelemntation(s)

        /// <summary>
        /// Determines whether the specified <see cref="Button" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="Button" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Button" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(Button other) {
            if (ReferenceEquals(other, this)) {
                return true;
            }
            if (ReferenceEquals(other, null)) {
                return false;
            }
            // Direction is a nullable, so two null directions are equal, and null never equals a
            // set direction.
            return Type == other.Type &&
                   Direction == other.Direction;
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>
        /// A value that indicates the relative order of the objects being compared.
        /// </returns>
        public int CompareTo(Button other) {
            if (ReferenceEquals(other, this)) {
                return 0;
            }
            if (ReferenceEquals(other, null)) {
                // A null other yields -1, so a non-null button sorts before null.
                // GameSettings.CompareTo does the opposite and returns 1.
                return -1;
            }
            var result = Type.CompareTo(other.Type);
            if (result != 0) {
                return result;
            }
            // When types match, a button with a direction sorts before one without. For example,
            // (type T, Up) comes before (type T, null). Two directions fall back to the Direction
            // enum order.
            if (Direction.HasValue) {
                if (other.Direction.HasValue) {
                    return Direction.Value.CompareTo(other.Direction.Value);
                }
                return -1;
            }
            if (!other.Direction.HasValue) {
                return 0;
            }
            return 1;
        }

        #endregion

        #region Override(s)

        /// <summary>
        /// Determines whether the specified <see cref="Object" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object other) {
            // Null or a non-Button object reaches the null check in Equals(Button) and gives
            // false.
            return Equals(other as Button);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode() {
            // Hashes the same two fields Equals compares, so equal buttons get equal hash codes.
            return Objects.HashCode(Type, Direction);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() {
            return this.ToJson();
        }

        #endregion
    }
}
