using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Helper;
using Assets.Scripts.Core.Validate;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models.Deprecated;
using Newtonsoft.Json;

namespace Assets.Scripts.Models
{
	/// <summary>
	/// Represents a level that can be played (won). Levels contain a board with buttons and their locations as well
	/// (as well as other information).
	/// </summary>
	[Serializable]
	[DataContract]
	public sealed class Level : IEquatable<Level>, IComparable<Level>
	{
		public const int DefaultColumns = 5;
		public const int DefaultRows = 8;
		public const int DefaultMaxMovesToWin = 10;

		[DataMember] public readonly int? Id;
		[DataMember] public readonly string Name;
		[DataMember] public readonly int RowCount;
		[DataMember] public readonly int ColumnCount;
		[DataMember] public readonly int MaxMovesToWin;
		[DataMember] public readonly Dictionary<Location, Button> Board;

		/// <summary>
		/// Initializes a new instance of the <see cref="Level"/> class.
		/// This constructor is compatible with JSON serialization.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="name">The name.</param>
		/// <param name="rowCount">The row count.</param>
		/// <param name="columnCount">The column count.</param>
		/// <param name="maxMovesToWin">The maximum moves allowed to win the game.</param>
		/// <param name="board">The board.</param>
		/// <exception cref="ArgumentException">Boards cannot contain buttons with a type of None.</exception>
		[JsonConstructor]
		public Level(int? id, string name, int rowCount, int columnCount, int maxMovesToWin, Dictionary<Location, Button> board)
		{
			Id            = id;
			Name          = name;
			RowCount      = rowCount;
			ColumnCount   = columnCount;
			MaxMovesToWin = maxMovesToWin;
			Board         = board;

			// Runs after every field is set because it checks the instance itself. It throws on
			// counts below 1, on out-of-range locations, and on null or None buttons.
			ValidateLevel(this);
		}

		/// <summary>
		/// Copy constructor.
		/// This will perform a deep copy on the board.
		/// </summary>
		/// <param name="copy">The copy.</param>
		public Level(Level copy)
		{
			Validate.Hard.IsNotNull(copy);
			Id            = copy.Id;
			Name          = copy.Name;
			RowCount      = copy.RowCount;
			ColumnCount   = copy.ColumnCount;
			MaxMovesToWin = copy.MaxMovesToWin;
			// The new dictionary is separate, so adding or removing entries on either board leaves
			// the other board unchanged.
			Board         = copy.Board.ToDictionary(locationAndButton => locationAndButton.Key, locationAndButton => locationAndButton.Value); // ToDictionary now makes a copy

			ValidateLevel(this);
		}

		public Level(OldLevel oldLevel, string name = null)
		{
			if (oldLevel == null)
			{
				throw new ArgumentNullException("oldLevel");
			}

			// The old format has no id or move limit, so the id stays null and the limit falls
			// back to DefaultMaxMovesToWin (10).
			Id = null;
			Name = name;
			RowCount = oldLevel.NumRows;
			ColumnCount = oldLevel.NumCols;
			MaxMovesToWin = DefaultMaxMovesToWin;
			// The board comes back through the out parameter. If it is left null, ValidateLevel
			// below throws.
			oldLevel.TryParseGameBoard(out Board);

			ValidateLevel(this);
		}

		/// <summary>
		/// Rules every Level must keep. Rows, columns and max moves are all at least 1. Every key
		/// has 0 &lt;= X &lt; ColumnCount and 0 &lt;= Y &lt; RowCount, so a 5x8 board accepts X
		/// 0..4 and Y 0..7.
		/// </summary>
		private static void ValidateLevel(Level level)
		{
			if (level == null) { throw new ArgumentNullException("level"); }
			if (level.RowCount <= 0) { throw new ArgumentException("Row count can't be negative, was " + level.RowCount + "."); }
			if (level.ColumnCount <= 0) { throw new ArgumentException("Column count can't be negative, was " + level.ColumnCount + "."); }
			if (level.MaxMovesToWin <= 0) { throw new ArgumentException("Max moves to win can't be negative, was " + level.MaxMovesToWin + "."); }
			if (level.Board == null) { throw new ArgumentNullException("board"); }

			foreach (var locationAndButton in level.Board)
			{
				var location = locationAndButton.Key;
				// X is the column and Y is the row, so X is bounded by ColumnCount and Y by
				// RowCount.
				if (location.X < 0 || location.Y < 0 || level.ColumnCount <= location.X || level.RowCount <= location.Y)
				{
					throw new ArgumentException("Board contained an invalid location " + location.ToString() + ".");
				}

				var button = locationAndButton.Value;
				if (button == null)
				{
					throw new ArgumentNullException("Board contained a null button at location " + location.ToString() + ".");
				}

				if (button.Type == ButtonType.None)
				{
					throw new ArgumentException("Board contained a button with a default type (" + button + ") at location " + location.ToString() + ".");
				}
			}
		}

		/// <summary>
		/// This checks if the given Location is in bounds of the default game board sizes.
		/// For boards that aren't the default size, use <see cref="InBounds"/>.
		/// </summary>
		/// <param name="location">The location to check.</param>
		/// <returns>True if in bounds, false otherwise.</returns>
		public static bool InDefaultBounds(ref Location location)
		{
			// With the defaults of 5 columns and 8 rows, (4,7) is in bounds and (5,0) is not.
			if (location.X < 0 || DefaultColumns <= location.X) { return false; }
			if (location.Y < 0 || DefaultRows <= location.Y)    { return false; } 
			return true;
		}

		/// <summary>
		/// This checks if the given Location is in bounds of the *specific* game board sizes for this Level.
		/// </summary>
		/// <param name="location">The location to check.</param>
		/// <returns>True if in bounds, false otherwise.</returns>
		public bool InBounds(ref Location location)
		{
			if (location.X < 0 || ColumnCount <= location.X) { return false; }
			if (location.Y < 0 || RowCount <= location.Y)    { return false; } 
			return true;
		}

		public bool Equals(Level other)
		{
			if (ReferenceEquals(other, this)) { return true; }
			if (other == null) { return false; }
			// Both the value and its presence are compared, because GetValueOrDefault makes a null
			// id look like 0.
			return Id.GetValueOrDefault() == other.Id.GetValueOrDefault() && Id.HasValue == other.Id.HasValue
				&& string.Equals(Name, other.Name)
				&& RowCount    == other.RowCount
				&& ColumnCount == other.ColumnCount
				&& MaxMovesToWin == other.MaxMovesToWin
				&& Board.ContentEquals(other.Board);
		}

		/// <summary>
		/// Sort order runs id first, with levels that have an id before those without. Then
		/// non-empty names in ordinal order, then columns, rows, max moves and board size. Board
		/// contents are never compared, so levels that are not Equal can still compare as 0.
		/// </summary>
		public int CompareTo(Level other)
		{
			if (ReferenceEquals(other, this)) { return 0; }
			// A null other sorts after every level.
			if (other == null) { return -1; }

			int cmp;
			if (Id.HasValue)
			{
				if (!other.Id.HasValue)
				{
					return -1;
				}
				else if ((cmp = Id.Value.CompareTo(other.Id.Value)) != 0)
				{
					return cmp;
				}
			}
			else if (other.Id.HasValue)
			{
				return 1;
			}

			// A null name and an empty name are treated alike here, though Equals tells them
			// apart.
			if (!string.IsNullOrEmpty(Name))
			{
				if (!string.IsNullOrEmpty(other.Name))
				{
					if ((cmp = string.Compare(Name, other.Name, StringComparison.Ordinal)) != 0)
					{
						return cmp;
					}
				}
				else
				{
					return -1;
				}
			}
			else if (!string.IsNullOrEmpty(other.Name))
			{
				return 1;
			}

			if ((cmp = ColumnCount.CompareTo(other.ColumnCount)) != 0)
			{
				return cmp;
			}

			if ((cmp = RowCount.CompareTo(other.RowCount)) != 0)
			{
				return cmp;
			}

			if ((cmp = MaxMovesToWin.CompareTo(other.MaxMovesToWin)) != 0)
			{
				return cmp;
			}

			// Only the number of buttons counts, not which buttons or where they are.
			if (Board.Count < other.Board.Count)
			{
				return -1;
			}
			else if (other.Board.Count < Board.Count)
			{
				return 1;
			}

			return 0;
		}

		public override bool Equals(object other)
		{
			return Equals(other as Level);
		}

		public override int GetHashCode()
		{
			// Uses Board.Count rather than the board's contents. This agrees with Equals, since
			// equal boards always have equal counts.
			return Objects.HashCode(Id, Name, Board.Count, Objects.ValueTypeHashCode(RowCount, ColumnCount, MaxMovesToWin));
		}

		public override string ToString()
		{
			return this.ToJson();
		}

		/// <summary>
		/// A builder for <see cref="Level"/> instances allowing for partial constructors and immutability for the instance itself.
		/// </summary>
		public sealed class LevelBuilder
		{
			/// <summary>
			/// Counts start at 0, so Build throws unless row count, column count and max moves are
			/// all set to at least 1.
			/// </summary>
			private int? _id;
			private string _name;
			private int _rowCount;
			private int _columnCount;
			private int _maxMovesToWin;
			private Dictionary<Location, Button> _board;

			/// <summary>
			/// Initializes a new instance of the <see cref="LevelBuilder"/> class.
			/// </summary>
			public LevelBuilder()
			{
				// Starts with an empty board so WithButton works without a prior WithBoard.
				_board = new Dictionary<Location, Button>();
			}

			public LevelBuilder WithLevel(Level level)
			{
				if (level == null) { throw new ArgumentNullException("level"); }
				_id = level.Id;
				_name = level.Name;
				_rowCount = level.RowCount;
				_columnCount = level.ColumnCount;
				_maxMovesToWin = level.MaxMovesToWin;
				_board = level.Board.ToDictionary();
				return this;
			}

			public LevelBuilder WithName(string name)
			{
				_name = name;
				return this;
			}

			public LevelBuilder WithId(int? id)
			{
				_id = id;
				return this;
			}

			public LevelBuilder WithRowCount(int rowCount)
			{
				_rowCount = rowCount;
				return this;
			}

			public LevelBuilder WithColumnCount(int columnCount)
			{
				_columnCount = columnCount;
				return this;
			}

			public LevelBuilder WithMaxMovesToWin(int maxMovesToWin)
			{
				_maxMovesToWin = maxMovesToWin;
				return this;
			}

			public LevelBuilder WithBoard(Dictionary<Location, Button> board)
			{
				_board = board.ToDictionary();
				return this;
			}

			public LevelBuilder WithButton(Location location, Button button)
			{
				// Replaces any button already at that location.
				_board[location] = button;
				return this;
			}

			public Level Build()
			{
				return new Level(_id, _name, _rowCount, _columnCount, _maxMovesToWin, _board.ToDictionary());
			}
		}
	}
}
