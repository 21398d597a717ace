/*
 * Button that starts an endless-mode level after a confirming second tap. Whenever it is started
 * or enabled, it resumes the latest unsolved procedural level with its moves from persistence, or
 * generates a new level when there is none. If persistence, the board or the level observer isn't
 * ready yet, the attempt is queued. LateUpdate then runs one queued action per frame, so the
 * attempt keeps retrying each frame until everything is available. Disabling the button drops any
 * queued retries.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Assets.Scripts.Persistence;
using Assets.Scripts.UI.Endless;
using Assets.Scripts.UI.Game;
using Assets.Scripts.UI.LevelSelect;
using JetBrains.Annotations;

namespace Assets.Scripts.UI.Buttons
{
    public sealed class GenerateEndlessLevel : AbstractUIButton
    {
        private Persistence.Persistence _persistence;
        private ProceduralLevelObserver _observer;
        /// <summary>
        /// Retries waiting for LateUpdate; a retry that still finds something missing re-queues
        /// itself.
        /// </summary>
        private readonly Queue<Action> _delayedActions;

        protected override bool RequiresConfirmation
        {
            get { return true; }
        }

        public GenerateEndlessLevel()
        {
            _delayedActions = new Queue<Action>();
        }

        [UsedImplicitly]
        private void Awake()
        {
            // The observer is found through the game observer object; if that is missing it stays
            // null and level loading keeps retrying.
            _observer = GameObserver.Load(this)?.GetComponent<ProceduralLevelObserver>();
            _persistence = Persistence.Persistence.Load(this);
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // On first activation OnEnable runs before Start, so _gameBoard is still null and this
            // call only queues a retry.
            Load();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _delayedActions.Clear();
        }

        [UsedImplicitly]
        private void LateUpdate()
        {
            if (_persistence == null)
            {
                // Persistence is looked up again each frame until found, which lets queued retries
                // eventually succeed.
                _persistence = Persistence.Persistence.Load(this);
            }

            if (_delayedActions.Count == 0)
            {
                return;
            }

            // Only one action per frame, so two queued attempts from OnEnable and Start run on
            // consecutive frames.
            _delayedActions.Dequeue().Invoke();
        }

        protected override void Start()
        {
            base.Start();
            Load();
        }

        private void Load()
        {
            GenerateOrLoadLevel();
        }

        private void GenerateOrLoadLevel()
        {
            // Any missing dependency or disabled persistence defers the whole attempt rather than
            // loading partially.
            if (_persistence?.ProceduralLevelDao == null || _gameBoard == null || _observer == null ||
                !_persistence.Enabled)
            {
                _delayedActions.Enqueue(GenerateOrLoadLevel);
                return;
            }

            Level level;
            List<Move> moveSequence;
            // An unsolved saved level is restored with its move history; otherwise a fresh level
            // is generated.
            if (_persistence.ProceduralLevelDao.TryGetLatestUnsolved(out level, out moveSequence))
            {
                _gameBoard.LoadLevel(level, moveSequence);
            }
            else
            {
                _observer.GenerateLevel(LevelCompletionMode.EndlessFrustration);
            }
        }

        public override void Tap()
        {
            InternalUse();
        }

        private void InternalUse()
        {
            // Tapping always generates a new level and discards the current one.
            _observer.GenerateLevel(LevelCompletionMode.EndlessFrustration);
        }

        protected override bool InternalUseable
        {
            // Also usable while the board is in modal confirmation, so the second tap of the
            // confirmation is accepted.
            get { return _gameBoard.Interactable || _gameBoard.InModalConfirmation; }
        }
    }
}
