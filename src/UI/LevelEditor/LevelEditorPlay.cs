/*
 * Turns a press-and-release on this object into a test play: the editor contents are built into a
 * level named TestLevel through LevelEditorSave and handed to FocusSwitcher to switch to the game
 * board. A release with no preceding press is logged and ignored.
 */
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.LevelEditor
{
    [RequireComponent(typeof(FocusSwitcher))]
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(EventTrigger))]
    public sealed class LevelEditorPlay : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public LevelEditorSave Save;

        private FocusSwitcher _switcher;
        private bool _inPress;

        [UsedImplicitly]
        private void Start()
        {
            _inPress = false;
            _switcher = GetComponent<FocusSwitcher>();

            if (!Save)
            {
                this.LogWarn("Save not assigned.");
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!_inPress)
            {
                this.LogWarn("OnPointerUp, but no press detected.");
                return;
            }

            // A failed construction is only logged; _inPress is reset on both paths, so the next
            // release needs a new press.
            if (Save.TryConstructLevel("TestLevel", out var level))
            {
                _switcher.SwitchToGameBoard(level);
            }
            else
            {
                this.LogWarn("Failed to construct level.");
            }

            _inPress = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _inPress = true;
        }
    }
}
