using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Scripts.AlphaGo.Comparers;
using Assets.Scripts.AlphaGo.Models;
using Assets.Scripts.Core.Serialization;
using Assets.Scripts.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

namespace Assets.Scripts.UI.Endless
{
    /// <summary>
    /// Genome management.
    /// </summary>
    public sealed class Genome : MonoBehaviour
    {
        /// <summary>
        /// Tag of <see cref="GameObject"/>.
        /// </summary>
        public const string GenomeTag = "Genome";

        /// <summary>
        /// True if Genome is currently loading, false otherwise.
        /// </summary>
        private bool _loading;

        /// <summary>
        /// True if the Genome is already loaded, false otherwise.
        /// </summary>
        private bool _loaded;

        /// <summary>
        /// True if this Genome is ready for use, false otherwise.
        /// </summary>
        public bool Enabled => _loaded && !_loading;

        /// <summary>
        /// Path relative to StreamingAssets to load a genome from.
        /// </summary>
        public string GenomePath;

        /// <summary>
        /// Genome to use as a source of button sorters.
        /// </summary>
        [HideInInspector]
        public ButtonComparerBundle ComparerBundle;

        /// <summary>
        /// Finds an existing Genome in the scene to clone, or null if one could not be found.
        /// </summary>
        /// <param name="component">Unity component for logging purposes.</param>
        public static Genome Load(Component component)
        {
            var found = GameObject.FindGameObjectWithTag(GenomeTag);
            if (found == null || !found)
            {
                component.LogWarn("Could not find {0}.", GenomeTag);
                return null;
            }

            var genome = found.GetComponent<Genome>();
            if (genome == null || !genome)
            {
                component.LogWarn("Failed to find Genome on {0}, id [{1}].", GenomeTag, found.GetInstanceID());
                return null;
            }

            return genome;
        }

        #region Unity Lifecycle

        /// <summary>
        /// Unity Awake() lifecycle.
        /// </summary>
        [UsedImplicitly]
        private void Awake()
        {
            // Kept across scene loads so Load can find the already-loaded genome by tag without
            // parsing it again.
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Unity Start() lifecycle.
        /// </summary>
        [UsedImplicitly]
        private void Start()
        {
            StartCoroutine(LoadGenome());
        }

        /// <summary>
        /// Unity Update() lifecycle.
        /// </summary>
        [UsedImplicitly]
        private void Update()
        {
            // Retries the load every frame after a failure, because failures leave both flags
            // false.
            if (_loading || _loaded)
            {
                return;
            }

            StartCoroutine(LoadGenome());
        }

        /// <summary>
        /// Expected to be called by <see cref="Update"/> if not already <see cref="_loaded"/> or <see cref="_loading"/>.
        /// </summary>
        private IEnumerator LoadGenome()
        {
            _loading = true;
            _loaded = false;

            try
            {
                // The jar:file URL with "!/assets/" points inside the app package. It reaches
                // StreamingAssets only on platforms that package files this way.
                var expectedGenomePath = "jar:file://" + Application.dataPath + "!/assets/" + GenomePath;

                ButtonComparerBundle bundle = null;
                using (var loadGenome = UnityWebRequest.Get(expectedGenomePath))
                {
                    yield return loadGenome.SendWebRequest();
                    // Only network errors are caught here; other request failures go on to be
                    // deserialized.
                    if (loadGenome.isNetworkError)
                    {
                        this.LogError("Failed to load {0} with error {1}.", expectedGenomePath, loadGenome.error);
                        ComparerBundle = null;
                        _loaded = false;
                        yield break;
                    }

                    var loadedGenome = loadGenome.downloadHandler.text;
                    // Parsing runs on a worker thread so the frame is not blocked; the coroutine
                    // polls it once per frame.
                    var deserialize = Task.Run(() =>
                    {
                        var comparers = Serializer.JsonDeserialize<ButtonChromosomeJson>(loadedGenome).ToChromosome()
                            .ToDictionary(
                                kvp => kvp.Key,
                                kvp => new AggregatedButtonComparer(kvp.Value));
                        // Every SortType is given a comparer, with an empty aggregate for any
                        // missing one, so lookups by sort type never miss.
                        foreach (var sortType in Enum.GetValues(typeof(SortType)).OfType<SortType>())
                        {
                            if (!comparers.ContainsKey(sortType))
                            {
                                comparers[sortType] = new AggregatedButtonComparer(new List<AbstractButtonComparer>(0));
                            }
                        }

                        bundle = new ButtonComparerBundle(comparers);
                    });
                    while (!deserialize.IsCompleted)
                    {
                        yield return null;
                    }

                    // A faulted task never assigns bundle, so a null bundle is also treated as a
                    // failure.
                    if (deserialize.IsFaulted || bundle == null)
                    {
                        if (deserialize.Exception != null)
                        {
                            this.LogError("Deserialize failed: {0}.", deserialize.Exception, deserialize.Exception);
                        }
                        else
                        {
                            this.LogError("Deserialize failed with unknown exception.");
                        }

                        ComparerBundle = null;
                        _loaded = false;
                        yield break;
                    }
                }

                this.Log("Loaded Genome {0}.", expectedGenomePath);

                ComparerBundle = bundle;
                _loaded = true;
            }
            finally
            {
                // Cleared on every exit path, including yield break and a stopped coroutine, so
                // Update can retry.
                _loading = false;
            }
        }

        #endregion
    }
}
