/*
 * Generates a random puzzle level when the pointer is released over this object and hands it to
 * the editor's loader. The release only queues the work. Update runs at most one queued action per
 * frame, so generation happens in a later Update rather than inside the event callback. Enabling
 * or disabling the component drops any queued work. Generation retries up to 250 generators and
 * stops at the first level produced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.AlephGenerator;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using PuzzleLayout = Assets.Scripts.AlephGenerator.PuzzleLayout;

namespace Assets.Scripts.UI.LevelEditor
{
  [RequireComponent(typeof(Collider2D))]
  [RequireComponent(typeof(RectTransform))]
  [RequireComponent(typeof(EventTrigger))]
  public sealed class LevelEditorGenerate : MonoBehaviour, IPointerUpHandler
  {
    public const double DefaultProbability = .5;
    public const int DefaultMoveCount = 5;

    public LevelEditorLoad LevelEditorLoad;
    public ButtonProbabilities ButtonProbabilities;

    [Header("Level Properties")]
    [Range(1, 35)]
    public int MoveCount = DefaultMoveCount;
    public PuzzleLayout Layout = PuzzleLayout.Random;

    /// <summary>
    /// Work deferred from UI events to Update, run first in, first out.
    /// </summary>
    private readonly Queue<Action> _delayedUiActions;

    public LevelEditorGenerate()
    {
      _delayedUiActions = new Queue<Action>();
    }

    [UsedImplicitly]
    private void Awake()
    {
      if (!LevelEditorLoad)
      {
        this.LogWarn("No LevelEditorLoad assigned.");
      }
    }

    [UsedImplicitly]
    private void OnEnable()
    {
      // Queued actions left over from before a disable never run.
      _delayedUiActions.Clear();
    }

    [UsedImplicitly]
    private void OnDisable()
    {
      _delayedUiActions.Clear();
    }

    [UsedImplicitly]
    private void Update()
    {
      if (_delayedUiActions.Count == 0)
      {
        return;
      }

      // Only one action runs per frame; any others wait for later frames.
      _delayedUiActions.Dequeue()();
    }

    private void Generate()
    {
      var distribution = new ButtonDistribution(ButtonProbabilities.Probabilities);
      // Upper bound on generator runs before giving up with a warning.
      const int maxAttempts = 250;

      for (var attempt = 0; attempt < maxAttempts; ++attempt)
      {
        var generator = new PuzzleGenerator(distribution, Layout, MoveCount);
        var generatedLevelEnumerable = generator.TryGenerateEnumerable();
        // Each generator's sequence is walked until it yields a Level; other items are skipped,
        // and the first level found ends Generate.
        while (generatedLevelEnumerable.MoveNext())
        {
          if (generatedLevelEnumerable.Current is not Level generatedLevel)
          {
            continue;
          }

          this.Log("Generated level {0}.", generatedLevel);
          LevelEditorLoad?.TryLoadLevel(generatedLevel);
          return;
        }
      }

      this.LogWarn("Failed to generate level, giving up.");
    }

    public void OnPointerUp(PointerEventData eventData)
    {
      // Generation is deferred to Update instead of running here.
      _delayedUiActions.Enqueue(Generate);
    }
  }
}
