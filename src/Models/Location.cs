/*
 * Models a board cell as an integer column X and row Y, a value type compared field by field.
 * Operators shift it by another location, a Vector2 offset or one Direction step, and implicit
 * conversions turn it into Unity vectors at the cell centre or build it from JSON text through
 * Serializer.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Helper;
using Assets.Scripts.Core.Serialization;
using Newtonsoft.Json;
using UnityEngine;
using Object = System.Object;

namespace Assets.Scripts.Models
{
	/// <summary>
	/// Represents a location within the game board (2D plane).
	/// </summary>
	[Serializable]
	[DataContract] 
	[XmlRoot(ElementName = "Location")]
	public struct Location : IEquatable<Location>, IComparable<Location>
	{
		/// <summary>
		/// Sentinel with both coordinates at Int32.MinValue; IsValid reports false only for this
		/// exact value.
		/// </summary>
		public static readonly Location Invalid = new Location(Int32.MinValue, Int32.MinValue);

		/// <summary>The column.</summary>
		[DataMember][SerializeField][XmlElement] public int X;

		/// <summary>The row.</summary>
		[DataMember][SerializeField][XmlElement] public int Y;

		/// <summary>
		/// Initializes a new instance of the <see cref="Location"/> struct.
		/// This constructor is compatible with JSON serialization.
		/// </summary>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		[JsonConstructor]
		public Location(int x, int y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		/// <param name="other">The other.</param>
		public Location(Location other)
			: this(other.X, other.Y) {}

		public static implicit operator Vector2(Location location)
		{
			// Adds 0.5 to each axis so the vector points at the cell centre, e.g. (2,3) becomes
			// (2.5,3.5).
			return new Vector2(location.X + 0.5f, location.Y + 0.5f);
		}

		public static implicit operator Vector3(Location location)
		{
			return new Vector3(location.X + 0.5f, location.Y + 0.5f);
		}

		public static bool operator ==(Location lhs, Location rhs)
		{
			return lhs.Equals(rhs);
		}

		/// <summary>
		/// Unlike the implicit conversions, this vector arithmetic applies no 0.5 offset: (2,3)
		/// minus (0.5,0.5) gives (1.5,2.5).
		/// </summary>
		public static Vector2 operator -(Location lhs, Vector2 rhs)
		{
			return new Vector2(lhs.X - rhs.x, lhs.Y - rhs.y);
		}

		public static Vector2 operator +(Location lhs, Vector2 rhs)
		{
			return new Vector2(lhs.X + rhs.x, lhs.Y + rhs.y);
		}

		public static Location operator -(Location lhs, Location rhs)
		{
			return new Location(lhs.X - rhs.X, lhs.Y - rhs.Y);
		}

		public static Location operator +(Location lhs, Location rhs)
		{
			return new Location(lhs.X + rhs.X, lhs.Y + rhs.Y);
		}

		public static Location operator +(Location location, Direction direction)
		{
			// Up raises Y and Down lowers it; Direction.None returns the location unchanged, and
			// any other value throws.
			switch (direction)
			{
				case Direction.Up:    return new Location(location.X, location.Y + 1);
				case Direction.Right: return new Location(location.X + 1, location.Y);
				case Direction.Down:  return new Location(location.X, location.Y - 1);
				case Direction.Left:  return new Location(location.X - 1, location.Y);
				case Direction.None:  return location;
				default:
					throw new ArgumentException("Cannot add locations and a direction of " + direction + ".");
			}
		}

		public static bool operator !=(Location lhs, Location rhs)
		{
			return lhs.X != rhs.X || lhs.Y != rhs.Y;
		}

		public static implicit operator Location(string json)
		{
			return Serializer.JsonDeserialize<Location>(json);
		}

		public bool Equals(Location other)
		{
			return X == other.X && Y == other.Y;
		}

		public int CompareTo(Location other)
		{
			// Orders by column X first, then by row Y, so (1,9) sorts before (2,0).
			var cmp = X.CompareTo(other.X);
			if (cmp != 0)
			{
				return cmp;
			}

			return Y.CompareTo(other.Y);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// Unchecked lets X * 31 wrap on overflow instead of throwing; distinct cells can
				// share a hash, e.g. (1,0) and (0,31) both give 31.
				return (X * 31) + Y;
			}
		}

		public override bool Equals(Object other)
		{
			return other is Location && Equals((Location) other);
		}

		public bool IsValid()
		{
			return !Equals(Invalid);
		}

		public override string ToString()
		{
			return "{\"X\":" + X + ",\"Y\":" + Y + "}";
		}
	}
}
