/*
 * Saves the level editor's board to a JSON file. A pointer release sets _shouldSave, and Update
 * starts the OnSave coroutine. OnSave opens a save dialog, builds a Level named after the chosen
 * file from the board size, board and move-limit text, and writes it as compact UTF-8 JSON.
 * TryConstructLevel is also what LevelEditorPlay uses to build its test level.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Assets.Scripts.Core.Serialization;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using JetBrains.Annotations;
using OxOD;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.LevelEditor
{
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(EventTrigger))]
    public sealed class LevelEditorSave : MonoBehaviour, IPointerUpHandler
    {
        public FileDialog Dialog;
        public Text MovesToWin;

        public LevelEditorGameBoard GameBoard;

        /// <summary>
        /// Set on OnSave's first step, before the dialog yields, so Update does not start a second
        /// save while one is open.
        /// </summary>
        private bool _saving;
        private bool _shouldSave;

        [UsedImplicitly]
        private void Awake()
        {
            _saving = false;

            if (!Dialog)
            {
                this.LogWarn("No Dialog set.");
            }

            if (!MovesToWin)
            {
                this.LogWarn("No MovesToWin set.");
            }

            if (!GameBoard)
            {
                this.LogWarn("No GameBoard set.");
            }
        }

        public void OnPointerUp(PointerEventData pointerEventData)
        {
            if (_saving)
            {
                this.Log("Ignoring double save.");
                return;
            }

            _shouldSave = true;
        }

        private void Update()
        {
            if (_shouldSave && !_saving)
            {
                StartCoroutine(OnSave());
            }
        }

        public IEnumerator OnSave()
        {
            _saving = true;
            yield return Dialog.Save(initialPath: null,
                fileTypes: ".json");
            var fullPath = Dialog.result;

            // This early exit must reset both flags itself, because yield break skips the resets
            // at the end of the method.
            if (string.IsNullOrEmpty(fullPath))
            {
                this.LogWarn("No path returned from dialog, aborting save.");
                _saving = false;
                _shouldSave = false;
                yield break;
            }

            var levelName = Path.GetFileNameWithoutExtension(fullPath);

            if (TryConstructLevel(levelName, out var level))
            {
                // Write failures are caught and logged, so the flags below are still reset and a
                // later tap can save again.
                var json = Serializer.JsonStringify(level, prettyPrint: false);
                try
                {
                    File.WriteAllText(fullPath, json, Encoding.UTF8);
                    this.Log("Saved level {0} to {1}.", level, fullPath);
                }
                catch (Exception e)
                {
                    this.LogError("Failed to save level {0} to {1}.", e, level, fullPath);
                }
            }
            else
            {
                this.LogError("Unable to construct level, could not save to {0}.", fullPath);
            }

            _shouldSave = false;
            _saving = false;

            this.Log("Saved {0} to {1}.", level, fullPath);
        }

        /// <summary>
        /// Fails with level null unless GameBoard and MovesToWin are set and the text parses as an
        /// integer. Rows come from the board's Height and columns from its Width, and the level
        /// gets no id. For example, text 12 on a board 5 high and 4 wide gives a 5 by 4 level with
        /// 12 moves to win.
        /// </summary>
        public bool TryConstructLevel(string levelName, out Level level)
        {
            level = null;

            if (!GameBoard)
            {
                this.LogWarn("GameBoard not set, cannot construct level.");
                return false;
            }

            if (!MovesToWin)
            {
                this.LogWarn("MovesToWin not set, cannot construct level.");
                return false;
            }

            if (!int.TryParse(MovesToWin.text, out var maxMoves))
            {
                this.LogWarn("Could not parse {0} as int, cannot construct level.", MovesToWin);
                return false;
            }

            level = new Level(id: null, name: levelName,
                rowCount: GameBoard.Height,
                columnCount: GameBoard.Width,
                maxMovesToWin: maxMoves,
                board: GameBoard.GameBoard);
            return true;
        }
    }
}
