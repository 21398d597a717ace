/*
 * Loads a level file into the level editor. A pointer release only sets _shouldLoad; Update then
 * starts the OnLoad coroutine. OnLoad opens a file dialog filtered to .json and .xml, parses the
 * text as JSON and, failing that, as the older XML format, renames the level after the file, and
 * pushes its move limit and board into the editor. _loading blocks new requests until the
 * coroutine finishes.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Assets.Scripts.Core.Serialization;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using Assets.Scripts.Models.Deprecated;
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
    public sealed class LevelEditorLoad : MonoBehaviour, IPointerUpHandler
    {
        public FileDialog Dialog;
        public InputField MovesToWin;
        public LevelEditorGameBoard GameBoard;

        /// <summary>
        /// True from OnLoad's first step until it ends; taps made during that time are ignored.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Pending request from a tap; cleared together with _loading at the end of OnLoad.
        /// </summary>
        private bool _shouldLoad;

        [UsedImplicitly]
        private void Awake()
        {
            _loading = false;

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

        [UsedImplicitly]
        private void Update()
        {
            if (_shouldLoad && !_loading)
            {
                // StartCoroutine runs OnLoad up to its first yield at once, so _loading is already
                // true on the next frame and the coroutine is not started twice.
                StartCoroutine(OnLoad());
            }
        }

        public void OnPointerUp(PointerEventData pointerEventData)
        {
            if (_loading)
            {
                this.Log("Ignoring double load.");
                return;
            }

            _shouldLoad = true;
        }

        public IEnumerator OnLoad()
        {
            _loading = true;
            // A yield break inside ParseAndLoadLevel ends only that nested coroutine, so the flags
            // below are also reset after a cancel or a failure.
            yield return ParseAndLoadLevel();
            _loading = false;
            _shouldLoad = false;
        }

        private IEnumerator ParseAndLoadLevel()
        {
            yield return Dialog.Open(initialPath: null,
                ".json|.xml");
            // Read only after the dialog coroutine finishes; a null or empty result is taken as a
            // cancelled dialog.
            var fullPath = Dialog.result;

            if (string.IsNullOrEmpty(fullPath))
            {
                this.Log("No path received from Load level, assuming cancel was clicked.");
                yield break;
            }

            if (!TryParseLevel(fullPath, out var levelFromFile))
            {
                this.LogWarn("Failed to parse level from {0}.", fullPath);
                yield break;
            }

            // For example, a chosen file ending in spiral.json gives the name spiral, and the
            // builder copies the level with that name replacing the stored one.
            var levelName = Path.GetFileNameWithoutExtension(fullPath);
            if (!string.IsNullOrEmpty(levelName))
            {
                levelFromFile = new Level.LevelBuilder().WithLevel(levelFromFile).WithName(levelName).Build();
            }

            if (!TryLoadLevel(levelFromFile))
            {
                this.LogWarn("Failed to load level {0}.", levelFromFile);
                yield break;
            }

            this.Log("Loaded {0} as {1}.", fullPath, levelFromFile);
        }

        private bool TryParseLevel(string fullPath, out Level level)
        {
            level = null;
            try
            {
                var fileContents = File.ReadAllText(fullPath);
                // JSON is tried first; its exceptions are caught and logged inside
                // TryParseLevelJson, so a failure falls through to the XML attempt.
                if (TryParseLevelJson(fileContents, out level))
                {
                    return true;
                }

                if (TryParseLevelOldXml(fileContents, out level))
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                // Catches read errors from File.ReadAllText, such as a missing or locked file, and
                // reports them as a parse failure.
                this.LogWarn("Caught unexpected exception trying to parse {0} as a level.", e, fullPath);
                return false;
            }
        }

        private bool TryParseLevelOldXml(string fileContents, out Level level)
        {
            level = null;
            try
            {
                var byteArray = Encoding.UTF8.GetBytes(fileContents);
                using var stringStream = new MemoryStream(byteArray);
                // The DOCTYPE is ignored and no resolver is set, so reading the file does not
                // fetch external resources.
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using var xmlReader = XmlReader.Create(stringStream, readerSettings);

                // The is-pattern also rejects a null result from the serializer.
                if (!(new XmlSerializer(typeof(OldLevel)).Deserialize(xmlReader) is OldLevel oldLevel))
                {
                    return false;
                }

                // Conversion from OldLevel has its own catch so the log can include the
                // deserialized object.
                try
                {
                    level = new Level(oldLevel);
                    return true;
                }
                catch (Exception e)
                {
                    this.LogWarn("Failed to create level from OldLevel {0}.", e, oldLevel);
                    return false;
                }
            }
            catch (Exception e)
            {
                this.LogWarn("Failed to create level from OldLevel.", e);
                return false;
            }
        }

        private bool TryParseLevelJson(string fileContents, out Level level)
        {
            level = null;
            try
            {
                level = Serializer.JsonDeserialize<Level>(fileContents);
            }
            catch (Exception e)
            {
                this.LogWarn("Failed to create level from JSON.", e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Changes nothing unless GameBoard and MovesToWin are assigned and the field's current
        /// text parses as an integer. Only then does it replace the text with the level's
        /// MaxMovesToWin and the editor board with the level's board.
        /// </summary>
        public bool TryLoadLevel(Level level)
        {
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
                this.LogWarn("Could not parse {0} as int, cannot construct level.", MovesToWin.text);
                return false;
            }

            var maxMovesToWin = level.MaxMovesToWin.ToString();
            MovesToWin.text = maxMovesToWin;
            GameBoard.GameBoard = level.Board;

            return true;
        }
    }
}
