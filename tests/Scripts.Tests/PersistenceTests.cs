/*
 * Checks the DAOs directly on a fresh SQLite file for each test, with no game running. Each DAO
 * gets a connection producer for that file and has its table created, and Dispose drains the
 * shared write queue before disposing the DAOs and deleting the file. The tests cover settings,
 * level lookup, progression by rows, endless puzzles with their moves, the stored version and the
 * bundled database. Some writes run through AbstractDao's static task queue, so tests drain it
 * before reading through another DAO.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Assets.Scripts.Persistence;
using Xunit;

// The DAOs share one static cache, so the tests that open databases take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Scripts.Tests
{
    public sealed class PersistenceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own database file.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), $"dox-test-{Guid.NewGuid():N}.db");
        /// <summary>
        /// Every DAO is kept so that Dispose can dispose them all.
        /// </summary>
        private readonly List<AbstractDao> _daos = new List<AbstractDao>();

        /// <summary>
        /// Each call opens a new connection, which the caller then owns and disposes.
        /// </summary>
        private Func<IDbConnection> Producer(string path) => () => {
            var connection = new Mono.Data.Sqlite.SqliteConnection("URI=file:" + path);
            connection.Open();
            return connection;
        };

        /// <summary>A DAO on the test's database, its table created as Persistence creates it.</summary>
        private T Dao<T>(Func<Func<IDbConnection>, T> create) where T : AbstractDao
        {
            var dao = create(Producer(_path));
            dao.CreateTable();
            _daos.Add(dao);
            return dao;
        }

        public void Dispose()
        {
            // Pending queued writes must finish before the DAOs are disposed and the file is
            // deleted.
            AbstractDao.DrainTaskQueue();
            _daos.ForEach(dao => dao.Dispose());
            File.Delete(_path);
        }

        private static Level NewLevel(string name) =>
            new Level(null, name, 8, 5, 2, new Dictionary<Location, Assets.Scripts.Models.Button> {
                [new Location(1, 1)] = new Assets.Scripts.Models.Button(ButtonType.Half),
                [new Location(2, 1)] = new Assets.Scripts.Models.Button(ButtonType.Half),
            });

        [Fact]
        public void SettingsAreSavedAndReadBack()
        {
            var dao = Dao(p => new GameSettingsDao(p));
            // With no stored row, sound is reported as enabled.
            Assert.True(dao.Get().SfxEnabled);

            // Update maps the current settings to new ones; the builder copies every field and
            // then turns sound off.
            dao.Update(settings => new GameSettings.GameSettingsBuilder().WithGameSettings(settings).WithSfxEnabled(false).Build());

            // A second DAO on the same file must see the change, while vibration keeps its
            // default.
            var again = new GameSettingsDao(Producer(_path));
            _daos.Add(again);
            Assert.False(again.Get().SfxEnabled);
            Assert.True(again.Get().VibrationEnabled);
        }

        [Fact]
        public void LevelsAreCreatedListedFoundAndDeleted()
        {
            var dao = Dao(p => new LevelDao(p));
            Dao(p => new ProgressionDao(p));
            dao.CreateOrUpdate(NewLevel("b"));
            dao.CreateOrUpdate(NewLevel("a"));

            // Ids follow insertion order, so "b" gets 1 and "a" gets 2, and OrderedLevels lists
            // them by id, not by name.
            Assert.Equal(new[] { 1, 2 }, dao.OrderedLevels);
            Assert.Equal("a", dao.Get(2).Name);
            Assert.Equal(1, dao.Get("b").Id);
            Assert.True(dao.TryGetLevel(1, out var level));
            // Boards compare by content, so a freshly built board equals the stored one.
            Assert.Equal(NewLevel("b").Board, level.Board);

            // Deleting by name reports success and removes id 1.
            Assert.True(dao.Delete("b"));
            Assert.Equal(new[] { 2 }, dao.OrderedLevels);
            Assert.Null(dao.Get("b"));

            // The Name column takes NULL, and such a level is read like the others.
            using (var connection = Producer(_path)())
            using (var command = connection.CreateCommand()) {
                // Each remaining row is copied with a NULL name, which adds id 3.
                command.CommandText = "INSERT INTO Level (Name, RowCount, ColumnCount, MaxMovesToWin, Board) SELECT NULL, RowCount, ColumnCount, MaxMovesToWin, Board FROM Level";
                command.ExecuteNonQuery();
            }
            // A second delete for the name that is already gone leaves both rows, including the
            // one with no name.
            dao.Delete("b");
            Assert.Equal(new[] { 2, 3 }, dao.OrderedLevels);
            Assert.Null(dao.Get(3).Name);
        }

        [Fact]
        public void SolvingARowOpensTheNextAndForeshadowsTheOneAfter()
        {
            var levels = Dao(p => new LevelDao(p));
            var progression = Dao(p => new ProgressionDao(p));
            // Fifteen levels, ids 1 to 15, make three rows of five.
            for (var i = 1; i <= 15; i++) {
                levels.CreateOrUpdate(NewLevel(i.ToString("000")));
            }
            progression.CreateProgressionsForAllLevels();
            // GetAll is indexed by level id: the first row (1 to 5) is Available, the second is
            // Foreshadowed and the third is Locked.
            Assert.Equal(LevelAvailability.Available, progression.GetAll()[5].Availability);
            Assert.Equal(LevelAvailability.Foreshadowed, progression.GetAll()[6].Availability);
            Assert.Equal(LevelAvailability.Locked, progression.GetAll()[11].Availability);

            for (var id = 1; id <= 5; id++) {
                // Storing all five levels of the first row as solved must open the next row.
                progression.CreateOrUpdate(id, LevelProgression.Empty(LevelAvailability.Solved));
            }

            // The queue is drained, then a new DAO reads what was actually stored.
            AbstractDao.DrainTaskQueue();
            var stored = new ProgressionDao(Producer(_path));
            _daos.Add(stored);
            stored.CreateTable();
            var all = stored.GetAll();
            Assert.Equal(LevelAvailability.Solved, all[5].Availability);
            // Row 2 (6 to 10) is now Available, and row 3 starts as Foreshadowed at 11.
            Assert.Equal(LevelAvailability.Available, all[6].Availability);
            Assert.Equal(LevelAvailability.Available, all[10].Availability);
            Assert.Equal(LevelAvailability.Foreshadowed, all[11].Availability);
            // Levels 7 to 10 are Available, so asking for a Foreshadowed level after 6 passes over
            // them and gives 11.
            Assert.True(stored.TryGetNextLevel(6, out var next, out _, LevelAvailability.Foreshadowed));
            Assert.Equal(11, next);

            // A level that comes before the others moves the rows back, and those that the next
            // row now holds keep what they had reached.
            stored.CreateOrUpdate(0, LevelProgression.Empty(LevelAvailability.Locked));
            // Adding id 0 shifts the rows back by one, yet 5 stays Solved and 6 stays Available.
            all = stored.GetAll();
            Assert.Equal(LevelAvailability.Solved, all[5].Availability);
            Assert.Equal(LevelAvailability.Available, all[6].Availability);
        }

        [Fact]
        public void EndlessPuzzlesAreStoredWithTheirMovesAndSolved()
        {
            Dao(p => new LevelDao(p));
            var dao = Dao(p => new ProceduralLevelDao(p));
            // Create assigns the new puzzle an id.
            var created = dao.Create(NewLevel("endless"));
            Assert.NotNull(created.Id);
            var board = new GameBoard(created);
            board.TryGetButton(new Location(1, 1), out var half);
            board.TryGetButton(new Location(2, 1), out var other);
            // The move, one Half dragged onto the other, is only built and is not applied to the
            // board.
            var moves = new List<Move> { half.InteractWith(other) };

            // The move's write waits in the queue until after the solve has come.
            var queueHeld = new System.Threading.ManualResetEventSlim();
            // The queue is held, so TryGetLatestUnsolved must report the given puzzle and moves
            // while their write is still waiting.
            AbstractDao.DbTaskQueue.Enqueue(queueHeld.Wait);
            dao.Update(created, moves, false);
            Assert.True(dao.TryGetLatestUnsolved(out var latest, out var latestMoves));
            Assert.Equal(created, latest);
            Assert.Equal(moves, latestMoves);
            Assert.Equal(0, dao.GetSolvedCount());

            // The queue is released 200 ms later, after the solving Update has been called.
            System.Threading.Tasks.Task.Delay(200).ContinueWith(_ => queueHeld.Set());
            dao.Update(created, moves, true);
            AbstractDao.DrainTaskQueue();
            // After draining, the earlier unsolved write, which ran late, must not bring the
            // puzzle back: none is unsolved and one is solved.
            Assert.False(dao.TryGetLatestUnsolved(out _, out _));
            Assert.Equal(1, dao.GetSolvedCount());
        }

        [Fact]
        public void VersionIsWrittenAndRead()
        {
            var dao = Dao(p => new StuffBoxDao(p));
            // A new table holds no version.
            Assert.False(dao.TryGetVersion(out _));
            dao.UpdateVersion(3);
            // The version write is drained before another DAO reads it.
            AbstractDao.DrainTaskQueue();

            // Dao calls CreateTable again on the existing table, and the stored version must
            // survive that.
            var again = Dao(p => new StuffBoxDao(p));
            Assert.True(again.TryGetVersion(out var version));
            Assert.Equal(3, version);
        }

        [Fact]
        public void BundledDatabaseHoldsTenSolvableLevels()
        {
            // The bundled database is copied from the build output, so the shipped file itself is
            // tested.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "DoxDB"), _path);
            var dao = Dao(p => new LevelDao(p));
            var stuffBox = Dao(p => new StuffBoxDao(p));

            Assert.Equal(Enumerable.Range(1, 10), dao.OrderedLevels);
            Assert.True(stuffBox.TryGetVersion(out var version));
            Assert.Equal(1, version);
            foreach (var level in dao.GetAll()) {
                // Each level's name is its id padded to three digits, such as "001".
                Assert.Equal(level.Id.Value.ToString("000"), level.Name);
                // Every bundled level must have a solution, and replaying that solution by the
                // rules must solve it.
                var solution = SolverTests.Solve(level);
                Assert.NotNull(solution);
                Assert.True(SolverTests.Replay(level, solution.Solutions).Solved);
            }
        }
    }
}
