/*
 * Switches the view between the level editor and the game board by toggling which object is
 * active. Awake only warns about unassigned references, and both switch methods use them directly.
 */
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using Assets.Scripts.UI.Game;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.UI.LevelEditor
{
  public sealed class FocusSwitcher : MonoBehaviour
  {
    public GameObject LevelEditor;
    public GameObject GameBoardObject;
    public UnityGameBoard GameBoard;

    [UsedImplicitly]
    private void Awake()
    {
      if (!LevelEditor)
      {
        this.LogWarn("No LevelEditor assigned.");
      }

      if (!GameBoardObject)
      {
        this.LogWarn("No GameBoardObject assigned.");
      }

      if (!GameBoard)
      {
        this.LogWarn("No GameBoard assigned.");
      }
    }

    public void SwitchToGameBoard(Level level)
    {
      // The board object is activated before the level is loaded into it.
      LevelEditor.SetActive(false);
      GameBoardObject.SetActive(true);
      GameBoard.LoadLevel(level);
    }

    public void SwitchToLevelEditor()
    {
      LevelEditor.SetActive(true);
      GameBoardObject.SetActive(false);
    }
  }
}
