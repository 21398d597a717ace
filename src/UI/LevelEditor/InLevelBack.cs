/*
 * Returns to the level editor when a press that started on this object is released.
 */
using Assets.Scripts.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.LevelEditor
{
  [RequireComponent(typeof(FocusSwitcher))]
  [RequireComponent(typeof(Collider2D))]
  [RequireComponent(typeof(EventTrigger))]
  public sealed class InLevelBack : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
  {
    private FocusSwitcher _switcher;
    private bool _inPress;

    [UsedImplicitly]
    private void Awake()
    {
      _inPress = false;
      _switcher = GetComponent<FocusSwitcher>();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
      // A release only counts after a matching press on this object; a release alone is logged and
      // ignored.
      if (!_inPress)
      {
        this.LogWarn("OnPointerUp, but no press detected.");
        return;
      }

      _switcher.SwitchToLevelEditor();
      _inPress = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
      _inPress = true;
    }
  }
}
