using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.EndGame
{
    /// <summary>
    /// The crown after the final level. Hidden until the first LevelsToKing campaign levels are
    /// solved; FreshlyBeaten when that happens while the game runs, Beaten when it was already so
    /// at the first look. It stays active while hidden, since LevelSelector only lays out its
    /// level tiles while the crown is active.
    /// </summary>
    [RequireComponent(typeof(RectTransform), typeof(Animator))]
    public sealed class KingMe : MonoBehaviour, IPointerUpHandler
    {
        public enum KingState : byte
        {
            Hidden,
            FreshlyBeaten,
            Beaten
        }

        /// <summary>
        /// How many of the ordered campaign levels must be solved.
        /// </summary>
        public int LevelsToKing = 65;

        public KingState State { get; private set; }

        private Persistence.Persistence _persistence;

        /// <summary>
        /// Null until the progress has been read once.
        /// </summary>
        private bool? _beaten;

        [UsedImplicitly]
        private void Start()
        {
            _persistence = Persistence.Persistence.Load(this);
        }

        [UsedImplicitly]
        private void LateUpdate()
        {
            // Once beaten, the crown stays.
            if (_beaten == true || _persistence?.Enabled != true || _persistence.LevelDao == null || _persistence.ProgressionDao == null)
            {
                return;
            }

            var ordered = _persistence.LevelDao.OrderedLevels;
            var progressions = _persistence.ProgressionDao.GetAll();
            var beaten = LevelsToKing <= ordered.Count && ordered.Take(LevelsToKing)
                .All(id => progressions.TryGetValue(id, out var levelProgression) && levelProgression?.Availability == LevelAvailability.Solved);
            if (beaten)
            {
                State = _beaten == null ? KingState.Beaten : KingState.FreshlyBeaten;
                this.Log("The first {0} levels are solved, the crown is {1}.", LevelsToKing, State);
            }

            _beaten = beaten;
        }

        public void OnPointerUp(PointerEventData pointerEventData)
        {
            this.Log("Crown tapped in state {0}.", State);
        }
    }
}
