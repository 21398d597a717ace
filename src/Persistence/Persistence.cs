using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Assets.Scripts.Extensions;
using JetBrains.Annotations;
using Mono.Data.Sqlite;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.Persistence
{
    /// <description>
    /// Manages db connections for smoothly read persistance on update beyond what is stored in memory.
    /// </description>
    public sealed class Persistence : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// The tag.
        /// </summary>
        private static readonly string PersistenceTag = "Persistence";

        #endregion

        #region Inspector

        /// <summary>
        /// The game persistance version that gets stored and compared to in the StuffBox table.
        /// </summary>
        /// <inheritdoc cref="ShouldUpdateOnVersionMismatch" />
        public int Version = 1;

        /// <summary>
        /// If <c>true</c>, checks if the DB's stored version is behind the game's version and if so, takes levels that are not 
        /// found in the current db and copies them over from the backup db, that was loaded from <see cref="LoadFromStreamingAssets" />.
        /// If level info changes, this will ignore it.
        /// </summary>
        [UsedImplicitly]
        public bool ShouldUpdateOnVersionMismatch = true;

        /// <summary>
        /// If <c>true</c> will copy the database provided by <see cref="Database" /> into <see cref="Application.persistentDataPath" />,
        /// not overwriting it if it exists already in the path. If <c>false</c> it's up to the default populating function to create all
        /// the necessary tables in the DB for the library (currently none on Project Dox).
        /// </summary>
        [SerializeField]
        [UsedImplicitly]
        public bool LoadFromStreamingAssets = true;

        /// <summary>
        /// The name of the database.
        ///
        /// By default it will search for [StreamingAssets]/[Database] and copy it into
        /// [Application.persistentDataPath]/[Database]
        /// </summary>
        [SerializeField]
        [UsedImplicitly]
        public string Database = "DoxDB";

        /// <summary>
        /// Persistence will check to see if it needs to reinitialize every N frames.
        /// </summary>
        [SerializeField]
        [UsedImplicitly]
        public int CheckEveryNFrames = 30;

        #endregion

        #region Public Properties
        
        /// <summary>
        /// Whether or not this is enabled.
        /// </summary>
        public bool Enabled => _internalEnabled && _tablesCreated && !_initializing;
        
        /// <summary>
        /// The Game Settings DAO.
        /// </summary>
        [CanBeNull]
        public GameSettingsDao GameSettingsDao { get; private set; }
        
        /// <summary>
        /// The Level DAO.
        /// </summary>
        [CanBeNull]
        public LevelDao LevelDao { get; private set; }

        /// <summary>
        /// The Progression DAO.
        /// </summary>
        [CanBeNull]
        public ProgressionDao ProgressionDao { get; private set; }

        /// <summary>
        /// The ProceduralLevel DAO.
        /// </summary>
        [CanBeNull]
        public ProceduralLevelDao ProceduralLevelDao { get; private set; }

        /// <summary>
        /// The StuffBox DAO.
        /// </summary>
        [CanBeNull]
        public StuffBoxDao StuffBoxDao { get; private set; }

        /// <summary>
        /// The local db path.
        /// </summary>
        public string DatabasePath => Application.persistentDataPath + '/' + Database;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Whether or not persistence is initializing.
        /// </summary>
        private bool _initializing;
        
        /// <summary>
        /// Whether or not the persistence is internally enabled.
        /// </summary>
        private bool _internalEnabled;

        /// <summary>
        /// Whether or not tables have been created.
        /// </summary>
        private bool _tablesCreated;
        
        /// <summary>
        /// The frame count.
        /// </summary>
        private int _frameCount;

        #endregion

        #region Static Functions

        /// <summary>
        /// Finds the persistence object through its tag; returns null and logs a warning on the
        /// given component when either the tagged object or its Persistence component is missing.
        /// </summary>
        public static Persistence Load(Component component)
        {
            GameObject gameObj = GameObject.FindGameObjectWithTag(PersistenceTag);
            // The second test catches Unity objects that have been destroyed but whose C#
            // references are not yet null.
            if (gameObj == null || !gameObj)
            {
                component.LogWarn("Could not find {0}.", PersistenceTag);
                return null;
            }

            Persistence persistance = gameObj.GetComponent<Persistence>();
            if (persistance == null || !persistance)
            {
                component.LogWarn("Failed to find Persistence on {0}, id [{1}].",
                    PersistenceTag,
                    gameObj.GetInstanceID());
                return null;
            }

            return persistance;
        }

        #endregion

        #region Monobehaviour

        /// <summary>
        /// Set this up to be an undestructible object.
        /// </summary>
        [UsedImplicitly]
        private void Awake()
        {
            // Keeps the open database connections and DAOs alive across scene loads.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Start this up.
        /// </summary>
        [UsedImplicitly]
        private void Start()
        {
            StartCoroutine(InitializeAndEnsureTablesExist());
            _frameCount = 0;
        }

        /// <summary>
        /// Update this.
        /// </summary>
        [UsedImplicitly]
        private void Update()
        {
            // The counter is reset whenever it hits a multiple, so it stays between 0 and
            // CheckEveryNFrames. A value of zero or less would make the modulo throw or never
            // match.
            if (++_frameCount % CheckEveryNFrames == 0)
            {
                _frameCount = 0;
                // Update retries initialization only when no attempt is running and persistence is
                // not fully enabled.
                if (!_initializing && !Enabled)
                {
                    StartCoroutine(InitializeAndEnsureTablesExist());
                }
            }
        }

        /// <summary>
        /// Disable this.
        /// </summary>
        [UsedImplicitly]
        private void OnDisable()
        {
            Cleanup();
        }

        /// <summary>
        /// Called when the application is quitting.
        /// </summary>
        [UsedImplicitly]
        private void OnApplicationQuit()
        {
            Cleanup();
            // The shared task queue is disposed only when the app quits, since a disable/enable
            // cycle still needs it.
            AbstractDao.DbTaskQueue?.Dispose();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes the DB for use.
        /// </summary>
        /// <returns>Enumerator.</returns>
        [NotNull]
        private IEnumerator InitializeAndEnsureTablesExist(bool warnOnNoDb = true)
        {
            string database = Database;
            string backupDatabasePath = null;
            
            // Signify that the persistence is loading.
            _initializing = true;
            _internalEnabled = false;
            _tablesCreated = false;
            try
            {
                // Make sure that the file exists locally.
                string databasePath = DatabasePath;
                // File checks and writes run on a worker task and the coroutine yields each frame
                // until it finishes, so the main thread never blocks on disk access. A faulted or
                // canceled task ends initialization without enabling persistence.
                Task<bool> dbExists = Task.Run(() => File.Exists(databasePath));
                while (!dbExists.IsCompleted)
                {
                    yield return null;
                }

                // Ending here leaves _internalEnabled and _tablesCreated false, so Update will try
                // again after the next CheckEveryNFrames frames.
                if (dbExists.IsFaulted || dbExists.IsCanceled)
                {
                    yield break;
                }

                // If it doesn't exist, try to get it from where it presumably came from.
                if (!dbExists.Result && LoadFromStreamingAssets)
                {
                    // Setup the path finally.
                    backupDatabasePath = GetBackupDatabasePath(database);
                    this.Log("Found backup database path [{0}].", backupDatabasePath);

                    if (warnOnNoDb)
                    {
                        this.LogWarn(
                            "Failed to find DB {0} at {1}, attempting to create from {2}.",
                            database,
                            databasePath,
                            backupDatabasePath);
                        
                        // Wait a frame because this can cause lag.
                        yield return null;
                    }

                    // Now copy it from StreamingAssets.
                    using (UnityWebRequest request = UnityWebRequest.Get(backupDatabasePath))
                    {
                        // Send the request.
                        yield return request.SendWebRequest();

                        // Check for network errors.
                        if (request.isNetworkError || request.isHttpError || !request.isDone)
                        {
                            this.LogError(
                                "Failed to load DB from [{0}] with error [{1}].",
                                backupDatabasePath, 
                                request.error);
                            // A failed copy stops initialization; the next Update check retries
                            // the whole sequence, including the download.
                            yield break;
                        }

                        // If everything is good - write the bytes.
                        byte[] loadedBytes = request.downloadHandler.data;
                        // The bytes are written only when the local file is missing, so an
                        // existing save database is never overwritten by the bundled one.
                        Task write = Task.Run(() => File.WriteAllBytes(databasePath, loadedBytes));
                        while (!write.IsCompleted)
                        {
                            yield return null;
                        }
                        
                        // If the write failed, quit.
                        if (write.IsFaulted || write.IsCanceled)
                        {
                            yield break;
                        }
                    }

                    this.Log("Finished loading {0}.", backupDatabasePath);
                }
                
                // Connect to the database.
                _internalEnabled = true;
                string connectionString = string.Format("URI=file:{0}", databasePath);
                this.Log("Establishing connection to {0}.", connectionString);
                Func<IDbConnection> connectionProducer = () =>
                {
                    // The producer blocks its calling thread until _internalEnabled is true, so a
                    // connection requested after Cleanup or at the start of a new initialization
                    // waits here until a later initialization re-enables persistence; it is never
                    // meant to run on the main thread while disabled.
                    while (!_internalEnabled)
                    {
                        Thread.Sleep(TimeSpan.FromMilliseconds(5));
                    }
                    
                    SqliteConnection sqlite = new SqliteConnection(connectionString);
                    sqlite.Open();
                    return sqlite;
                };

                // Instantiate the DAOs.
                GameSettingsDao gameSettingsDao = null;
                LevelDao levelDao = null;
                ProgressionDao progressionDao = null;
                ProceduralLevelDao proceduralLevelDao = null;
                StuffBoxDao stuffBoxDao = null;
                
                // The tables don't exist, so create the dao data objects.
                Task daosCreated = Task.Run(() =>
                {
                    gameSettingsDao = new GameSettingsDao(connectionProducer);
                    levelDao = new LevelDao(connectionProducer);
                    progressionDao = new ProgressionDao(connectionProducer);
                    proceduralLevelDao = new ProceduralLevelDao(connectionProducer);
                    stuffBoxDao = new StuffBoxDao(connectionProducer);
                });
                while (!daosCreated.IsCompleted)
                {
                    yield return null;
                }

                if (daosCreated.IsFaulted || daosCreated.IsCanceled)
                {
                    yield break;
                }

                // Try to create the tables.
                List<AbstractDao> daos = new List<AbstractDao>(5)
                {
                    gameSettingsDao,
                    levelDao,
                    progressionDao,
                    proceduralLevelDao,
                    stuffBoxDao
                };
                Task tablesCreated = Task.Run(() => EnsureTablesExist(daos));
                while (!tablesCreated.IsCompleted)
                {
                    yield return null;
                }

                // Check to see if they were created.
                if (tablesCreated.IsFaulted || tablesCreated.IsCanceled)
                {
                    // Tables failing to be created keeps Enabled false even though
                    // _internalEnabled was set, and Update will retry later.
                    _tablesCreated = false;
                    this.LogError("Create tables failed.", tablesCreated.Exception);
                    daos.ForEach(dao => dao?.Dispose());
                    yield break;
                }
                _tablesCreated = true;

                // If we can update, update if needed.
                if (ShouldUpdateOnVersionMismatch)
                {
                    try
                    {
                        // Check if the local version is stale.
                        if (!stuffBoxDao.TryGetVersion(out int storedVersion) || storedVersion != Version)
                        {
                            this.Log("Version mismatch found. Stored version: {0}, current version: {1}.",
                                storedVersion,
                                Version);

                            // If we are using a custom backup path that's already loaded, use it.
                            if (string.IsNullOrWhiteSpace(backupDatabasePath))
                            {
                                // Or make the original backup path streamablie assets path.
                                backupDatabasePath = GetBackupDatabasePath(database);
                                this.Log("Found backup database path [{0}].", backupDatabasePath);
                            } 
                            
                            // SQLite cannot open a database inside the application archive, so
                            // one behind a jar URL is first copied out beside the local one.
                            if (backupDatabasePath.StartsWith("jar:", StringComparison.Ordinal))
                            {
                                using (UnityWebRequest request = UnityWebRequest.Get(backupDatabasePath))
                                {
                                    UnityWebRequestAsyncOperation copy = request.SendWebRequest();
                                    SpinWait.SpinUntil(() => copy.isDone);
                                    backupDatabasePath = DatabasePath + ".bundled";
                                    File.WriteAllBytes(backupDatabasePath, request.downloadHandler.data);
                                }
                            }

                            // Trim off the file prefix if it's there.
                            string file = "file://";
                            {
                                int fileIndex = backupDatabasePath.IndexOf(
                                    file,
                                    StringComparison.Ordinal);
                                if (0 <= fileIndex && fileIndex + file.Length <= backupDatabasePath.Length)
                                {
                                    string previous = backupDatabasePath;
                                    backupDatabasePath = backupDatabasePath.Substring(fileIndex + file.Length);
                                    this.Log("Trimming backup DB path from {0} to {1}.", previous, backupDatabasePath);
                                }
                            }
                            
                            // Create a connection to the older db.
                            string backupDbConnection = string.Format("URI=file:{0}", backupDatabasePath);
                            LevelDao backupLevelDao = new LevelDao(
                                () =>
                                {
                                    SqliteConnection sqlite = new SqliteConnection(backupDbConnection);
                                    sqlite.Open();
                                    return sqlite;
                                });

                            try
                            {
                                // Turn off caching.
                                backupLevelDao.Cache = false;
                                levelDao.Cache = false;

                                // Get all levels from the older db.
                                List<Models.Level> levelsInBackup = backupLevelDao.GetAll();

                                // Get the number of levels in the current db.
                                List<Models.Level> existingLevels = levelDao.GetAll();

                                // Iterate through the difference in levels, copying levels over.
                                int numberOfLevelsAdded = 0;
                                // Only levels past the current count are copied, so a version
                                // change that edits existing levels or removes any leaves them
                                // untouched. With 40 local levels and 45 in the bundled database,
                                // indices 40 to 44 are added; with 45 or more local levels nothing
                                // is added.
                                for (int i = existingLevels.Count; i < levelsInBackup.Count; i++)
                                {
                                    Models.Level level = levelsInBackup[i];
                                    this.Log("Adding level id: {0}, name: {1}.", level.Id, level.Name);

                                    // Overwrite the level's level id so it's added at the next avail. spot.
                                    Models.Level newLevel = new Models.Level.LevelBuilder().WithLevel(level)
                                        .WithId(null)
                                        .Build();
                                    levelDao.CreateOrUpdate(newLevel);
                                    ++numberOfLevelsAdded;
                                }

                                // If we have added levels, create the progressions for them.
                                if (numberOfLevelsAdded == 0)
                                {
                                    this.LogWarn(
                                        "Version mismatch, but no levels added. Current levels: [{0}], levels in backup db: [{1}].",
                                        existingLevels.Count,
                                        levelsInBackup.Count);
                                }
                                else
                                {
                                    this.Log("Added {0} levels.", numberOfLevelsAdded);
                                    // Progressions are created for all levels rather than only the
                                    // new ones, so this relies on that method handling levels that
                                    // already have progress entries.
                                    progressionDao.CreateProgressionsForAllLevels();
                                }
                            }
                            finally
                            {
                                backupLevelDao.Dispose();
                            }
                            
                            // Now that we finished updating, update the stuffbox persistence table.
                            stuffBoxDao.UpdateVersion(Version);
                        }
                        else
                        {
                            this.Log("Persistence is loaded with latest version {0}, no need for update.", Version);
                        }
                    }
                    catch (Exception ex)
                    {
                        this.LogError("Caught unexpected exception.", ex);
                    }
                    finally
                    {
                        // Check that we have the levels cached.
                        levelDao.Cache = true;
                    }
                }
                
                // Save the daos and return.
                GameSettingsDao = gameSettingsDao;
                LevelDao = levelDao;
                ProgressionDao = progressionDao;
                ProceduralLevelDao = proceduralLevelDao;
                StuffBoxDao = stuffBoxDao;
            }
            finally
            {
                // Mark it as done loading.
                _initializing = false;
            }
        }

        #endregion
        
        #region Internal
        
        /// <summary>
        /// Attempts to cleanup all naively.
        /// </summary>
        public void Cleanup()
        {
            // Make sure we aren't about to access a query.
            AbstractDao.DrainTaskQueue();
            
            GameSettingsDao?.Dispose();
            GameSettingsDao = null;
            LevelDao?.Dispose();
            LevelDao = null;
            ProgressionDao?.Dispose();
            ProgressionDao = null;
            ProceduralLevelDao?.Dispose();
            ProceduralLevelDao = null;
            StuffBoxDao?.Dispose();
            StuffBoxDao = null;
            _internalEnabled = false;
            _tablesCreated = false;

            // And Drain anything else.
            AbstractDao.DrainTaskQueue();
        }

        /// <summary>
        /// Resets the DB.
        /// </summary>
        public void DevReset()
        {
            Cleanup();

            // Removes the local save database so initialization copies a fresh one from the
            // bundled assets.
            File.Delete(DatabasePath);
            // Runs the coroutine synchronously on the calling thread by stepping it to completion;
            // warnings about a missing database are suppressed because the file was just deleted.
            IEnumerator enumerator = InitializeAndEnsureTablesExist(false);
            while (enumerator.MoveNext())
            {
                // A yielded operation, the copy's web request, is waited for as a coroutine would.
                SpinWait.SpinUntil(() => !(enumerator.Current is AsyncOperation operation) || operation.isDone);
                Thread.Yield();
            }
        }

        private static void EnsureTablesExist(List<AbstractDao> daos)
        {
            if (daos is null)
            {
                return;
            }

            for (int i = 0; i < daos.Count; ++i)
            {
                // Null entries are skipped so a missing DAO does not stop the remaining tables
                // being created.
                daos[i]?.CreateTable();
            }
        }

        /// <summary>
        /// Gets the path to the database that has been loaded from streaming assets.
        /// </summary>
        /// <param name="database">The database path.</param>
        /// <returns>The path to the backup db.</returns>
        private static string GetBackupDatabasePath(string database)
        {
            // The bundled database is read through a file URL when it exists as a plain file under
            // streaming assets.
            string backupDatabasePath = "file://" + Application.streamingAssetsPath + '/' + database;

            // On Android the database lives inside the packaged archive and must be read through a jar URL.
            if (!File.Exists(Application.streamingAssetsPath + '/' + database))
            {
                // Otherwise streaming assets are packed inside the application archive, so the
                // path becomes a jar URL into its assets folder.
                backupDatabasePath = "jar:file://" + Application.dataPath + "!/assets/" + database;
            }
            return backupDatabasePath;
        }
        #endregion
    }
}
