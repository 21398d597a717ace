/*
 * Runs endless mode's level loop on top of the board. Each LateUpdate it saves the board's
 * procedural level and moves to persistence and, on a solve, starts the completion sequence; the
 * Next and Previous buttons then call PostGenerateNewLevel or PostLoadPreviousEndless. Generation
 * fades the overlays out and runs GenerateLevelPure on a worker task, where random weights, layout
 * and length feed a generator and InternalSolver. It stores the result through
 * ProceduralLevelDao.Create and loads it on the board. The _generating flag spans from the
 * completion sequence until a level is loaded, blocking saves and locking the swipe control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Assets.Scripts.AlephGenerator;
using Assets.Scripts.AlphaGo.Comparers;
using Assets.Scripts.AlphaGo.Models;
using Assets.Scripts.AlphaGo.Solver;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Random;
using Assets.Scripts.Extensions;
using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Button = Assets.Scripts.Game.Button;
using Assets.Scripts.UI.Game;
using Assets.Scripts.UI.LevelSelect;
using Assets.Scripts.Utility;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.UI.Endless
{
	[RequireComponent(typeof(GameObserver))]
	public sealed class ProceduralLevelObserver : MonoBehaviour
	{
		private const long FrameStabilizationBuffer = 60;

		public PuzzleLayout[] AvailableLayouts;
		public float FullPuzzleChance = 0.33f;
		public float EraseProbabilityEvenWithEqualChance = 0.05f;
		public int GeneratorPermutationsPerFrame = 150;
		public int SolverPermutationsPerFrame = 25;
		public bool HardLevels = true;
		public int MinMoves = 8;
		public int MaxMoves = 40;
		public bool EqualButtonProbabilities = false;
		public float GiveUpOnGeneratingAfterSeconds = 30f;
		public UnityGameBoard GameBoard;
		public GameObject HordeIsComing;
		public float FadeTimeSeconds = 0.25f;
		public EndlessSwipeControl EndlessSwipeControl;
		public Fade ButtonOverlayFade;
		public Fade MenuOverlayFade;

		/// <summary>
		/// True from the start of GenerateLevelEnumerator until a level is loaded; LateUpdate and
		/// GenerateLevel do nothing meanwhile.
		/// </summary>
		private bool _generating;
		public float SolvePermutationThreshold = 1f;
		public int MaxPermutations = 5000;

		private Persistence.Persistence _persistence;
		private Genome _genome;

		private ButtonComparerBundle ComparerBundle => _genome.ComparerBundle;

		private int? _lastMoveCount;
		private int _currentFramesWithSameMoves;

		[JetBrains.Annotations.UsedImplicitly]
		private void Awake() {
			if (!EndlessSwipeControl) {
				this.LogWarn($"No {nameof(EndlessSwipeControl)} assigned.");
			}
			if (!GameBoard) {
				this.LogWarn($"No {nameof(GameBoard)} assigned.");
			}
			if (!HordeIsComing) {
				this.LogWarn($"No {nameof(HordeIsComing)} assigned.");
			}
			if (!ButtonOverlayFade) {
				this.LogWarn($"No {nameof(ButtonOverlayFade)} assigned.");
			}
			if (!MenuOverlayFade) {
				this.LogWarn($"No {nameof(MenuOverlayFade)} assigned.");
			}
		}

		[JetBrains.Annotations.UsedImplicitly]
		private void Start() {
			_persistence = Persistence.Persistence.Load(this);
			_genome = Genome.Load(this)?.GetComponent<Genome>();

			ResetState();
		}

		[JetBrains.Annotations.UsedImplicitly]
		private void LateUpdate() {
			if (EndlessSwipeControl)
				EndlessSwipeControl.OverrideUseable = _generating ? false : default(bool?);

			if (!GameBoard || GameBoard.GameBoard == null || !GameBoard.gameObject.activeSelf || _generating || GameBoard?.GameBoard?.Level == null || _persistence?.ProceduralLevelDao == null || _persistence?.Enabled != true) {
				return;
			}

			if (GameBoard.MovesMade != _lastMoveCount) {
				// The counter rises each frame while the move count differs from the last saved
				// one, so a move is written 60 frames later and a solve is written at once; after
				// a save the counts match and the counter resets.
				if (++_currentFramesWithSameMoves % FrameStabilizationBuffer == 0 || GameBoard.GameBoard.Solved) {
					_persistence.ProceduralLevelDao.Update(GameBoard.GameBoard.Level, GameBoard.GameBoard.Moves, GameBoard.GameBoard.Solved);
					_lastMoveCount = GameBoard.MovesMade;
				}
			} else {
				_currentFramesWithSameMoves = 0;
			}

			if (GameBoard.GameBoard.Solved) {
				this.Log($"Procedural level {GameBoard.GameBoard.Level?.Name} solved!");

				// Regret when an older unsolved procedural level exists, otherwise Future; neither
				// mode generates here, so _generating stays set until a Next or Previous tap.
				if (_persistence.ProceduralLevelDao.TryGetLatestUnsolved(out var level, out var moves)) {
					GenerateLevel(LevelCompletionMode.EndlessRegret);
				} else {
					GenerateLevel(LevelCompletionMode.EndlessFuture);
				}
			}
		}

		public void GenerateLevel(LevelCompletionMode completionMode = LevelCompletionMode.EndlessFrustration) {
			if (_generating) {
				return;
			}

			StartCoroutine(GenerateLevelEnumerator(completionMode));
		}

		public IEnumerator GenerateLevelEnumerator(LevelCompletionMode completionMode = LevelCompletionMode.EndlessFrustration) {
			_generating = true;

			// Plays the board's completion sequence inline, passing its yields through.
			var levelComplete = GameBoard.OnLevelCompleteEnumerator(completionMode);
			while (levelComplete.MoveNext()) {
				yield return levelComplete.Current;
			}

			// Only the default Frustration mode goes straight on to a forced new level.
			if (completionMode != LevelCompletionMode.EndlessFrustration) {
				yield break;
			}

			var generateNewLevel = PostGenerateNewLevel(true);
			while (generateNewLevel.MoveNext()) {
				yield return generateNewLevel.Current;
			}
		}

		/// <summary>
		/// Callers pass a factory so the enumerator is only built when the coroutine starts here.
		/// </summary>
		public void StartAsync(Func<IEnumerator> coroutine) {
			var instance = coroutine.Invoke();
			StartCoroutine(instance);
		}

		private void ResetState() {
			_currentFramesWithSameMoves = 0;
			_lastMoveCount = null;
		}

		public IEnumerator PostGenerateNewLevel(bool forceCreate) {
			var fadeNextLevelOut = DisableNextLevel();
			while (fadeNextLevelOut.MoveNext()) {
				yield return fadeNextLevelOut.Current;
			}
			// If no completion is pending, a Next tap only fades out the completion panel and
			// stops.
			if (!_generating) {
				yield break;
			}

			HordeIsComing.SetActive(true);

			var particleSystem = HordeIsComing.GetComponent<ParticleSystem>();
			if (particleSystem?.isPlaying == false) {
				particleSystem.Play();
			}

			var animator = HordeIsComing.GetComponent<Animator>();
			animator?.SetTrigger(forceCreate ? "ForceCreate" : "LevelComplete");

			ButtonOverlayFade.FadeOut(FadeTimeSeconds);
			MenuOverlayFade.FadeOut(FadeTimeSeconds);
			while (ButtonOverlayFade.Fading || MenuOverlayFade.Fading) {
				yield return null;
			}

			Level generatedLevel = null;
			// The worker task ignores GenerateLevelPure's null pacing yields and takes the first
			// Level it yields, then polls every 100 ms until persistence is available and enabled
			// before Create stores it; the coroutine checks each frame for the task to finish.
			var generateLevelTask = Task.Run(() => {
				var enumerator = GenerateLevelPure();
				while (enumerator.MoveNext()) {
					if ((generatedLevel = enumerator.Current as Level) != null) {
						break;
					}
				}
				while (_persistence?.ProceduralLevelDao == null || _persistence.Enabled != true) {
					Thread.Sleep(TimeSpan.FromMilliseconds(100));
				}
				generatedLevel = _persistence.ProceduralLevelDao.Create(generatedLevel);
			});
			while (!generateLevelTask.IsCompleted) {
				yield return null;
			}
			// Either way the overlays fade back in and the board switches to whatever
			// generatedLevel holds.
			if (generateLevelTask.IsFaulted) {
				this.LogError("Failed to generate level.", generateLevelTask.Exception);
			} else if (generatedLevel != null) {
				this.Log($"Generated {generatedLevel.Name}.");
			}

			ButtonOverlayFade.FadeIn(FadeTimeSeconds);
			MenuOverlayFade.FadeIn(FadeTimeSeconds);
			while (ButtonOverlayFade.Fading || MenuOverlayFade.Fading) {
				yield return null;
			}

			HordeIsComing.SetActive(false);
			yield return null;

			// A new level starts with an empty move list.
			var switchToGame = InternalSwitchToGameCoroutine(generatedLevel, new List<Move>(0));
			while (switchToGame.MoveNext()) {
				yield return switchToGame.Current;
			}
			// Clearing the counters makes the next move count save as a change; clearing
			// _generating re-enables saving and generation.
			ResetState();
			_generating = false;
		}

		public IEnumerator PostLoadPreviousEndless() {
			var fadeNextLevelOut = DisableNextLevel();
			while (fadeNextLevelOut.MoveNext()) {
				yield return fadeNextLevelOut.Current;
			}

			// Resumes the latest unsolved level with its saved moves; without one it falls back to
			// forced generation, which stops after fading if _generating is false.
			if (_persistence.ProceduralLevelDao.TryGetLatestUnsolved(out var level, out var moves)) {
				var switchToGame = InternalSwitchToGameCoroutine(level, moves);
				while (switchToGame.MoveNext()) {
					yield return switchToGame.Current;
				}
			} else {
				this.LogWarn($"Failed to find previous level, defaulting to generating a new one.");

				var generateNewLevel = PostGenerateNewLevel(forceCreate: true);
				while (generateNewLevel.MoveNext()) {
					yield return null;
				}
			}

			ResetState();
			_generating = false;
		}

		private IEnumerator DisableNextLevel() {
			var fades = new List<Fade>();

			// Completion panel fades are used only while the panel is active; the wait also covers
			// the overlay fades before the panel is hidden.
			if (GameBoard.LevelComplete.isActiveAndEnabled) {
				fades = GameBoard.LevelComplete.GetComponentsInChildren(typeof(Fade)).OfType<Fade>().ToList();
			}

			foreach (var fade in fades) {
				fade.FadeOut(FadeTimeSeconds);
			}
			while (ButtonOverlayFade.Fading || MenuOverlayFade.Fading || fades.Any(fade => fade.Fading)) {
				yield return null;
			}
			fades.ForEach(fade => fade.Deactivate());
			GameBoard.LevelComplete.gameObject.SetActive(false);
		}

		/// <summary>
		/// Loops forever, one candidate per round, yielding null to pace frames or a Level to
		/// accept; once GiveUpOnGeneratingAfterSeconds have passed, each later round also yields
		/// the solver's best so far, which the consumer skips while it is null.
		/// </summary>
		public IEnumerator GenerateLevelPure() {
			var timer = Stopwatch.StartNew();

			var internalSolver = new InternalSolver(ComparerBundle, HardLevels, SolverPermutationsPerFrame, MaxPermutations, SolvePermutationThreshold);
			while (true) {
				var distributionDictionary = new Dictionary<ButtonType, double>();
				// None and Twice_Second get no weight.
				foreach (var buttonType in Enum.GetValues(typeof(ButtonType)).OfType<ButtonType>().Where(buttonType => buttonType != ButtonType.None && buttonType != ButtonType.Twice_Second)) {
					// With EqualButtonProbabilities the weights are fixed: Erase uses
					// EraseProbabilityEvenWithEqualChance (0.05 by default), Swap 0.25 and every
					// other type 0.5; otherwise each type draws a random weight.
					distributionDictionary[buttonType] = buttonType switch {
						ButtonType.Erase => EqualButtonProbabilities ? EraseProbabilityEvenWithEqualChance : PcgRandom.Instance.NextDouble(),
						ButtonType.Swap => EqualButtonProbabilities ? 0.25d : PcgRandom.Instance.NextDouble(),
						_ => EqualButtonProbabilities ? 0.5d : PcgRandom.Instance.NextDouble()
					};
				}

				var distribution = new ButtonDistribution(distributionDictionary);

				// An empty layout list falls back to Perfect; the loop then draws random enum
				// values until one is in the set.
				var layouts = new HashSet<PuzzleLayout>(AvailableLayouts);
				if (layouts.Count == 0) {
					layouts.Add(PuzzleLayout.Perfect);
				}
				PuzzleLayout layout;
				do {
					layout = PcgRandom.Instance.NextEnum<PuzzleLayout>();
				} while (!layouts.Contains(layout));

				// With the default FullPuzzleChance of 0.33, about a third of rounds draw a length
				// from the fixed 28 and 36 bounds, the rest from MinMoves and MaxMoves + 1.
				var solutionLength = PcgRandom.Instance.NextFloat() < FullPuzzleChance ? PcgRandom.Instance.Next(28, 36) : PcgRandom.Instance.Next(MinMoves, MaxMoves + 1);
				var gen = new PuzzleGenerator(distribution, layout, solutionLength, null);
				Level generatedLevel = null;

				var generatorWalker = gen.TryGenerateEnumerable();
				var generatorPermutations = 0;
				while (generatorWalker.MoveNext()) {
					// Yields a frame every GeneratorPermutationsPerFrame generator steps, 150 by
					// default.
					if (++generatorPermutations % GeneratorPermutationsPerFrame == 0) {
						generatorPermutations = 0;
						yield return null;
					}
					if ((generatedLevel = generatorWalker.Current as Level) != null) {
						break;
					}
				}

				// Generator exhausted without a level: start a new round.
				if (generatedLevel == null) {
					yield return null;
					continue;
				}

				var solverWalker = internalSolver.TrySolveLevel(generatedLevel);
				while (solverWalker.MoveNext()) {
					yield return solverWalker.Current;
				}

				// The time limit is checked only after a candidate has been through the solver.
				if (TimeSpan.FromSeconds(GiveUpOnGeneratingAfterSeconds) < timer.Elapsed) {
					yield return internalSolver.Best;
				}
			}
		}

		private IEnumerator InternalSwitchToGameCoroutine(Level level, List<Move> moves) {
			GameBoard.Unload();
			yield return null;
			GameBoard.ClearInProgressOverlays();
			yield return null;
			var fadeGameIn = GameBoard.FadeGameIn(loadLevel: () => GameBoard.LoadLevel(level, moves));
			while (fadeGameIn.MoveNext()) {
				yield return null;
			}
			GameBoard.Interactable = true;
		}

		/// <summary>
		/// Judges candidates by how many permutations the solver needs; Best keeps the hardest one
		/// not accepted outright.
		/// </summary>
		private class InternalSolver {
			private int? _bestPermutations;
			public Level Best;

			private readonly int _permutationsPerFrame;
			private readonly int _maxPermutations;
			private readonly float _permutationThreashold;
			private readonly bool _hardLevels;
			private readonly ButtonComparerBundle _comparerBundle;

			public InternalSolver(ButtonComparerBundle comparerBundle, bool hardLevels, int permutationsPerFrame, int maxPermutations, float permutationThreshold) {
				_comparerBundle = comparerBundle;
				_hardLevels = hardLevels;
				_permutationsPerFrame = permutationsPerFrame;
				_maxPermutations = maxPermutations;
				_permutationThreashold = permutationThreshold;
			}

			public IEnumerator TrySolveLevel(Level generatedLevel) {
				// Without comparers or with HardLevels off, every generated level is accepted.
				if (_comparerBundle == null || !_hardLevels) {
					yield return generatedLevel;
					yield break;
				}

				var permutationsPerFrame = _permutationsPerFrame;
				var maxPermutations = _maxPermutations;
				var solver = new EnumerateSolver(generatedLevel);
				var solverWalker = solver.EnumeratorSolve(_comparerBundle.ComparersBySortType[SortType.NumberAsc],_comparerBundle.ComparersBySortType[SortType.NumberDesc],
					new Dictionary<ButtonType, IComparer<Button>>(2) {
						[ButtonType.Twice_First] = _comparerBundle.ComparersBySortType[SortType.ButtonFirst],
						[ButtonType.Swap] = _comparerBundle.ComparersBySortType[SortType.ButtonRandom]
					},
					permutationsPerFrame);

				// Steps until the solver enumeration ends, reaches maxPermutations, turns terminal
				// or finds a solution.
				while (solverWalker.MoveNext() && solver.Permutations < maxPermutations && !solver.Terminal && solver.Solution == null) {
					yield return null;
				}

				// Example with MaxPermutations 5000 and threshold 0.5: a solution after 3000
				// permutations exceeds 2500 and is accepted, one after 1000 only becomes a Best
				// candidate; terminal without a solution is rejected, enumeration ending below the
				// cap competes for Best, and hitting the cap unsolved is accepted.
				if (solver.Solution != null) {
					if (maxPermutations * _permutationThreashold < solver.Permutations) {
						yield return generatedLevel;
					} else {
						TryUpdateBest(generatedLevel, solver);
						yield return null;
					}
				} else if (solver.Terminal) {
					yield return null;
				} else if (solver.Permutations < maxPermutations) {
					TryUpdateBest(generatedLevel, solver);
					yield return null;
				} else {
					yield return generatedLevel;
				}
			}

			private void TryUpdateBest(Level maybeNewBest, EnumerateSolver solver) {
				// Replaces Best only on a strictly higher count, so ties keep the earlier level.
				if (_bestPermutations == null || _bestPermutations < solver.Permutations) {
					Best = maybeNewBest;
					_bestPermutations = solver.Permutations;
				}
			}
		}
	}
}
