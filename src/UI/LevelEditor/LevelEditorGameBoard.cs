/*
 * Builds the editor's grid and converts it to and from a plain location-to-button map. On Start it
 * creates one cell per unit of its rect's width and height. Each ButtonSource registers the sprite
 * and rotation for its button, and the GameBoard setter uses these to draw cells. Reading
 * GameBoard gives a fresh map of the valid cells. Writing it fills cells, clears the rest, and
 * redraws every cell.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Button = Assets.Scripts.Models.Button;

namespace Assets.Scripts.UI.LevelEditor
{
  [RequireComponent(typeof(RectTransform))]
  public sealed class LevelEditorGameBoard : MonoBehaviour
  {
    public const string Tag = "LevelEditorGameBoard";

    private RectTransform _transform;
    /// <summary>
    /// One destination per grid location, filled once in SpawnGameBoard.
    /// </summary>
    private readonly Dictionary<Location, ButtonDestination> _gameBoard;
    /// <summary>
    /// Sprite and rotation per registered button, used to draw cells. The first registration for a
    /// button wins.
    /// </summary>
    private readonly Dictionary<Button, Tuple<Sprite, Quaternion>> _buttonImages;

    /// <summary>
    /// Rounded rect size in grid units, e.g. a 5.4 by 7.6 rect gives 5 by 8. These need _transform,
    /// which is only set in Start.
    /// </summary>
    public int Width => (int)Math.Round(_transform.rect.width);
    public int Height => (int)Math.Round(_transform.rect.height);

    public Dictionary<Location, Button> GameBoard
    {
      get
      {
        // Builds a new dictionary on each read, so editing the result does not change the board.
        var result = new Dictionary<Location, Button>(_gameBoard.Count);
        foreach (var (location, destination) in _gameBoard)
        {
          var data = destination.ButtonData;
          // Cells whose data is not valid are left out of the map rather than stored as empty
          // buttons.
          if (!data.IsValid())
          {
            continue;
          }

          result.Add(location, data.ToButton());
        }

        return result;
      }

      set
      {
        // Tracks the locations that were filled so the second pass can clear all other cells.
        var knownSet = new HashSet<Location>();
        foreach (var (location, button) in value)
        {
          if (!_gameBoard.TryGetValue(location, out var destination))
          {
            this.Log("Failed to set Button {0} at Location {1}, outside of current game board.", button, location);
            continue;
          }

          destination.Accept(button);
          knownSet.Add(location);
        }

        foreach (var (location, destination) in _gameBoard)
        {
          if (knownSet.Contains(location))
          {
            continue;
          }

          // Any cell not in the new map is reset to an empty button, so the setter replaces the
          // whole board rather than merging into it.
          destination.Accept(new Button(ButtonType.None));
        }

        // Redraws every cell from its accepted data. Unregistered buttons, including empty ones
        // unless registered, show the grid outline with no rotation.
        foreach (var destination in _gameBoard.Values)
        {
          var buttonData = destination.ButtonData;
          var button = buttonData.ToButton();

          if (_buttonImages.TryGetValue(button, out var image))
          {
            destination.GetComponent<Image>().sprite = image.Item1;
            destination.transform.rotation = image.Item2;
          }
          else
          {
            destination.GetComponent<Image>().sprite = ButtonDestination.GridOutlineInternal;
            destination.transform.rotation = Quaternion.identity;
          }
        }
      }
    }

    public LevelEditorGameBoard()
    {
      _gameBoard = new Dictionary<Location, ButtonDestination>();
      _buttonImages = new Dictionary<Button, Tuple<Sprite, Quaternion>>();
    }

    [UsedImplicitly]
    private void Start()
    {
      _transform = GetComponent<RectTransform>();

      SpawnGameBoard(_transform.rect);
    }

    /// <summary>
    /// Nested loops create width × height cells, e.g. 40 for 5 by 8. Each cell is a 1 by 1 rect
    /// placed at its location in board-local units.
    /// </summary>
    private void SpawnGameBoard(Rect space)
    {
      var width = Width;
      var height = Height;
      this.Log("Spawning GameBoard with width {0}, height {1} (from {2}).", width, height, space);
      for (var x = 0; x < width; ++x)
      {
        for (var y = 0; y < height; ++y)
        {
          var location = new Location(x, y);
          var destinationGameObject = ButtonDestination.NewDestination(location);
          var destination = destinationGameObject.GetComponent<ButtonDestination>();
          var destinationTransform = destinationGameObject.GetComponent<RectTransform>();
          destinationTransform.SetParent(_transform, false);
          destinationTransform.sizeDelta = new Vector2(1f, 1f);
          destinationTransform.localScale = new Vector3(1f, 1f, 1f);
          destinationTransform.localPosition = location;
          _gameBoard.Add(location, destination);
        }
      }
    }

    public void Register(ButtonData buttonData)
    {
      if (!buttonData)
      {
        return;
      }

      var button = buttonData.ToButton();
      // A repeated registration keeps the first sprite and rotation and logs a warning.
      if (_buttonImages.TryGetValue(button, out var image))
      {
        this.LogWarn("Already registered {0} to {1}.", button, image);
        return;
      }

      var buttonDataTransform = buttonData.transform;
      var imageRotation = buttonDataTransform.rotation;
      if (buttonData.TryGetSprite(out var buttonImageSprite))
      {
        _buttonImages.Add(button, new Tuple<Sprite, Quaternion>(buttonImageSprite, imageRotation));
        this.Log("Registered {0} to {1} with {2} rotation.", button, buttonImageSprite.name, imageRotation);
      }
      else
      {
        this.LogWarn("No sprite found on button {0}.", button);
      }
    }
  }
}
