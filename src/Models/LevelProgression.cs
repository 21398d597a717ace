using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Helper;
using Assets.Scripts.Game;
using Newtonsoft.Json;

namespace Assets.Scripts.Models
{
	/// <summary>
	/// Represents the progression of a single level a user has played.
	/// </summary>
	[Serializable]
	[DataContract]
	public sealed class LevelProgression : IEquatable<LevelProgression>, IComparable<LevelProgression>
	{
		/// <summary>
		/// Whether or not the level is available or should be shown as locked/currently playing/etc.
		/// </summary>
		[DataMember] public readonly LevelAvailability Availability;

		/// <summary>
		/// All of the moves that have been made on this level for this user in the order they were made.
		/// </summary>
		[DataMember] public readonly List<Move> Moves;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="LevelProgression"/> class.
		/// This constructor is compatible with JSON serialization.
		/// </summary>
		/// <param name="moves">The moves that were previously made in this level.</param>
		/// <param name="availability">THe availability of this level.</param>
		/// <param name="bypassValidation"> Whether or not we should force this to accept <c>null</c> values for testing.</param>
		[JsonConstructor]
		public LevelProgression(List<Move> moves, LevelAvailability availability, bool bypassValidation = false)
		{
			Moves = moves;
			Availability = availability;
			if (!bypassValidation) { ValidateLevelProgression(this); }
		}

		/// <summary>
		/// A progression with no moves made yet.
		/// </summary>
		public static LevelProgression Empty(LevelAvailability availability)
		{
			return new LevelProgression(new List<Move>(), availability);
		}

		/// <summary>
		/// Rejects None availability, a null move list and any null move in it.
		/// </summary>
		private static void ValidateLevelProgression(LevelProgression levelProgression)
		{
			if (levelProgression == null) { throw new ArgumentNullException("levelProgression"); }

			if (levelProgression.Availability == LevelAvailability.None)
			{
				throw new ArgumentException("availability");
			}

			if (levelProgression.Moves == null) { throw new ArgumentNullException("moves"); }

			foreach (var move in levelProgression.Moves)
			{
				if (move == null) { throw new ArgumentNullException("move"); }
			}
		}

		public bool Equals(LevelProgression other)
		{
			if (ReferenceEquals(other, this)) { return true; }
			if (other == null) { return false; }

			// Moves must match in the same order. The count check lets lists of different lengths
			// fail before the element walk.
			return Availability == other.Availability
				&& Moves.Count == other.Moves.Count
				&& Moves.SequenceEqual(other.Moves);
		}

		/// <summary>
		/// Orders by availability enum value, then fewer moves first, then the first move that
		/// differs. A null other sorts last.
		/// </summary>
		public int CompareTo(LevelProgression other)
		{
			if (ReferenceEquals(other, this)) { return 0; }
			if (other == null) { return -1; }

			var cmp = Availability.CompareTo(other.Availability);
			if (cmp != 0)
			{
				return cmp;
			}

			cmp = Moves.Count.CompareTo(other.Moves.Count);
			if (cmp != 0)
			{
				return cmp;
			}

			for (var i = 0; i < Moves.Count; i++)
			{
				var left = Moves[i];
				var right = other.Moves[i];

				cmp = left.CompareTo(right);
				if (cmp != 0)
				{
					return cmp;
				}
			}

			// This is 0 here, whether every move matched or both lists were empty.
			return cmp;
		}

		public override bool Equals(object other)
		{
			return Equals(other as LevelProgression);
		}

		public override int GetHashCode()
		{
			// Only availability and move count feed the hash, which agrees with Equals.
			return Objects.ValueTypeHashCode(Availability, Moves.Count);
		}

		public override string ToString()
		{
			return this.ToJson();
		}

		#region LevelProgressionBuilder

		public static LevelProgressionBuilder NewBuilder()
		{
			return new LevelProgressionBuilder();
		}

		public sealed class LevelProgressionBuilder
		{
			private List<Move> _moves;
			private LevelAvailability _availability;
			/// <summary>
			/// Null means Build uses the constructor's default for the flag.
			/// </summary>
			private bool? _bypass;

			public LevelProgressionBuilder WithLevelProgression(LevelProgression levelProgression)
			{
				if (levelProgression == null) { throw new ArgumentNullException("levelProgression"); }
				// Passes the same list instance, so the built progression shares its move list
				// with the source.
				return WithMoves(levelProgression.Moves).WithAvailability(levelProgression.Availability);
			}

			public LevelProgressionBuilder WithMoves(List<Move> moves)
			{
				_moves = moves;
				return this;
			}

			public LevelProgressionBuilder WithAvailability(LevelAvailability availability)
			{
				_availability = availability;
				return this;
			}

			public LevelProgressionBuilder WithValidationBypass(bool? bypass = true)
			{
				_bypass = bypass;
				return this;
			}

			public LevelProgression Build()
			{
				return _bypass.HasValue
					? new LevelProgression(_moves, _availability, _bypass.Value)
					: new LevelProgression(_moves, _availability);
			}
		}

		#endregion
	}
}
